/*
 * Serves a callback request form and saves what it posts. An ordinary request looks up the
 * physician named by the "link" query value when "from" is set, fills the state, how-heard, date
 * and time lists, and may add a brochure grid and a disclaimer. When "from" is "save", SaveInfo
 * runs instead: it reserves a callback id, reads the operator settings together with the checked
 * brochures, saves the patient, writes a ticket row and a callback history row, then redirects.
 * labelTexts is filled first on every request, in English or Spanish, for the page to read.
 */
namespace directory {
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Configuration;
    using System.Data; 
    using System.Data.SqlTypes;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

	/// <summary>
	///		Summary description for CallBack.
	/// </summary>
	public class CallBack : Page {
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected System.Web.UI.HtmlControls.HtmlTableRow CallbackDisclaimerWrapper;
        protected System.Web.UI.WebControls.Literal CallbackDisclaimer;
		protected Label dirType;
		protected Label dirName;
        protected HtmlSelect enrTitle;
		protected HtmlInputText enrFirst;
		protected HtmlInputText enrLast;
		protected HtmlInputText enrAddress;
		protected HtmlInputText enrAddress2;
		protected HtmlInputText enrCity;
		protected DropDownList enrState;
		protected HtmlInputText enrZip;
		protected HtmlInputText enrPhone;
		protected HtmlInputText enrWorkPhone;
		protected HtmlInputText enrWorkExt;
		protected HtmlInputText enrEmail;
		protected DropDownList howHeard;
		protected DropDownList dateList;
		protected DropDownList callTimeFrom;
		protected DropDownList callTimeTo;
		protected HtmlTextArea additionalInfo;
		/// <summary>
		/// Holds the physician id from the query string, once the lookup has found that physician.
		/// </summary>
		protected HtmlInputHidden dirLink;
		protected HtmlTableCell brochureInfo;
		protected HtmlTable brochureTbl;

		/// <summary>
		/// Maps label keys to display text. Hashtable.Add throws on a duplicate key, so
		/// InitializeLableTexts must run only once per page instance.
		/// </summary>
		protected Hashtable labelTexts = new Hashtable();
		protected HtmlInputHidden dirTypeField;
		protected HtmlInputHidden dirNameField;
		/// <summary>
		/// Posted back as the comma-separated list of brochure links that GetBrochureList reads
		/// from Request.Form.
		/// </summary>
		protected HtmlInputHidden brochureField;

		protected void Page_Load(object sender, EventArgs e){

			QeDataNet.SqlSelect oSqlSelect = new QeDataNet.SqlSelect();
			IncFunctions common = new IncFunctions(Request);

			common.CreateSQLObject(ref oSqlSelect);

			System.Data.DataTable retTbl;
			System.Data.DataRow retRow;

			string settings="";

			// The same settings string decides whether brochures are shown and is passed to
			// SaveInfo for saving the patient.
			settings = common.GetPageSettings();

			InitializeLableTexts(ref oSqlSelect, ref common);

			// SaveInfo ends in a redirect, so none of the display setup below runs on a save.
			if (common.Cleanse(Request.QueryString["from"]) == "save")
				SaveInfo(ref oSqlSelect, settings, ref common);
			else{

				// With no "from" value there is no physician lookup, and the form is labelled as a
				// general referral.
				if (common.Cleanse(Request.QueryString["from"]) == ""){

					dirType.Text = "";
					dirTypeField.Value = "Physician Referral";

				}else{

					if (common.Cleanse(Request.QueryString["link"], 0, true) != null && common.Cleanse(Request.QueryString["link"], 0, true).Length > 0){

						retTbl = oSqlSelect.SimpleSelect("select (ltrim(rtrim(drname.dr_fname)) + ' ' + ltrim(rtrim(drname.dr_lname)) + ', ' + ltrim(rtrim(drname.drtitle))) as fullname from drname where ltrim(rtrim(dr_id)) = '" + common.Cleanse(Request.QueryString["link"], 0, true) + "'");
						// Response.End stops the request here, so the Rows[0] read below only
						// happens when the lookup found a row.
						if (retTbl.Rows.Count <= 0){
							Response.Write("Error: Invalid drname.dr_id");
							Response.End();
						}
						retRow = retTbl.Rows[0];

						dirLink.Value = common.Cleanse(Request.QueryString["link"], 0, true);
						dirType.Text = "Physician Name:";
						dirTypeField.Value =  "Physician Name:";
						// The SQL builds fullname as the trimmed first name, a space, the trimmed
						// last name, a comma, a space and the trimmed title.
						dirName.Text = retRow["fullname"].ToString().Trim();
						dirNameField.Value = dirName.Text??"";

					}else{
						Response.Write("Error: Invalid drname.dr_id");
						Response.End();
					}

				}

				// Runs after the labels and physician fields are set and before the lists below
				// are filled.
				DataBind();

				common.CreateDataDropDown("staname", "cd", "txt", ref enrState, " ");
				// A blank first item means no state is chosen by default; the same holds for
				// howHeard below.
				enrState.Items.Insert(0, new ListItem("", ""));
				common.CreateDataDropDown("sf_tab", "code", "descript", ref howHeard, " id='hwhrd' ");
				howHeard.Items.Insert(0, new ListItem("", ""));

				SetupDateDropDown(ref common);

				// Option 18 in the page settings turns on the brochure grid.
				if (common.CheckOption(18, ref settings))
					ShowBrochures(ref common, ref oSqlSelect);

                DisplayDisclaimer(oSqlSelect);
            }

        }

