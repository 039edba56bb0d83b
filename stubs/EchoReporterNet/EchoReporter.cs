// Stand-in for the outside report and filter engine EchoReporterNet (RSList, RSFilt): a plain renderer
// of the driving table's records, and a filter with no saved filters to apply.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using QeDataNet;

namespace EchoReporterNet
{
    public class RSList
    {
        /// <summary>
        /// Renders the records named by the ^key~value params (letterLink/letterDrivingTable when given,
        /// else SqlIn/DrivingTable) as an HTML table, and hands back their links in order as a quoted comma list.
        /// </summary>
        public string Execute(string server, string database, int start, int count, string reportTable, int reportLink,
            string a, string b, string c, string d, string strParams, int e, string sortOverride, string orderByOverride,
            ref string sqlInOrdered)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in Regex.Matches(strParams, @"\^(\w+)~([^\^]*)"))
                options[m.Groups[1].Value] = m.Groups[2].Value;

            string table, links;
            if (options.TryGetValue("letterDrivingTable", out table) && table.Trim() != "")
                links = options["letterLink"];
            else
            {
                table = options["DrivingTable"];
                links = options["SqlIn"];
            }

            var values = new List<object>();
            var names = new List<string>();
            foreach (string link in links.Split(','))
            {
                if (link.Trim(' ', '\'') == "")
                    continue;
                names.Add("@p" + values.Count);
                values.Add(link.Trim(' ', '\''));
            }
            if (values.Count == 0)
                return "";

            var oSqlSelect = new SqlSelect();
            oSqlSelect.InitializeSqlAuth(server, database);
            DataTable records = oSqlSelect.Select("select * from " + Regex.Replace(table.ToLower(), @"\W", "") +
                " where link in (" + string.Join(", ", names) + ") " + orderByOverride, values.ToArray());

            var html = new StringBuilder("<table width=50%>");
            sqlInOrdered = "";
            foreach (DataRow row in records.Rows)
            {
                foreach (DataColumn column in records.Columns)
                    html.Append("<tr><td>" + column.ColumnName + "</td><td>" + HttpUtility.HtmlEncode(row[column].ToString().Trim()) + "</td></tr>");
                sqlInOrdered += "'" + row["link"].ToString().Trim() + "', ";
            }
            return html.Append("</table>").ToString();
        }
    }

    public class RSFilt
    {
        /// <summary>
        /// Applies the saved filter; there are none here, so every drname link passes, as count:links:.
        /// </summary>
        public string Execute(string server, string database, int filterLink, int mode)
        {
            var oSqlSelect = new SqlSelect();
            oSqlSelect.InitializeSqlAuth(server, database.Split(':')[0]);
            DataTable records = oSqlSelect.Select("select link from drname order by link");
            var links = new List<string>();
            foreach (DataRow row in records.Rows)
                links.Add("'" + row["link"].ToString().Trim() + "'");
            return links.Count + ":" + string.Join(",", links) + ":";
        }
    }
}
