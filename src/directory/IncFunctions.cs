/*
 * Shared helper for the directory pages: it keeps one database accessor per session, picks a site
 * code by device, reads per-site settings from the html_ed row for that code, renders reports
 * through RSList and builds paging and quoted id lists. The constructor needs a live request,
 * because CreateSQLObject reads HttpContext.Current.Session and SetHTMLCode reads the request's
 * browser data. The settings lookups, GetReport and GetButtonText all key on htmlCode. Several
 * lookups write a message and end the response when that row is missing. SavePatient passes form
 * input through the Cleanse overloads before placing it in SQL text.
 */
using System;
using System.Web;
using System.Configuration;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Data;
using System.Data.SqlClient;
using System.Data.Sql;
using EchoReporterNet;
using QeDataNet;

namespace directory
{
    public class IncFunctions
    {
        /// <summary>
        /// Key of the html_ed row used by the settings lookups, GetReport and GetButtonText. The
        /// constructor sets it from html_code or html_code_mobile, and because it is public, a
        /// caller that changes it redirects later queries.
        /// </summary>
        public string htmlCode;
        /// <summary>
        /// Records which app setting supplied htmlCode.
        /// </summary>
        public bool isMobile;
        /// <summary>
        /// CreateSQLObject swaps this for the session's stored instance when one exists, so this
        /// new object is kept only on a session's first use.
        /// </summary>
        private SqlSelect oSqlSelect = new SqlSelect();

        /// <summary>
        /// Create an object with a htmlCode set by the Default HTML Code machine.config setting
        /// </summary>
        public IncFunctions(System.Web.HttpRequest request)
        {
            // Neither step queries; both fields must be set before any lookup, because every query
            // goes through oSqlSelect and the settings queries use htmlCode.
            CreateSQLObject();
            SetHTMLCode(request);
        }

        protected void CreateSQLObject()
        {

            // Get the Session State
            System.Web.SessionState.HttpSessionState objSession = System.Web.HttpContext.Current.Session;


            // On a session's first use, the field's accessor is initialised with the configured
            // server string and database and stored under oSQL. Later instances in the same
            // session reuse that stored object and so share its state.
            if (objSession["oSQL"] == null)
            {
                string strSQLServer;
                string strDBName = ConfigurationSettings.AppSettings["database"].ToString();
                strSQLServer = GetServerString();
                oSqlSelect.InitializeSqlAuth(strSQLServer, strDBName);
                objSession["oSQL"] = oSqlSelect;
            }
            else
            {
                oSqlSelect = (SqlSelect)objSession["oSQL"];
            }
        }
        public void CreateSQLObject(ref SqlSelect oSqlSelect)
        {
            // The parameter shadows the field, so this. is needed to hand the caller this
            // instance's accessor through the ref.
            oSqlSelect = this.oSqlSelect;
        }

        /// <summary>
        /// Function created to retrieve the Server and authentication string from the machine.config
        /// </summary>
        /// <returns>A connection string</returns>
        public string GetServerString()
        {
            string strServer;
            string strUsername;
            string strPass;
            strServer = ConfigurationSettings.AppSettings["server"].ToString();
            strUsername = ConfigurationSettings.AppSettings["user"].ToString().Trim();
            strPass = ConfigurationSettings.AppSettings["pass"].ToString().Trim();
            // Only an authMode of SQL, compared case-insensitively, packs server, login and
            // password into a caret and tilde delimited string; any other mode returns the trimmed
            // server name alone. Example: server S, user U, pass P gives
            // ^SERVER~S^LOGIN~U^PASSWORD~P^SQLA~Y.
            if (ConfigurationSettings.AppSettings["authMode"].ToString().Trim().ToUpper() == "SQL")
            {
                strServer = "^SERVER~" + strServer + "^LOGIN~" + strUsername + "^PASSWORD~" + strPass + "^SQLA~Y";
            }
            return strServer.Trim();
        }


        /// <summary>
        /// Add a line to the event log
        /// </summary>
        /// <param name="logStr">the string to add to the event log</param>
        public void logError(string logStr)
        {
            EventLog objEventLog = new EventLog();
            try
            {
                objEventLog.Source = "GARLADOR_PhyReferral_Portal";
                objEventLog.Log = "Application";
                // Sets the Application log to overwrite old entries as needed, with a 1024 KB cap,
                // before writing the entry.
                objEventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 1);
                objEventLog.MaximumKilobytes = 1024;
                objEventLog.WriteEntry(logStr);
            }
            finally
            {
                // Close runs even when configuring or writing throws; the exception still reaches
                // the caller.
                objEventLog.Close();
            }
            objEventLog = null;
        }

        /// <summary>
        /// Determine if the access option has been set for a particular value
        /// </summary>
        /// <param name="position">The position in the string to check</param>
        /// <param name="access_opt">the access_opt string</param>
        /// <returns></returns>
        public bool CheckOption(int position, ref string access_opt)
        {
            // Positions are zero-based and only an uppercase Y counts as set; a position past the
            // end reads as unset instead of throwing. Example: for NNY, position 2 is true and
            // position 5 false.
            return (access_opt.Length > position && access_opt.Substring(position, 1) == "Y");
        }