        /// <summary>
        /// Shows the callback disclaimer from the html_ed row matching the html_code app setting,
        /// or hides its table row when no such row exists. A null column gives null text, because
        /// the ?. on the Replace call keeps the null.
        /// </summary>
        protected void DisplayDisclaimer(QeDataNet.SqlSelect oSqlSelect)
        {
            string htmlCode = ConfigurationManager.AppSettings["html_code"].ToString().Trim();
            DataTable dt = oSqlSelect.SimpleSelect("SELECT CallbackDisclaimer FROM html_ed WHERE cd = '" + htmlCode + "'");
            if (dt.Rows.Count > 0)
            {
                var callbackDisclaimer = dt.Rows[0].Field<string>("CallbackDisclaimer");
                // Keeps line breaks in HTML, so "line one\r\nline two" becomes "line one<br/>line
                // two".
                callbackDisclaimer = callbackDisclaimer?.Replace("\r\n", "<br/>");
                CallbackDisclaimer.Text = callbackDisclaimer;
            }
            else
            {
                CallbackDisclaimerWrapper.Visible = false;
            }
        }

        /// <summary>
        /// Both branches add the same 23 keys, so the page finds every key in either language. The
        /// Spanish branch also renames title options 2 to 4, so enrTitle needs at least five
        /// options.
        /// </summary>
        protected void InitializeLableTexts(ref QeDataNet.SqlSelect oSqlSelect, ref IncFunctions common){
			//Label Text
			if (!common.GetLanguageSettings()) { //English
				labelTexts.Add("requestacallback","Request A Callback");
				labelTexts.Add("title","Title");
				labelTexts.Add("firstname","First Name");
				labelTexts.Add("lastname","Last Name");
				labelTexts.Add("dateofbirth","Date Of Birth");
				labelTexts.Add("address","Address");
				labelTexts.Add("city","City");
				labelTexts.Add("state","State");
				labelTexts.Add("zip","Zip");
				labelTexts.Add("homephone","Home Phone");
				labelTexts.Add("workphone","Work Phone");
				labelTexts.Add("ext","Ext");
				labelTexts.Add("email","Email");
				labelTexts.Add("whencontacted","When would you like to be contacted?");
				labelTexts.Add("howheard","How Heard");
				labelTexts.Add("date","Date");
				labelTexts.Add("timerange","Time Range");
				labelTexts.Add("to","To");
				labelTexts.Add("addinfo","Additional Information");
				labelTexts.Add("brochures","Brochures");
				labelTexts.Add("selectbrochures","Please select any of the following brochures");
                labelTexts.Add("submit", "Submit Information");
                labelTexts.Add("reset", "Reset Form");

            }else{ //Spanish
				labelTexts.Add("requestacallback","Solicitar retorno de llamada");
				labelTexts.Add("title","Título");
				labelTexts.Add("firstname","Nombre del médico");
				labelTexts.Add("lastname","Apellido del médico");
				labelTexts.Add("dateofbirth","fecha de nacimiento");
				labelTexts.Add("address","Dirección");
				labelTexts.Add("city","Ciudad");
				labelTexts.Add("state","Estado");
				labelTexts.Add("zip","Zip");
				labelTexts.Add("homephone","Teléfono de la casa");
				labelTexts.Add("workphone","Teléfono del trabajo");
				labelTexts.Add("ext","Extensión");
				labelTexts.Add("email","Email");
				labelTexts.Add("howheard","¿Cómo escuchar?");
				labelTexts.Add("whencontacted","¿Cuando le gustaría ser contactado?");
				labelTexts.Add("date","Fecha");
				labelTexts.Add("timerange","Intervalo de tiempo");
				labelTexts.Add("to","a");
				labelTexts.Add("addinfo","más información");
				labelTexts.Add("brochures","Folletos");
				labelTexts.Add("selectbrochures","Por favor seleccione cualquiera de los siguientes folletos");

				enrTitle.Items[2].Text = "El Señor";
				enrTitle.Items[3].Text = "La Señora";
				enrTitle.Items[4].Text = "La Señorita";

				labelTexts.Add("submit","Enviar");
				labelTexts.Add("reset","Borrar");

            }

        }

