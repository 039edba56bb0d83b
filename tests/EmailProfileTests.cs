namespace SiteTests;

public class EmailProfileTests
{
    // What the SMTP server that start.sh runs has printed of the messages it received.
    static string MailLog() => File.ReadAllText(Environment.GetEnvironmentVariable("SMTP_LOG")
        ?? Path.Combine(AppContext.BaseDirectory, "../../../../.run/smtp.log"));

    static HttpResponseMessage Send(string address, string profile)
    {
        var site = new Site();
        return site.Post("emailprofile.aspx", site.GetText("emailprofile.aspx"),
            new() { ["EmailHTML"] = profile, ["EmailAddress"] = address, ["SendEmail"] = "Send" });
    }

    [Fact]
    public void ProfileIsMailedToTheAddress()
    {
        string address = Site.UniqueName() + "@example.com";
        string page = Send(address, "<table width=100%><tr><td class=&quot;name&quot;>Alice Moreno</td></tr></table>").Content.ReadAsStringAsync().Result;

        Assert.Contains("<script>window.close();</script>", page);
        string message = "";
        for (int i = 0; i < 50 && message == ""; i++, Thread.Sleep(100))
            message = MailLog().Split("MESSAGE FOLLOWS").FirstOrDefault(m => m.Contains("To: " + address)) ?? "";
        Assert.Contains("From: referrals@localhost.localdomain", message);
        Assert.Contains("Subject: Physician Profile", message);
        Assert.Contains("<td class=\"name\">Alice Moreno</td>", message);
        Assert.Contains("Emailed from client using: Mozilla/5.0 (X11; Linux x86_64) SiteTests", message);
    }

    [Fact]
    public void InvalidAddressIsRefused()
    {
        string address = Site.UniqueName() + "@example";
        string page = Send(address, "<p>profile</p>").Content.ReadAsStringAsync().Result;

        Assert.Contains("The email address entered was not a valid address.", page);
        Thread.Sleep(500);
        Assert.DoesNotContain(address, MailLog());
    }
}
