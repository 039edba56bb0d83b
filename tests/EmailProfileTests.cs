/*
 * Posts the email-profile form and searches the log printed by the test SMTP server to see what
 * was mailed. The profile page is first opened in the same Site session, and the mailed body must
 * show that physician's record table rather than the HTML posted in EmailHTML. An address the site
 * rejects must produce an error page and no message in the log.
 */
namespace SiteTests;

public class EmailProfileTests
{
    // What the SMTP server that start.sh runs has printed of the messages it received.
    static string MailLog() => File.ReadAllText(Environment.GetEnvironmentVariable("SMTP_LOG")
        ?? Path.Combine(AppContext.BaseDirectory, "../../../../.run/smtp.log"));

    /// <summary>
    /// The hidden fields come from a fresh GET of the form in this same session. The address, the
    /// profile HTML and the Send button value are then added on top.
    /// </summary>
    static HttpResponseMessage Send(Site site, string address, string profile)
    {
        return site.Post("emailprofile.aspx", site.GetText("emailprofile.aspx"),
            new() { ["EmailHTML"] = profile, ["EmailAddress"] = address, ["SendEmail"] = "Send" });
    }

    [Fact]
    public void ProfileIsMailedToTheAddress()
    {
        var (drId, lastName) = Site.AddPhysician("MD");
        var site = new Site();
        // Opening the profile in this cookie session lets the mailed message contain the drname
        // row for lastName, even though different HTML is posted.
        site.Get("PhysicianProfile.aspx?link=" + drId);
        string address = Site.UniqueName() + "@example.com";
        string page = Send(site, address, "<p>Not the profile the site showed</p>").Content.ReadAsStringAsync().Result;

        Assert.Contains("<script>window.close();</script>", page);
        string message = "";
        // Delivery is not awaited, so the log is read up to 50 times with 100 ms between tries,
        // about five seconds. Each read looks for the block addressed to this test's unique
        // address.
        for (int i = 0; i < 50 && message == ""; i++, Thread.Sleep(100))
            message = MailLog().Split("MESSAGE FOLLOWS").FirstOrDefault(m => m.Contains("To: " + address)) ?? "";
        Assert.Contains("From: referrals@localhost.localdomain", message);
        Assert.Contains("Subject: Physician Profile", message);
        Assert.Contains("<td>dr_lname</td><td>" + lastName + "</td>", message);
        Assert.DoesNotContain("Not the profile the site showed", message);
        // The footer names the user agent that Site sends by default.
        Assert.Contains("Emailed from client using: Mozilla/5.0 (X11; Linux x86_64) SiteTests", message);
    }

    [Fact]
    public void InvalidAddressIsRefused()
    {
        // The domain has no dot, and the page must refuse it.
        string address = Site.UniqueName() + "@example";
        string page = Send(new Site(), address, "<p>profile</p>").Content.ReadAsStringAsync().Result;

        Assert.Contains("The email address entered was not a valid address.", page);
        // Waits half a second so a message sent by mistake would have time to reach the log.
        Thread.Sleep(500);
        Assert.DoesNotContain(address, MailLog());
    }
}
