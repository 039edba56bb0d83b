/*
 * Builds a physician profile page. A hit is logged for the requested physician id before anything
 * else. The id is then checked against the physician filter configured for this site, and a miss
 * redirects to the search page. The report HTML for the matching physicians is placed in returnTbl
 * for data binding and also kept in Session["ProfileHTML"].
 */
namespace directory {
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    /// <summary>
    ///		Summary description for PhysicianProfile.
    /// </summary>
    public class PhysicianProfile : System.Web.UI.Page {
        /// <summary>
        /// Report HTML, filled by reference in GetReport and GetButtonText and read by the page's
        /// binding expressions.
        /// </summary>
        protected string returnTbl;
        protected string drid;

        protected System.Web.UI.HtmlControls.HtmlForm Form1;

        protected void Page_Load(object sender, System.EventArgs e) {

            IncFunctions common = new IncFunctions(Request);
            QeDataNet.SqlSelect oSqlSelect = new QeDataNet.SqlSelect();
            common.CreateSQLObject(ref oSqlSelect);

            drid = common.Cleanse(Request.QueryString["link"], 0, true);

            // The hit is logged before the filter check, so ids that fail the filter are still
            // counted.
            InsertMslHits(drid, ref oSqlSelect, ref common);

            System.Data.DataTable retTbl;
            string filter = " where ltrim(rtrim(dr_id)) = '" + common.Cleanse(Request.QueryString["link"], 0, false) + "'";

            // Narrows the filter to physicians in the configured filter set by appending "and
            // drname.link in (...)".
            AddFilter(ref oSqlSelect, ref filter, "l_drFilter", ref common);

            retTbl = oSqlSelect.SimpleSelect("select drname.link from drname " + filter);

            // Response.Redirect ends the request, so the report below is built only for a
            // physician that passed the filter.
            if (retTbl.Rows.Count <= 0)
                Response.Redirect("PhysicianSearch.aspx");

            bool printOption = false, emailOption = false;

            // A missing session value casts null to bool and throws. If either read fails, both
            // options fall back to false.
            try{
                printOption = (bool)Session["UsePrintOption"];
                emailOption = (bool)Session["UseEmailOption"];
            }catch{
                printOption = false;
                emailOption = false;
            }

            string errMsg = "";

            string dridSqlIn = common.CreateSqlIn(ref retTbl);

            // The quotes are stripped from the IN list before it is passed to GetReport.
            common.GetReport("l_drInfo", "'-1'", "DRNAME", dridSqlIn.Replace("'",""), "DRNAME", ref returnTbl, "", "", out errMsg, printOption, emailOption);

            common.GetButtonText(ref returnTbl);
            Session["ProfileHTML"] = returnTbl;
            DataBind();

        }

        /// <summary>
        /// SQL Server style 101 stores the date as mm/dd/yyyy and style 108 stores the time as
        /// hh:mi:ss.
        /// </summary>
        protected void InsertMslHits(string drid, ref QeDataNet.SqlSelect oSqlSelect, ref IncFunctions common){

            string sql = "INSERT INTO msl_hits(dte, time, page, dr_id) values(" +
                "CONVERT(varchar(10),GETDATE(),101)," +
                "CONVERT(varchar(8),GETDATE(),108)," +
                "'PhysicianProfile'," +
                "'" + drid.Trim() + "')";

            oSqlSelect.Insert_Record(common.GetServerString(), common.GetDatabaseString(), sql);

        }

        /// <summary>
        /// Reads the filter number from the html_ed column named by filtField and runs it through
        /// RSFilt. The text between the first and second colon of the result becomes the IN list,
        /// so "a:1,2,3:b" yields "(1,2,3)". The result must contain two colons.
        /// </summary>
        protected void AddFilter(ref QeDataNet.SqlSelect oSqlSelect, ref string where, string filtField, ref IncFunctions common){

            System.Data.DataTable retTbl;
            string filt = "";
            int end = 0;

            retTbl = oSqlSelect.SimpleSelect("select " + filtField.Trim() + " as filtField, l_syslogin from html_ed where cd = '" + common.htmlCode + "'");

            if (retTbl.Rows.Count > 0){

                EchoReporterNet.RSFilt r = new EchoReporterNet.RSFilt();

                filt = r.Execute(common.GetServerString(), common.GetDatabaseString()+":FAC_CD=L_SYSLOGIN=" + retTbl.Rows[0]["l_syslogin"].ToString().Trim(), int.Parse(retTbl.Rows[0]["filtField"].ToString().Trim()), 4);

                end = filt.IndexOf(":") + 1;
                filt = "(" + filt.Substring(end, filt.IndexOf(":", end) - end) + ")";

                where = where + " and drname.link in " + filt;

            }else{

                // The message is written but the page keeps going with the where clause unchanged.
                Response.Write("Error: Please setup the filter setting in echo");

            }

        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
		
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    

        }
        #endregion
    }
}