        /// <summary>
        /// Retrieve the settings that determine which options are available at the web page.
        /// </summary>
        /// <returns>A string that allows you to check what options are available based on position</returns>
        public string GetPageSettings()
        {
            // Get the Response
            HttpResponse objResponse = System.Web.HttpContext.Current.Response;

            //Local Variable
            DataTable myRs;
            DataRow myRsRow;
            string access_opt = "";

            myRs = oSqlSelect.SimpleSelect("select access_opt, link from html_ed where cd = '" + htmlCode + "'");
            // access_opt is the per-position flag string read by CheckOption and GetReport; with
            // no row for htmlCode, the response is ended with a configuration message.
            if (myRs.Rows.Count > 0)
            {
                myRsRow = myRs.Rows[0];
                access_opt = myRsRow["access_opt"].ToString().Trim();
            }
            else
            {
                objResponse.Write("Please Reconfigure the html_code setting in the web.config file.");
                objResponse.End();
            }

            return access_opt;
        }

        /// <summary>
        /// Function will retrieve the language settings based on the current HTML Code.
        /// </summary> 
        /// <returns>Returns true if this report is one of the alternate languages or false otherwise.</returns>
        public bool GetLanguageSettings()
        {
            // Get the Response
            HttpResponse objResponse = System.Web.HttpContext.Current.Response;

            //Local Variable
            DataTable myRs;
            DataRow myRsRow;
            bool isAlternate = false;
            // Check if the Field Exists.
            string checkStr = @"SELECT * FROM  INFORMATION_SCHEMA.COLUMNS 
                WHERE [TABLE_NAME] = 'html_ed' AND [COLUMN_NAME] = 'alternateLanguage'";
            // Checks the column exists first, so databases whose html_ed lacks alternateLanguage
            // get false without the row query.
            DataTable rs = oSqlSelect.SimpleSelect(checkStr);
            if (rs.Rows.Count > 0)
            {
                // Get Language.
                myRs = oSqlSelect.SimpleSelect("select alternateLanguage from html_ed where cd = '" + htmlCode + "'");
                if (myRs.Rows.Count > 0)
                {
                    myRsRow = myRs.Rows[0];
                    // TryParse accepts true or false in any case, so the upper-casing changes
                    // nothing; values such as 1 or Y fail and leave isAlternate false.
                    bool.TryParse(myRsRow["alternateLanguage"].ToString().ToUpper().Trim(), out isAlternate);
                }
                else
                {
                    objResponse.Write("Please Reconfigure the html_code setting in the web.config file.");
                    objResponse.End();
                }
            }
            return isAlternate;
        }

        /// <summary>
        /// Function will retrieve the facility code based on the current HTML Code.
        /// </summary> 
        /// <returns>Returns the facility code, or an empty string if none is set.</returns>
        public string GetFacilitySettings()
        {
            // Get the Response
            HttpResponse objResponse = System.Web.HttpContext.Current.Response;

            //Local Variable
            string value = "";

            // Check if the Field Exists.
            string checkStr = @"SELECT * FROM  INFORMATION_SCHEMA.COLUMNS 
                WHERE [TABLE_NAME] = 'html_ed' AND [COLUMN_NAME] = 'fac_cd'";
            DataTable rs = oSqlSelect.SimpleSelect(checkStr);
            // Same column check as GetLanguageSettings, for fac_cd; without the column the result
            // is an empty string.
            if (rs.Rows.Count > 0)
            {
                // Get Facility.
                DataTable myRs = oSqlSelect.SimpleSelect("select isnull(fac_cd, '') as fac_cd from html_ed where cd = '" + htmlCode + "'");
                if (myRs.Rows.Count > 0)
                {
                    DataRow myRsRow = myRs.Rows[0];
                    // isnull in the query turns a null fac_cd into an empty string, and the code
                    // comes back upper-cased and trimmed.
                    value = myRsRow["fac_cd"].ToString().ToUpper().Trim();
                }
                else
                {
                    objResponse.Write("Please Reconfigure the html_code setting in the web.config file.");
                    objResponse.End();
                }
            }
            return value;
        }

        /// <summary>
        /// Sets the HTML Code from the configuration.  This is an agreed upon key between programmers and user
        /// </summary>
        protected void SetHTMLCode(System.Web.HttpRequest request)
        {
            // Mobile requests read html_code_mobile and others html_code, so each device kind can
            // be served from its own html_ed row.
            if (IsMobile(request))
            {
                this.htmlCode = ConfigurationSettings.AppSettings["html_code_mobile"].ToString().Trim();
                this.isMobile = true;
            }
            else
            {
                this.htmlCode = ConfigurationSettings.AppSettings["html_code"].ToString().Trim();
                this.isMobile = false;
            }
        }