        /// <summary>
        /// Lays out active brochures as checkboxes, four to a row, sorted by description. Rows with
        /// no brochures leave brochureInfo's display style unchanged.
        /// </summary>
        protected void ShowBrochures(ref IncFunctions common, ref QeDataNet.SqlSelect oSqlSelect){

			System.Data.DataTable retTbl;

			int colCount=0;
			HtmlTableCell myCellMain = new HtmlTableCell();
			HtmlTableRow myRow = new HtmlTableRow();
			Label foo = new Label();

			retTbl = oSqlSelect.SimpleSelect("select descript, link from rs_brchr where inactive = 0 order by rs_brchr.descript");

			if (retTbl.Rows.Count > 0){

				// The old DISPLAY value is removed before "block" is added, so the cell ends up
				// with a single display entry.
				brochureInfo.Style.Remove("DISPLAY");
				brochureInfo.Style.Add("DISPLAY", "block");

				foreach (DataRow row in retTbl.Rows){

					myCellMain = new HtmlTableCell();
					// The checkbox id and value are both the brochure link, the number that
					// GetBrochureList later looks up.
					myCellMain.InnerHtml = "<table><tr valign='middle'><td valign='top'><input type='checkbox' id='" + row["link"].ToString().Trim() + "' " +
						 "onclick='javascript:BrochureCheck(this)' value='" + row["link"].ToString().Trim() + "' " +
						 "/></td><td valign='top'>" + row["descript"].ToString().Trim() + "</td></tr></table>";
					myCellMain.Controls.Add(foo);
					myCellMain.VAlign = "top";
					myRow.Cells.Add(myCellMain);

					// colCount is 3 on the fourth cell. The row is then added and colCount goes to
					// -1, so the increment below brings it back to 0 for the next row.
					if (colCount > 2){

						brochureTbl.Rows.Add(myRow);

						myRow = new HtmlTableRow();
						colCount=-1;

					}

					colCount++;

				}

			}

			int numExtraCells;

			// Pads the last row to four cells. With 6 brochures the first row holds 4 and colCount
			// ends at 2, so 2 blank cells are added. With exactly 4, colCount ends at 0 and a
			// whole row of blanks is added. With none, the table gets one blank row.
			for (numExtraCells = 0; numExtraCells < 4 - colCount; numExtraCells++){
				myCellMain = new HtmlTableCell();
				myCellMain.InnerHtml = "&nbsp;";
				myRow.Cells.Add(myCellMain);
			}

			brochureTbl.Rows.Add(myRow);

		}

