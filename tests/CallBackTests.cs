/*
 * Drives the callback request page through a Site session. Each test first reads the form, then
 * posts it with filled-in fields and the first date the form offers, and checks the rendered HTML
 * or the rows the post filed in patient, rf_tick and rf_cbhst. Every test works on a physician or
 * last name of its own, so its rows can be found by that value without picking up rows from other
 * tests. One test blanks shared html_ed settings and puts them back in a finally block, so later
 * requests see values again.
 */
using System.Data;
using System.Text.RegularExpressions;

namespace SiteTests;

public class CallBackTests
{
    /// <summary>
    /// Builds a new dictionary on each call, so Save can add dateList without changing any other
    /// test's fields. brochureField takes brochure values as a comma list, such as "1,3".
    /// </summary>
    static Dictionary<string, string> Fields(string first, string last, string address, string brochures) => new()
    {
        ["enrTitle"] = "Mr.", ["enrFirst"] = first, ["enrLast"] = last, ["enrBirthDate"] = "01/02/1980",
        ["enrAddress"] = address, ["enrAddress2"] = "", ["enrCity"] = "Austin", ["enrState"] = "TX", ["enrZip"] = "78701",
        ["enrPhone"] = "5125550100", ["enrWorkPhone"] = "", ["enrWorkExt"] = "", ["enrEmail"] = "",
        ["howHeard"] = "TV", ["callTimeFrom"] = "09:00", ["callTimeTo"] = "10:00",
        ["additionalInfo"] = "Mornings are best", ["brochureField"] = brochures,
    };

    // Posts the general form, for the first day it offers, as the page's own script does when it is submitted.
    static HttpResponseMessage Save(Site site, Dictionary<string, string> fields)
    {
        // The form is fetched first, in the same cookie session, so that Post can copy its hidden
        // fields into the posted body.
        string form = site.GetText("CallBack.aspx");
        // dateList must carry a date the page itself offered, so the first one is taken from the
        // fetched HTML.
        fields["dateList"] = FirstDay(form);
        return site.Post("CallBack.aspx?from=save&type=Physician%20Referral&name=", form, fields);
    }

    /// <summary>
    /// Captures the value of the first option after the dateList select tag. If nothing matches,
    /// the group's Value is an empty string.
    /// </summary>
    static string FirstDay(string form) => Regex.Match(form, "name=\"dateList\"[^>]*>\\s*<option value=\"([^\"]+)\"").Groups[1].Value;

    /// <summary>
    /// The last name comes from UniqueName, so the rows found here are the ones this test's own
    /// posts created.
    /// </summary>
    static DataTable Patients(string last) => Site.Query("select link, address from patient where last_name = @p0", last);

    [Fact]
    public void FormShowsThePhysicianAndItsChoices()
    {
        // AddPhysician always inserts first name Dana with the given title, which is why the page
        // must show "Dana <last>, DO".
        var (drId, lastName) = Site.AddPhysician("DO");
        var site = new Site();
        string html = site.GetText("CallBack.aspx?from=profile&link=" + drId);

        // The lists must show descriptions rather than codes (Texas, Television), offer times from
        // 08:00 to 18:00 and a brochure checkbox with value 1. The entries named in the
        // DoesNotContain checks must stay out of them.
        Assert.Contains("Physician Name:", html);
        Assert.Contains("Dana " + lastName + ", DO", html);
        Assert.Contains(">Texas</option>", html);
        Assert.Contains(">Television</option>", html);
        Assert.DoesNotContain("Not a how-heard code", html);
        Assert.Contains("value=\"08:00\"", html);
        Assert.Contains("value=\"18:00\"", html);
        Assert.Contains("BrochureCheck(this)' value='1'", html);
        Assert.DoesNotContain("Retired brochure", html);
        Assert.Contains("within one business day.<br/>In an emergency", html);

        // A link that is not a number has to produce the error text instead of a form.
        Assert.Contains("Error: Invalid drname.dr_id", site.GetText("CallBack.aspx?from=profile&link=abc"));
    }

