// Stand-in for the outside data-access library QeDataNet (SqlSelect): runs the site's SQL Server
// statements on MariaDB through MySqlConnector, rewriting what MariaDB lacks.
using System;
using System.Data;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

[assembly: InternalsVisibleTo("EchoReporterNet")]

namespace QeDataNet
{
    public class SqlSelect
    {
        private string connectionString;

        /// <summary>
        /// Takes the server string IncFunctions.GetServerString builds (^SERVER~host^LOGIN~user^PASSWORD~password^SQLA~Y),
        /// or a plain host name.
        /// </summary>
        public void InitializeSqlAuth(string server, string database)
        {
            var builder = new MySqlConnectionStringBuilder { Database = database, Server = server };
            foreach (Match m in Regex.Matches(server, @"\^(\w+)~([^\^]*)"))
            {
                switch (m.Groups[1].Value.ToUpper())
                {
                    case "SERVER": builder.Server = m.Groups[2].Value; break;
                    case "LOGIN": builder.UserID = m.Groups[2].Value; break;
                    case "PASSWORD": builder.Password = m.Groups[2].Value; break;
                }
            }
            connectionString = builder.ConnectionString;
        }

        public DataTable SimpleSelect(string sql)
        {
            return Select(sql);
        }

        /// <summary>Runs the insert and returns the new row's identity.</summary>
        public int Insert_Record(string server, string database, string sql)
        {
            InitializeSqlAuth(server, database);
            using (var connection = Open())
            using (var command = new MySqlCommand(Rewrite(sql), connection))
            {
                command.ExecuteNonQuery();
                return (int)command.LastInsertedId;
            }
        }

        /// <summary>
        /// Calls a stored function. Params are |-separated groups of five: name|ADO type|direction|size|value.
        /// Returns the return value's group as name|value|.
        /// </summary>
        public string ExecSTORED(string server, string database, string routine, int timeout, string parameters)
        {
            InitializeSqlAuth(server, database);
            string[] parts = parameters.Split('|');
            string returnName = "";
            var arguments = new StringBuilder();
            using (var connection = Open())
            using (var command = new MySqlCommand("", connection))
            {
                for (int i = 0; i + 4 < parts.Length; i += 5)
                {
                    if (parts[i + 2].ToUpper() == "ADPARAMRETURNVALUE")
                    {
                        returnName = parts[i];
                        continue;
                    }
                    arguments.Append(arguments.Length > 0 ? ", " : "").Append(parts[i]);
                    command.Parameters.AddWithValue(parts[i], parts[i + 4]);
                }
                command.CommandText = "SELECT " + routine + "(" + arguments + ")";
                return returnName + "|" + command.ExecuteScalar() + "|";
            }
        }

        internal DataTable Select(string sql, params object[] values)
        {
            var table = new DataTable();
            using (var connection = Open())
            using (var command = new MySqlCommand(Rewrite(sql), connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                using (var reader = command.ExecuteReader())
                    table.Load(reader);
            }
            return table;
        }

        private MySqlConnection Open()
        {
            var connection = new MySqlConnection(connectionString);
            connection.Open();
            using (var command = new MySqlCommand("SET SESSION sql_mode = 'MSSQL'", connection))
                command.ExecuteNonQuery();
            return connection;
        }

        /// <summary>
        /// Rewrites the SQL Server functions and string concatenation that MariaDB lacks, outside string literals.
        /// </summary>
        internal static string Rewrite(string sql)
        {
            string[] pieces = Regex.Split(sql, "('(?:[^']|'')*')");
            for (int i = 0; i < pieces.Length; i += 2)
            {
                string code = pieces[i];
                code = Regex.Replace(code, @"\bGETDATE\s*\(\s*\)", "NOW()", RegexOptions.IgnoreCase);
                code = Regex.Replace(code, @"\bNEWID\s*\(\s*\)", "UUID()", RegexOptions.IgnoreCase);
                code = Regex.Replace(code, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
                code = Regex.Replace(code, @"\bCHAR\s*\(", "CHR(", RegexOptions.IgnoreCase);
                code = Regex.Replace(code, @"\bCONVERT\s*\(\s*varchar\s*\(\s*\d+\s*\)\s*,\s*(.+?)\s*,\s*(101|108)\s*\)",
                    m => "DATE_FORMAT(" + m.Groups[1].Value + ", '" + (m.Groups[2].Value == "101" ? "%m/%d/%Y" : "%H:%i:%s") + "')",
                    RegexOptions.IgnoreCase);
                // + is a string concatenation where a string literal or CHR() stands beside it
                code = Regex.Replace(code, @"\+(?=\s*(CHR\s*\(|$))", "||", RegexOptions.IgnoreCase);
                if (i > 0)
                    code = Regex.Replace(code, @"^(\s*)\+", "$1||");
                pieces[i] = code;
            }
            return string.Concat(pieces);
        }
    }
}