		/// <summary>
		/// The order matters: the callback id is reserved before anything else, the operator lookup
		/// may end the request, and the patient must be saved before either insert, because both
		/// use its id. access_opt is the page settings string.
		/// </summary>
		protected void SaveInfo(ref QeDataNet.SqlSelect oSqlSelect, string access_opt, ref IncFunctions common){

			int enroll_id=-1, cbId = -1;
			// "NULL" is spliced into the SQL unquoted, so an empty operator or group setting is
			// stored as SQL NULL.
			string actionGroup = "NULL", actionOperator = "NULL", actionNote = "", creator="";

			cbId = GetNextCBID(ref oSqlSelect);

			System.Data.DataRow retRow = GetOperatorInfo(ref oSqlSelect, common.htmlCode);

			if (retRow["actionGroup"].ToString().Trim() != "")
				actionGroup = retRow["actionGroup"].ToString().Trim();

			if (retRow["actionOperator"].ToString().Trim() != "")
				actionOperator = retRow["actionOperator"].ToString().Trim();

			if (retRow["actionNote"].ToString().Trim() != ""){

				// A note that is exactly two single quotes counts as empty; any other note has its
				// quotes doubled so it fits inside a SQL string literal.
				if (retRow["actionNote"].ToString().Trim() == "''")
					actionNote = "";
				else
					actionNote = retRow["actionNote"].ToString().Trim().Replace("'", "''");

			}

			if (retRow["creator"].ToString().Trim() != "")
				creator = retRow["creator"].ToString().Trim().Replace("'", "''");

			// SavePatient returns the new id as text; int.Parse throws if that text is not a whole
			// number.
			enroll_id = int.Parse(common.SavePatient(access_opt, "enr"));

			// summary3 is the "type" and "name" query values joined by a space. Every Request.Form
			// value is read through ToString, so each of these fields must be present in the post.
			oSqlSelect.Insert_Record(common.GetServerString(), common.GetDatabaseString(),
				"INSERT INTO rf_tick(l_sf_pop,l_on_call,oper_init, actionop, tic_dtet, summary3, summary1, summary2, note, l_usr_act, l_usr_grp, how_heard)values(" +
				enroll_id + "," + cbId + ",'" + creator + "', '" + retRow["initials"].ToString().Trim() + "', GETDATE(), '" +
				common.Cleanse(Request.QueryString["type"]) + " " + common.Cleanse(Request.QueryString["name"]) + "','','','" + actionNote + "'," +
				actionOperator + "," + actionGroup + ",'" + common.Cleanse(Request.Form["howHeard"].ToString()) + "')");

			// The enrollment id fills both the call and patient links, and the action operator
			// fills both the operator and initials links. cb_dtet is the chosen date value
			// followed by the "from" time, both as SetupDateDropDown formats them. The "to" time
			// is not saved.
			oSqlSelect.Insert_Record(common.GetServerString(), common.GetDatabaseString(),
				"INSERT INTO rf_cbhst(l_pop_call,l_pop_pat,l_usr_act,l_usr_init,l_usr_grp,dtet_in,cb_type,phone,notes,cb_dtet,cb_id) values(" +
				enroll_id + "," + enroll_id +"," + actionOperator + "," + actionOperator + "," + actionGroup + ",GETDATE(), 'II', '" +
				common.Cleanse(Request.Form["enrPhone"].ToString(), 15) + "','" + common.Cleanse(Request.Form["additionalInfo"].ToString()) + "','" +
				common.Cleanse(Request.Form["dateList"].ToString()) + " " + common.Cleanse(Request.Form["callTimeFrom"].ToString()) + "'," + cbId + ")");

			Response.Redirect("CallBackComplete.aspx?name=" + common.Cleanse(Request.QueryString["name"]));
		}

		/// <summary>
		/// Returns one html_ed row for htmlCode. initials is the action operator's login initials,
		/// or the action group's if the operator has none, and creator is the initials of the
		/// html_ed login. actionNote is built in SQL by joining the stored note to the brochure
		/// expression from GetBrochureList.
		/// </summary>
		protected DataRow GetOperatorInfo(ref QeDataNet.SqlSelect oSqlSelect, string htmlCode){

			string actionOperatorCol = "", actionGropuCol = "", actionNote = "";

			actionOperatorCol = "l_actionopdr";
			actionGropuCol = "l_actiongpdr";
			actionNote = "actionntdr";

			System.Data.DataTable retTbl;

			string brochureList = GetBrochureList(ref oSqlSelect);

			retTbl = oSqlSelect.SimpleSelect("select " + actionOperatorCol + " as actionOperator, " + actionGropuCol + " as actionGroup, " +
				actionNote + "+" + brochureList + " as actionNote, CASE WHEN syslogin1.initials IS NOT NULL THEN syslogin1.initials ELSE syslogin2.initials END as initials, " +
				"syslogin3.initials as creator from html_ed left join syslogin as syslogin1 on html_ed." + actionOperatorCol + " = syslogin1.link " +
				"left join syslogin as syslogin2 on html_ed." + actionGropuCol + " = syslogin2.link " +
				"left join syslogin as syslogin3 on html_ed.l_syslogin = syslogin3.link " +
				"where html_ed.cd = '" + htmlCode + "'");

			// With no configuration row, a message is written and Response.End stops the request
			// before Rows[0] is read.
			if (retTbl.Rows.Count <= 0){
				Response.Write("ERROR: Please configure the Tickler settings in Echo");
				Response.End();
			}

			return retTbl.Rows[0];

		}

