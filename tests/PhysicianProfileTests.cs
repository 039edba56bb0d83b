/*
 * Requests the profile page for a physician the test adds itself. It checks that the record table
 * and the last name are rendered and that a hit row naming the page is written to msl_hits. An
 * unknown link must instead redirect to the physician search without rendering a table.
 */
namespace SiteTests;

public class PhysicianProfileTests
{
    [Fact]
    public void ProfileShowsThePhysicianAndLogsTheHit()
    {
        var (drId, lastName) = Site.AddPhysician("MD");

        var response = new Site().Get("PhysicianProfile.aspx?link=" + drId);

        Assert.Equal(200, (int)response.StatusCode);
        string html = response.Content.ReadAsStringAsync().Result;
        Assert.Contains("<table width=50%>", html);
        Assert.Contains(lastName, html);
        var hit = Site.Query("select dte, time, page from msl_hits where dr_id = @p0", drId).Rows[0];
        // The hit date is stored as MM/dd/yyyy text and compared with today's local date. The time
        // is stored as hh:mm:ss text.
        Assert.Equal(DateTime.Now.ToString("MM/dd/yyyy"), hit["dte"]);
        Assert.Matches(@"^\d\d:\d\d:\d\d$", (string)hit["time"]);
        Assert.Equal("PhysicianProfile", hit["page"]);
    }

    [Fact]
    public void UnknownPhysicianRedirectsToTheSearch()
    {
        // 987654321 lies above AddPhysician's 100000–999999 range, so no physician a test adds can
        // have this id.
        var response = new Site().Get("PhysicianProfile.aspx?link=987654321");

        Assert.Equal(302, (int)response.StatusCode);
        Assert.EndsWith("PhysicianSearch.aspx", response.Headers.Location.ToString());
        Assert.DoesNotContain("<table width=50%>", response.Content.ReadAsStringAsync().Result);
    }
}
