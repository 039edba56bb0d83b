#!/usr/bin/env bash
# Installs what is missing, builds the site, loads the stand-in database afresh, and serves the site at
# http://127.0.0.1:8080/ (nginx -> fastcgi-mono-server4) in the foreground until stopped.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN="$ROOT/.run"
mkdir -p "$RUN"

packages="mono-fastcgi-server4 mono-mcs nginx mariadb-server python3-aiosmtpd"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi

dotnet build "$ROOT/src/Site.csproj" -nologo -v q

started_mariadb=""
if ! mysqladmin ping >/dev/null 2>&1; then
    service mariadb start
    started_mariadb=yes
fi
mysql < "$ROOT/stubs/database.sql"

cleanup() {
    trap - EXIT INT TERM
    kill $(jobs -p) 2>/dev/null || true
    wait 2>/dev/null || true
    [ -z "$started_mariadb" ] || service mariadb stop
}
trap cleanup EXIT INT TERM

# The mail server: prints each message it receives.
/usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Debugging > "$RUN/smtp.log" 2>&1 &

MONO_IOMAP=all fastcgi-mono-server4 --applications=/:"$ROOT/src" --socket=tcp:127.0.0.1:9000 > "$RUN/mono.log" 2>&1 &

cat > "$RUN/nginx.conf" <<EOF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
    access_log $RUN/nginx-access.log;
    client_body_temp_path $RUN/client_body;
    fastcgi_temp_path $RUN/fastcgi;
    proxy_temp_path $RUN/proxy;
    uwsgi_temp_path $RUN/uwsgi;
    scgi_temp_path $RUN/scgi;
    server {
        listen 127.0.0.1:8080;
        root $ROOT/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
EOF
nginx -c "$RUN/nginx.conf" &

echo "Serving http://127.0.0.1:8080/directory/FAQ.aspx (Ctrl-C stops)"
wait