		/// <summary>
		/// Returns a SQL expression, not plain text, which GetOperatorInfo appends to the note
		/// column. For "12,7," the trailing comma is dropped, the matching descriptions are sorted,
		/// and the result is CHAR(13) + 'Brochures - ' followed by those descriptions,
		/// comma-separated. An empty list, a list that is not integers, or no match all give the
		/// empty literal ''.
		/// </summary>
		protected string	GetBrochureList(ref QeDataNet.SqlSelect oSqlSelect){

			IncFunctions common = new IncFunctions(Request);
			string brochureList = common.Cleanse(Request.Form["brochureField"].ToString());

			System.Text.StringBuilder brochures = new System.Text.StringBuilder();

			if (brochureList.Length > 0){
				if (brochureList.LastIndexOf(",") == brochureList.Length - 1)
					brochureList = brochureList.Substring(0, brochureList.Length - 1);

				// Only comma-separated integers, with optional spaces and minus signs, reach the
				// IN list below.
				if (!System.Text.RegularExpressions.Regex.IsMatch(brochureList, @"^\s*-?\d+\s*(,\s*-?\d+\s*)*$"))
					return "''";

				System.Data.DataTable retTbl = oSqlSelect.SimpleSelect("select descript from rs_brchr where rs_brchr.link in (" + brochureList + ") order by rs_brchr.descript");

				if (retTbl.Rows.Count > 0){

					foreach (DataRow row in retTbl.Rows)
                        brochures.Append(row["descript"].ToString().Trim() + ",");

					// Drops the comma left after the last description.
					brochures.Remove(brochures.Length-1,1);
					return "CHAR(13) + 'Brochures - " + brochures.ToString().Replace("'", "''") + "'";
				}
			}else
				return "''";

			return "''";

		}

		/// <summary>
		/// Raises the counter and then reads it back, so the new value is returned. sysmsl2 is
		/// expected to hold a row; with none, Rows[0] throws.
		/// </summary>
		protected int GetNextCBID(ref QeDataNet.SqlSelect oSqlSelect){

			oSqlSelect.SimpleSelect("update sysmsl2 set next_cbid = next_cbid + 1");

			System.Data.DataTable retTbl = oSqlSelect.SimpleSelect("select next_cbid from sysmsl2");
			System.Data.DataRow retRow = retTbl.Rows[0];

			return int.Parse(retRow["next_cbid"].ToString().Trim());

		}

        /// <summary>
        /// Fills the date list with the weekdays among the 14 days starting today, and both time
        /// lists with half-hour steps from 8:00 to 18:00.
        /// </summary>
        protected void SetupDateDropDown(ref IncFunctions common){

            DateTime currentTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 8, 0, 0);
            DateTime endTimeOfDay = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 18, 0, 0);
            string weekday = "";

            // Any 14 consecutive days hold exactly two Saturdays and two Sundays, so the date list
            // always gets 10 entries.
            for(int i = 0; i < 14; i++){

                weekday = currentTime.AddDays(i).DayOfWeek.ToString().Trim();

                if (weekday != DayOfWeek.Saturday.ToString() && weekday != DayOfWeek.Sunday.ToString()){

                    weekday = currentTime.AddDays(i).ToLongDateString();

                    // Only the display text uses the Spanish long date. The culture is restored
                    // right away, so the value stays a short date in the request's culture.
                    if (common.GetLanguageSettings()){

                        System.Globalization.CultureInfo old_ci = System.Threading.Thread.CurrentThread.CurrentCulture;
                        System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("es-ES");
                        System.Threading.Thread.CurrentThread.CurrentCulture = ci;

                        weekday = currentTime.AddDays(i).ToLongDateString();

                        System.Threading.Thread.CurrentThread.CurrentCulture = old_ci;

                    }

                    dateList.Items.Add(new ListItem(weekday, currentTime.AddDays(i).ToShortDateString()));

                }


            }

            // This loop must come after the date loop, because it advances currentTime. The 18:00
            // bound is inclusive, so each time list gets 21 entries in the culture's short time
            // format.
            while (currentTime.TimeOfDay <= endTimeOfDay.TimeOfDay){
                callTimeFrom.Items.Add(new ListItem(currentTime.ToString("t"), currentTime.ToString("t")));
                callTimeTo.Items.Add(new ListItem(currentTime.ToString("t"), currentTime.ToString("t")));
                currentTime = currentTime.AddMinutes(30);
            }

        }

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e){
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent(){    

		}
		#endregion
	}
}
