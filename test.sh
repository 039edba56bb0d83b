#!/usr/bin/env bash
# Starts the site (start.sh) in the background, waits for it, runs the tests against it, stops it,
# and exits with the tests' status.
set -u
ROOT=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$ROOT/.run"
"$ROOT/start.sh" > "$ROOT/.run/start.log" 2>&1 &
site=$!
trap 'kill $site 2>/dev/null; wait $site' EXIT

for i in $(seq 1 900); do
    curl -sf -o /dev/null http://127.0.0.1:8080/directory/FAQ.aspx && break
    if ! kill -0 $site 2>/dev/null; then
        cat "$ROOT/.run/start.log"
        echo "start.sh stopped before the site answered"
        exit 1
    fi
    sleep 1
done

SMTP_LOG="$ROOT/.run/smtp.log" dotnet test "$ROOT/tests"