        protected void SetHTMLCode(bool isMobile)
        {
            // Same choice as the request overload, for callers that already know the device kind.
            if (isMobile)
            {
                this.htmlCode = ConfigurationSettings.AppSettings["html_code_mobile"].ToString().Trim();
                this.isMobile = true;
            }
            else
            {
                this.htmlCode = ConfigurationSettings.AppSettings["html_code"].ToString().Trim();
                this.isMobile = false;
            }
        }

        protected bool IsMobile(System.Web.HttpRequest request)
        {
            //Check for IsMobileDevice property.  Seems to work with HTC Devices.
            if ((request.Browser["IsMobileDevice"] ?? "").ToUpper() == "TRUE"
                || (request.ServerVariables["HTTP_USER_AGENT"] ?? "").ToUpper().IndexOf("BLACKBERRY") >= 0
                || request.Browser.Platform == "WinCE")
            {
                // Any one of three tests makes a request mobile: the IsMobileDevice capability
                // equal to true in any case, BLACKBERRY anywhere in the upper-cased user agent, or
                // a platform exactly equal to WinCE. A missing capability or user agent becomes an
                // empty string and fails its test.
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Gets the current version of the Echo Version.
        /// </summary>
        public float GetVersion()
        {
            // Get Echo Version
            float version = 0.0f;

            string verStr = "select isnull(version,'') as version from echo_version";
            // Only the first row is read, and a null, empty or absent version gives 0.
            // Convert.ToDecimal follows the current culture, so a value like 5.2 reads as 5.2 only
            // where the decimal separator is a dot.
            DataTable rs = oSqlSelect.SimpleSelect(verStr);
            if (rs.Rows.Count > 0)
            {
                string strVersion = rs.Rows[0]["version"].ToString().Trim();
                if (strVersion != "")
                    version = (float)Convert.ToDecimal(strVersion);
            }
            return version;
        }

        public void GetReport(string whichReport, string sqlIn, string drivingTable, string letterSqlIn, string letterDrivingTable, ref string returnTbl)
        {
            string removeOut = "";
            // Short form with no sort or order overrides and no print or email links; the ordered
            // list from the report is discarded.
            GetReport(whichReport, sqlIn, drivingTable, letterSqlIn, letterDrivingTable, ref returnTbl, "", "", out removeOut, false, false);
        }

        /// <summary>
        /// Renders the report whose rs_list link sits in the html_ed column named by whichReport,
        /// for the current htmlCode. It checks the page user and random sort settings and builds
        /// the caret-delimited parameter string for RSList.Execute. The returned markup then goes
        /// through FixTable and is optionally wrapped with Print and Email links. sqlInOrdered gets
        /// the list string Execute fills, minus its last comma.
        /// </summary>
        public void GetReport(string whichReport, string sqlIn, string drivingTable, string letterSqlIn, string letterDrivingTable, ref string returnTbl, string SortOveride, string OrderByOveride, out string sqlInOrdered, bool DisplayPrintOption, bool DisplayEmailOption)
        {
            //Local Variables
            DataTable myRs;
            DataRow myRsRow = null;
            string strParams = "";
            // Read before the report query, so a missing html_ed row ends the response here first.
            string access_opt = GetPageSettings();
            string localpath = "";
            sqlInOrdered = "";

            // Get the Response
            HttpResponse objResponse = System.Web.HttpContext.Current.Response;
            HttpRequest objRequest = System.Web.HttpContext.Current.Request;

            //Get the Link for the Report.
            myRs = oSqlSelect.SimpleSelect("select rs_list.link, html_ed.l_syslogin, c40 as sort1, c41 as sort2, c42 as sort3 from html_ed join rs_list on html_ed." + whichReport +
                " = rs_list.link where ltrim(rtrim(html_ed.cd)) = '" + htmlCode + "'");
            // c40 to c42 are the sort settings tested below. This lookup trims the stored cd,
            // unlike the other html_ed queries.
            if (myRs.Rows.Count > 0)
            {
                myRsRow = myRs.Rows[0];
                if (myRsRow["l_syslogin"].ToString().Trim() == "" || myRsRow["l_syslogin"].ToString().Trim() == "NULL")
                {
                    objResponse.Write("ERROR: Please configure the 'Page User' setting in Echo");
                    objResponse.End();
                }
                // Any sort set to RANDOMSORT switches to order by newid(), a fresh random order on
                // each call, but only when the caller gave no order override.
                if ((myRsRow["sort1"].ToString().Trim().ToUpper() == "RANDOMSORT"
                    || myRsRow["sort2"].ToString().Trim().ToUpper() == "RANDOMSORT"
                    || myRsRow["sort3"].ToString().Trim().ToUpper() == "RANDOMSORT")
                    && OrderByOveride == "")
                    OrderByOveride = " order by newid() ";
            }
            else
            {
                objResponse.Write("ERROR: Please configure the 'Search Results Page' setting in Echo");
                objResponse.End();
            }

            localpath = objRequest.ServerVariables["PATH_TRANSLATED"].ToString().Trim();

            // Cuts the requested page's physical path at its last slash or backslash and adds
            // Templates. Example: C:\site\dir\Search.aspx gives C:\site\dir\Templates.
            localpath = localpath.Substring(0, localpath.LastIndexOfAny(new char[] { '\\', '/' })) + "\\Templates";

            // myRsRow is null only when no row came back, and that branch already ended the
            // response; a link that does not parse makes int.Parse throw.
            int linkForRS = int.Parse(myRsRow["link"].ToString().Trim());

            // Parameters are caret-separated name~value pairs, the same shape as GetServerString
            // builds.
            strParams = "^htmlpath~" + localpath + "^initials~" + "jdoe" + "^type~OFORMS" + "^DrivingTable~" + drivingTable.Trim()
                 + @"^html_format~REAL^l_syslogin~" + myRsRow["l_syslogin"].ToString().Trim() + "^SqlIn~" + sqlIn.Trim();

            // Zero-based flag 8 of access_opt adds showHide; the length check stops short strings
            // from throwing, the same test CheckOption(8, ...) makes.
            if (access_opt.Length >= 9)
            {
                if (access_opt.Substring(8, 1) == "Y")
                {
                    strParams += "^showHide~true";
                }
            }

            // Letter parameters go in only when a letter driving table is given, with letterSqlIn
            // sent as letterLink.
            if (letterDrivingTable.Trim() != "")
            {
                strParams += "^letterLink~" + letterSqlIn.Trim() + "^letterDrivingTable~" + letterDrivingTable.Trim();
            }

            // Create EchoReporterNet Class
            RSList clsRS = new RSList();
            returnTbl = clsRS.Execute(GetServerString(), ConfigurationSettings.AppSettings["database"].ToString(), 0, 15, "RS_List",
                linkForRS, "", "", "", "", strParams, 0, SortOveride, OrderByOveride, ref sqlInOrdered);

            // Removes only the last comma and not the space after it. Example: "'a', 'b', "
            // becomes "'a', 'b' ".
            if (sqlInOrdered.LastIndexOf(",") > -1)
                sqlInOrdered = sqlInOrdered.Remove(sqlInOrdered.LastIndexOf(","), 1);

            StringBuilder printDisplay = new StringBuilder();

            if (DisplayPrintOption)
            {
                printDisplay.AppendLine("<div class='PageOptions' id='PageOptions'><h4 class='PageOptionsHeader'>Options</h4>");
                printDisplay.AppendLine("<a onclick='window.open(\"printprofile.aspx\",\"PrintProfile\",\"status=0,toolbar=0,location=0,menubar=1,scrollbars=1,width=600,height=600\")'>Print Profile</a>");
                printDisplay.AppendLine("</div>");
            }

            if (DisplayEmailOption)
            {
                // With the print block present, the Email link goes before its closing div;
                // Replace hits every </div> in the builder, and here that is only the one.
                if (printDisplay.ToString().Contains("<div class='PageOptions' id='PageOptions'>"))
                {
                    printDisplay.Replace("</div>", "<a onclick='window.open(\"emailprofile.aspx\",\"EmailProfile\",\"status=0,toolbar=0,location=0,menubar=1,scrollbars=1,width=300,height=150\")'>Email Profile</a></div>");
                }
                else
                {
                    printDisplay.AppendLine("<div class='PageOptions' id='PageOptions'><h4 class='PageOptionsHeader' >Options</h4>");
                    printDisplay.AppendLine("<a onclick='window.open(\"emailprofile.aspx\",\"EmailProfile\",\"status=0,toolbar=0,location=0,menubar=1,scrollbars=1,width=300,height=150\")'>Email Profile</a>");
                    printDisplay.AppendLine("</div>");
                }
            }

            // Runs before wrapping, so the option links never pass through FixTable's
            // replacements.
            FixTable(ref returnTbl);

            if (DisplayPrintOption || DisplayEmailOption)
            {
                // The wrapper is 50% wide, so the report's 50% table is widened to fill it; only
                // that exact tag text is matched.
                returnTbl = "<div id='PrintWrapper' style='position:relative;width:50%;'>" +
                    returnTbl.Replace("<table width=50%>", "<table width=100%>") + printDisplay.ToString() + "</div>";
            }
        }

        public string GetDatabaseString()
        {
            return ConfigurationSettings.AppSettings["database"].ToString().Trim();
        }

        /// <summary>
        /// Turns rich-text control words and escaped marker tokens left in report output into HTML.
        /// The &amp;amp; forms catch markers whose ampersand was already encoded; neither set
        /// overlaps the other, so their order does not change the result.
        /// </summary>
        protected void FixTable(ref string returnTbl)
        {
            // Display Formatting
            returnTbl = returnTbl.Replace(@"\tab", "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;");
            returnTbl = returnTbl.Replace(@"\endash", "-");
            returnTbl = returnTbl.Replace(@"\rquote", "'");
            returnTbl = returnTbl.Replace(@"\rdblquote", "\"");
            returnTbl = returnTbl.Replace(@"\lquote", "'");
            returnTbl = returnTbl.Replace(@"\ldblquote", "\"");
            returnTbl = returnTbl.Replace(@"\par", "<br />");

            returnTbl = returnTbl.Replace("--%$-^", "");
            returnTbl = returnTbl.Replace("&ltspec;", "<");
            returnTbl = returnTbl.Replace("&gtspec;", ">");
            returnTbl = returnTbl.Replace("&quotspec;", "\"");
            returnTbl = returnTbl.Replace("&amp;ltspec;", "<");
            returnTbl = returnTbl.Replace("&amp;gtspec;", ">");
            returnTbl = returnTbl.Replace("&amp;quotspec;", "\"");
        }



        public string CreatePagedSqlIn(ref List<string> ProviderLinks, string OrderedSqlIn, int Size, int StartLocation)
        {
            // Strips every quote and space, splits on commas, and refills ProviderLinks before
            // paging. Example: "'7', '3', '9'" with Size 2 and StartLocation 1 gives "'3', '9' "
            // with a trailing space.
            string SqlIn = OrderedSqlIn.Replace("'", "").Replace(" ", "");
            string[] links = SqlIn.Split(',');

            string pagedList = "";
            int count;

            ProviderLinks.Clear();

            foreach (string link in links)
            {
                ProviderLinks.Add(link);
            }

            // Error comes back when one page would hold every id or the start is outside the list;
            // ProviderLinks is already refilled in both cases.
            if (Size >= ProviderLinks.Count)
                return "Error";
            if (StartLocation < 0 || StartLocation >= ProviderLinks.Count)
                return "Error";

            pagedList = "";
            count = 0;

            for (int i = StartLocation; i < ProviderLinks.Count; i++)
            {
                pagedList += "'" + ProviderLinks[i] + "', ";
                count++;

                if (count >= Size)
                    break;
            }

            pagedList = pagedList.Remove(pagedList.LastIndexOf(","), 1);

            return pagedList;
        }

        public string CreatePagedLinks(ref List<string> ProviderLinks, int Size, int CurrentPage, string PageAlphaOrder)
        {
            string PagedView = "";

            if (Size >= ProviderLinks.Count)
                return "";

            // lastpage is the ceiling of count over Size. Example: 23 ids with Size 10 gives 3
            // pages, and with 23 ids and Size 23 the method returns empty because paging is not
            // needed.
            int lastpage = ProviderLinks.Count / Size;

            if (ProviderLinks.Count % Size != 0)
                lastpage++;

            // CurrentPage arrives zero-based and becomes one-based. After page 10 the window
            // starts five pages back, and it falls back to 1 when that would reach the last page.
            // Example: zero-based 14 of 30 pages shows pages 10 to 20, a back arrow to 5 and a
            // forward arrow to 21.
            CurrentPage++;
            int firstpage = 1;
            if (CurrentPage > 10)
                firstpage = CurrentPage - 5;
            if (firstpage >= lastpage)
                firstpage = 1;

            if (PageAlphaOrder.Trim() != "")
                PageAlphaOrder = "&alpha=" + PageAlphaOrder;

            int count = 0;

            PagedView = "<p class='PagedLinks'>";

            // firstpage above 5 keeps the back target at page 1 or later.
            if (firstpage > 5)
                PagedView = PagedView + " <a href='SearchListing.aspx?page=" + (firstpage - 5) + PageAlphaOrder + "'> < </a>";
            for (int i = firstpage; i <= lastpage; i++)
            {
                if (i == CurrentPage)
                    PagedView = PagedView + " <b>" + i + "</b> ";
                else
                    PagedView = PagedView + " <a href='SearchListing.aspx?page="
                    + i + PageAlphaOrder + "'>" + i + "</a> ";

                count++;
                // Together with firstpage this caps the window at 11 page links.
                if (count >= 11) // Display no more than 11 pages at a time.
                    break;
            }


            // The forward arrow points at the first page past the window, shown only when that
            // page exists.
            if (firstpage + count <= lastpage)
                PagedView = PagedView + " <a href='SearchListing.aspx?page=" + (firstpage + count) + PageAlphaOrder + "'> > </a>";

            PagedView += "</p>";


            PagedView += "<a class='AlphaSort' href='javascript:SortAlpha()'>Sort Alphabetically</a>";

            return PagedView;

        }

        /// <summary>
        /// Same paging as CreatePagedSqlIn, but over an already filled ProviderLinks that is left
        /// unchanged.
        /// </summary>
        public string ViewPagedSqlIn(ref List<string> ProviderLinks, int Size, int StartLocation)
        {
            if (Size >= ProviderLinks.Count)
                return "Error";
            if (StartLocation < 0 || StartLocation >= ProviderLinks.Count)
                return "Error";

            string pagedList = "";
            int count = 0;

            for (int i = StartLocation; i < ProviderLinks.Count; i++)
            {
                pagedList += "'" + ProviderLinks[i] + "', ";
                count++;

                if (count >= Size)
                    break;
            }

            pagedList = pagedList.Remove(pagedList.LastIndexOf(","), 1);

            return pagedList;
        }

        public string ViewCompleteSqlIn(ref List<string> ProviderLinks)
        {
            StringBuilder pagedList = new StringBuilder();
            if (ProviderLinks.Count == 0)
                return "Error";

            foreach (string link in ProviderLinks)
            {
                pagedList.Append("'" + link + "', ");
            }

            // TrimEnd strips all trailing commas and spaces, so unlike the paged versions no
            // trailing space remains. Example: 4 and 5 give "'4', '5'".
            return pagedList.ToString().TrimEnd(',', ' ');
        }

        public List<string> RebuildSortOrder(SqlSelect dataAccess, List<string> ProviderLinks, string SortOrder)
        {
            // Reorders ProviderLinks by drname last name in the SortOrder direction through a
            // fresh query, using dataAccess and not this instance's accessor. Ids with no drname
            // row drop out, and the same list object is cleared, refilled and returned.
            string SqlIn = "";

            if (ProviderLinks.Count == 0)
                return ProviderLinks;

            foreach (string link in ProviderLinks)
            {
                SqlIn += link + ",";
            }

            // Ids go into the IN list unquoted, joined by commas.
            SqlIn = SqlIn.Remove(SqlIn.LastIndexOf(","), 1);

            StringBuilder strSQL = new StringBuilder();
            strSQL.AppendLine("SELECT  link");
            strSQL.AppendLine("FROM    drname");
            strSQL.AppendLine("WHERE   link in ( " + SqlIn + " )");
            strSQL.AppendLine("ORDER BY  drname.dr_lname " + SortOrder);

            DataTable tbl = dataAccess.SimpleSelect(strSQL.ToString());
            SqlIn = "";

            ProviderLinks.Clear();
            foreach (DataRow row in tbl.Rows)
            {
                if (row["link"].ToString().Trim() != "")
                {
                    ProviderLinks.Add(row["link"].ToString().Trim());
                }
            }

            return ProviderLinks;

        }

        /// <summary>
        /// Builds a quoted, comma separated list of the link values in the table.
        /// </summary>
        /// <param name="myRsX">table with a link column</param>
        /// <returns>The list of links, or '-1' when the table is empty</returns>
        public string CreateSqlIn(ref DataTable myRsX)
        {
            //Local Variables
            string mySqlIn = "";
            if (myRsX.Rows.Count > 0)
            {
                foreach (DataRow myRsRow in myRsX.Rows)
                {
                    mySqlIn = mySqlIn + "'" + myRsRow["link"].ToString().Trim() + "', ";
                }
                mySqlIn = mySqlIn.Remove(mySqlIn.LastIndexOf(","), 1);
            }
            else
            {
                // Keeps an IN list built from this result from ever being empty.
                mySqlIn = "'-1'";
            }
            return mySqlIn;
        }

        /// <summary>
        /// Quickly create a datadropdown based on the fixedlookup table.
        /// </summary>
        /// <param name="tableName">the table to select from</param>
        /// <param name="code">the column for the code in the table</param>
        /// <param name="descr">the column for the description in the table</param>
        /// <param name="ddl">the dropdown to create from this data</param>
        /// <returns>returns a data populated dropdown.</returns>
        public void CreateDataDropDown(string tableName, string code, string descr, ref DropDownList ddl, string @where)
        {
            // Rows need both a non-empty code and a non-empty description, and the optional
            // condition is joined with and. Rows sort by description, with descr bound as text and
            // code as value.
            if (@where.Trim() != "")
            {
                @where = " and " + @where;
            }
            DataTable ddData = oSqlSelect.SimpleSelect("select " + code + " as code," + descr + " as descr from " + tableName
                + " where " + code + " <> '' and " + descr + " <> '' " + @where + " order by descr asc");
            ddl.DataTextField = "descr";
            ddl.DataValueField = "code";
            ddl.DataSource = ddData;
            ddl.DataBind();
        }

        /// <summary>
        /// Looks a patient up by cleansed first name, last name and birth date from form fields
        /// named prefix plus a suffix and returns the patient's link. When there is no match, or
        /// flag 16 is set, it inserts a new patient instead. With flag 17 set, a matched patient's
        /// changed contact fields are updated.
        /// </summary>
        public string SavePatient(string access_opt, string prefix)
        {


            //Local Variables
            HttpRequest request = System.Web.HttpContext.Current.Request;
            DataTable myRs;
            DataRow myRsRow;
            int pat_id = -1;
            string sqlStr = "";
            string whereStr = "where 1=1 ";
            string sqlStr1 = "";
            string sqlStr2 = "";
            string patTitle = "";
            string fName = "";
            string lName = "";
            string birthday = "";
            string address = "";
            string address2 = "";
            string phone = "";
            string city = "";
            string state = "";
            string zip = "";
            string email = "";
            string phone2 = "";
            string extension2 = "";

            patTitle = Cleanse(request.Form[prefix + "Title"].ToString());
            fName = Cleanse(request.Form[prefix + "First"].ToString());
            lName = Cleanse(request.Form[prefix + "Last"].ToString());
            address = Cleanse(request.Form[prefix + "Address"].ToString());
            address2 = Cleanse(request.Form[prefix + "Address2"].ToString());
            // Phone, zip and birth date are cut to 15, 10 and 10 characters; any field that is
            // blank or holds a blocked word becomes empty.
            phone = Cleanse(request.Form[prefix + "Phone"].ToString(), 15, false);
            city = Cleanse(request.Form[prefix + "City"].ToString());
            state = Cleanse(request.Form[prefix + "State"].ToString());
            zip = Cleanse(request.Form[prefix + "Zip"].ToString(), 10, false);

            // Birth date and the extra contact fields are read only for the enr prefix; otherwise
            // birthday stays empty and the lookup compares birthdate with an empty string.
            if (prefix == "enr")
            {
                birthday = Cleanse(request.Form["enrBirthDate"].ToString(), 10, false);
                email = Cleanse(request.Form["enrEmail"].ToString());
                phone2 = Cleanse(request.Form["enrWorkPhone"].ToString(), 15, false);
                extension2 = Cleanse(request.Form["enrWorkExt"].ToString());
            }

            sqlStr = "select link, address, address2, city, state, zip, email, phone, phone2, extension2 from patient ";

            whereStr += "and first_name = '" + fName.Trim() + "' and last_name = '" + lName.Trim() + "' and birthdate = '" + birthday.Trim() + "'";

            sqlStr += whereStr;
            myRs = oSqlSelect.SimpleSelect(sqlStr);
            // With several matches, only the first row is used.
            if (myRs.Rows.Count > 0 && !CheckOption(16, ref access_opt))
            {
                myRsRow = myRs.Rows[0];
                pat_id = int.Parse(myRsRow["link"].ToString().Trim());
                if(CheckOption(17, ref access_opt))
                {
                sqlStr1 = "update patient set ";
                    // Each field is set only when the form value is non-empty and differs from the
                    // stored trimmed value, so a blank form field never clears stored data.
                    if (myRsRow["address"].ToString().Trim() != address.Trim() && address.Trim() != "")
                    {
                        sqlStr2 += "address = '" + address.Trim() + "', ";
                    }
                    if (myRsRow["address2"].ToString().Trim() != address2.Trim() && address2.Trim() != "")
                    {
                        sqlStr2 += "address2 = '" + address2.Trim() + "', ";
                    }

                    if (myRsRow["phone"].ToString().Trim() != phone.Trim() && phone.Trim() != "")
                    {
                        sqlStr2 += "phone = '" + phone.Trim() + "', ";
                    }

                    if (myRsRow["city"].ToString().Trim() != city.Trim() && city.Trim() != "")
                    {
                        sqlStr2 += "city = '" + city.Trim() + "', ";
                    }
                    if (myRsRow["state"].ToString().Trim() != state.Trim() && state.Trim() != "")
                    {
                        sqlStr2 += "state = '" + state.Trim() + "', ";
                    }

                    if (myRsRow["zip"].ToString().Trim() != zip.Trim() && zip.Trim() != "")
                    {
                        sqlStr2 += "zip = '" + zip.Trim() + "', ";
                    }

                    if (myRsRow["phone2"].ToString().Trim() != phone2.Trim() && phone2.Trim() != "")
                    {
                        sqlStr2 += "phone2 = '" + phone2.Trim() + "', ";
                    }
                    if (myRsRow["extension2"].ToString().Trim() != extension2.Trim() && extension2.Trim() != "")
                    {
                        sqlStr2 += "extension2 = '" + extension2.Trim() + "', ";
                    }

                    if (myRsRow["email"].ToString().Trim() != email.Trim() && email.Trim() != "")
                    {
                        sqlStr2 += "email = '" + email.Trim() + "', ";
                    }

                    // Nothing is sent when no field changed. Example: only a new city gives
                    // "update patient set city = 'X'  where link = 42", run through SimpleSelect.
                    if (sqlStr2.Trim() != "")
                    {
                        sqlStr2 = sqlStr2.Remove(sqlStr2.LastIndexOf(","), 1) + " ";
                        sqlStr = sqlStr1 + sqlStr2 + "where link = " + pat_id;
                        oSqlSelect.SimpleSelect(sqlStr);
                    }
                }
            }
            else
            {
                // Create Patient ID.
                sqlStr = "increment|ADINTEGER|ADPARAMRETURNVALUE|10|0";
                sqlStr += "|@inFieldName|ADVARCHAR|ADPARAMINPUT|25|NextPat_ID";
                sqlStr += "|@inQuantity|ADINTEGER|ADPARAMINPUT|10|1";

                // NextIncrement is asked for one NextPat_ID value; the text between the first and
                // second pipe of its result becomes pat_id in the insert, while this method
                // returns the link from Insert_Record.
                string mySql = oSqlSelect.ExecSTORED(GetServerString(), ConfigurationSettings.AppSettings["database"].ToString().Trim(),
                    "NextIncrement", -1, sqlStr);
                mySql = mySql.Substring(mySql.IndexOf("|") + 1);
                mySql = mySql.Substring(0, mySql.IndexOf("|"));

                pat_id = oSqlSelect.Insert_Record(GetServerString(), GetDatabaseString(),
                    "insert into patient(pat_id, first_name, last_name, title, birthdate, address, address2, phone, city, state, zip, email, phone2, extension2) values('"
                + mySql + "','" + fName.Trim() + "','" + lName.Trim() + "','" + patTitle.Trim() +
                "','" + birthday.Trim() + "','" + address + "','" + address2 + "','" + phone + "','" + city + "','" + state + "','" + zip + "','"
                + email + "','" + phone2 + "','" + extension2 + "')");

            }
            return pat_id.ToString().Trim();
        }
        public void GetButtonText(ref string returnTbl)
        {
            // Swaps placeholder words in the report markup for the html_ed button captions, with
            // deleteBtnTxt filled from the delBtnTxt column. It needs a matching row, because
            // Rows[0] throws when none comes back.
            DataTable myRs = oSqlSelect.SimpleSelect("select cartBtnTxt, purchaseBtnTxt, callBtnTxt, delBtnTxt, enrBtnTxt from html_ed where cd = '" + this.htmlCode + "'");
            returnTbl = returnTbl.Replace("cartBtnTxt", myRs.Rows[0]["cartBtnTxt"].ToString().Trim());
            returnTbl = returnTbl.Replace("callBtnTxt", myRs.Rows[0]["callBtnTxt"].ToString().Trim());
            returnTbl = returnTbl.Replace("purchaseBtnTxt", myRs.Rows[0]["purchaseBtnTxt"].ToString().Trim());
            returnTbl = returnTbl.Replace("deleteBtnTxt", myRs.Rows[0]["delBtnTxt"].ToString().Trim());
            returnTbl = returnTbl.Replace("enrBtnTxt", myRs.Rows[0]["enrBtnTxt"].ToString().Trim());
        }

        public string GetFormAttribute(HttpRequest request, string name)
        {
            // The query string wins when the name is in both; a value missing from both gives an
            // empty string, and there is no length limit.
            return request.QueryString[name] == null ? Cleanse(request.Form.Get(name)) : Cleanse(request.QueryString.Get(name));
        }

        public string Cleanse(string text)
        {
            return Cleanse(text, 0, false);
        }
        /// <summary>
        /// Cleanse is able to cleanse XSS, and SQL Injection, as well as Nulls.
        /// Use this to cleanse inputs from the Forms.
        /// </summary>
        /// <param name="text">Input to cleanse</param>
        /// <param name="length">length</param>
        /// <returns>An empty string is this function doesn't pass.  Resulting string otherwise</returns>
        public string Cleanse(string text, int length)
        {
            return Cleanse(text, length, false);
        }

        /// <summary>
        /// Returns empty for null or blank text, for non-numeric text when isNumber is set, or for
        /// text holding a blocked word. Otherwise it truncates to length when positive,
        /// HTML-encodes, doubles single quotes and closing brackets, and removes --, !, %, #, $, ^,
        /// * and braces.
        /// </summary>
        public string Cleanse(string text, int length, bool isNumber)
        {
            // Return an empty string for any attempts to inject Javascript and HTML
            if (string.IsNullOrEmpty(text)
                || string.IsNullOrEmpty(text.Trim())
                || (isNumber && !isNumeric(text))
                || StringContainsInvalidCommands(text))
            {
                return "";
            }

            // Truncation comes before encoding, so the result can be longer than length. Example:
            // "a & b" with length 5 is kept whole and comes back as "a &amp; b".
            if (length > 0 && text.Length > length)
                text = text.Substring(0, length);

            text = HttpUtility.HtmlEncode(text)
                .Replace("'", "''").Replace("]", "]]").Replace("--", "").Replace("!", "").Replace("%", "")
                .Replace("!", "").Replace("#", "").Replace("$", "").Replace("^", "").Replace("*", "")
                .Replace("{", "").Replace("}", "");

            return text;
        }

        private bool StringContainsInvalidCommands(string stringToTest)
        {
            // Matching is case-insensitive and on substrings, so words such as updated or
            // selection also make Cleanse return empty; drop and alter count only with a trailing
            // space.
            return (stringToTest.ToLower().Contains("select") ||
                stringToTest.ToLower().Contains("drop ") ||
                stringToTest.ToLower().Contains("alter ") ||
                stringToTest.ToLower().Contains("truncate") ||
                stringToTest.ToLower().Contains("xp_cmd") ||
                stringToTest.ToLower().Contains("insert") ||
                stringToTest.ToLower().Contains("shutdown") ||
                stringToTest.ToLower().Contains("update") ||
                stringToTest.ToLower().Contains("exec") ||
                stringToTest.ToLower().Contains("sp_exe"));
        }
        private bool isNumeric(string text)
        {
            double value;
            // Uses the current culture and default float styles, so signs, exponents, thousands
            // separators and surrounding spaces are accepted.
            return (double.TryParse(text, out value));
        }
    }
}