    [Fact]
    public void SavingFilesTheCallbackForTheCallCentre()
    {
        string last = Site.UniqueName();
        var fields = Fields("Tom", last, "1 Main St", "1,3");
        var response = Save(new Site(), fields);

        // Site never follows redirects, so the 302 and its Location header are checked directly.
        Assert.Equal(302, (int)response.StatusCode);
        Assert.StartsWith("/directory/CallBackComplete.aspx", response.Headers.Location.ToString());
        // Rows[0] throws if the post filed no patient, which fails the test at this point.
        var patient = Patients(last).Rows[0];
        var tick = Site.Query("select l_on_call, note, how_heard, l_usr_act, l_usr_grp from rf_tick where l_sf_pop = @p0", patient["link"]).Rows[0];
        // Brochure values "1,3" must reach the ticket's note as their names, appended at the end.
        Assert.EndsWith("Brochures - Healthy Aging,Heart Health", (string)tick["note"]);
        Assert.Equal("TV", tick["how_heard"]);
        Assert.Equal(2, tick["l_usr_act"]);
        Assert.Equal(3, tick["l_usr_grp"]);
        var callback = Site.Query("select phone, notes, cb_dtet, cb_id from rf_cbhst where l_pop_pat = @p0", patient["link"]).Rows[0];
        Assert.Equal("5125550100", callback["phone"]);
        Assert.Equal("Mornings are best", callback["notes"]);
        // cb_dtet is the posted date joined to callTimeFrom by a space: date D with "09:00"
        // becomes "D 09:00".
        Assert.Equal(fields["dateList"] + " 09:00", callback["cb_dtet"]);
        // The ticket's l_on_call must equal the callback's cb_id, which links the two rows.
        Assert.Equal(tick["l_on_call"], callback["cb_id"]);
    }

    [Fact]
    public void SavingAgainMatchesThePatientAndUpdatesTheAddress()
    {
        string last = Site.UniqueName();
        // Both posts use the same first and last name but different addresses. The second post
        // must reuse the patient, replace its address and still file a second ticket.
        Save(new Site(), Fields("Ann", last, "1 Old Road", ""));
        Save(new Site(), Fields("Ann", last, "2 New Road", ""));

        var patients = Patients(last);
        Assert.Single(patients.Rows);
        Assert.Equal("2 New Road", patients.Rows[0]["address"]);
        // Convert.ToInt64 lets the count be compared as 2 whatever integer type the driver
        // returns.
        Assert.Equal(2L, Convert.ToInt64(Site.Query("select count(*) from rf_tick where l_sf_pop = @p0", patients.Rows[0]["link"]).Rows[0][0]));
    }

    [Fact]
    public void SettingsLeftNullStillGiveTheForm()
    {
        // The disclaimer is read before it is blanked, so the finally block can restore the exact
        // value.
        object disclaimer = Site.Query("select CallbackDisclaimer from html_ed where cd = 'PHYREF'").Rows[0][0];
        Site.Query("update html_ed set CallbackDisclaimer = null where cd = 'PHYREF'");
        Site.Query("update html_ed set alternateLanguage = null where cd = 'PHYREFM'");
        try
        {
            Assert.Contains("<h2>Request A Callback</h2>", new Site().GetText("CallBack.aspx"));
            // Even with the mobile row's alternateLanguage null, the BlackBerry agent must still
            // get the English heading.
            Assert.Contains("<h2>Request A Callback</h2>", new Site("BlackBerry9700/5.0.0.351 Profile/MIDP-2.1").GetText("CallBack.aspx"));
        }
        finally
        {
            Site.Query("update html_ed set CallbackDisclaimer = @p0 where cd = 'PHYREF'", disclaimer);
            // alternateLanguage is not read beforehand, so it is set back to a fixed 1 rather than
            // to a saved value.
            Site.Query("update html_ed set alternateLanguage = 1 where cd = 'PHYREFM'");
        }
    }

    [Fact]
    public void MobileSettingsRowGivesTheSpanishForm()
    {
        // The BlackBerry agent gets the Spanish form, with Spanish titles and day names, while the
        // default agent still gets the English heading.
        string mobile = new Site("BlackBerry9700/5.0.0.351 Profile/MIDP-2.1").GetText("CallBack.aspx");
        Assert.Contains("Solicitar retorno de llamada", mobile);
        Assert.Contains("El Señor", mobile);
        Assert.Contains("lunes", mobile);

        Assert.Contains("Request A Callback", new Site().GetText("CallBack.aspx"));
    }
}
