/*
 * Checks that FAQ.aspx answers 200 with a form named Form1 and the FAQ heading.
 */
namespace SiteTests;

public class FaqTests
{
    [Fact]
    public void FaqPageIsServed()
    {
        var response = new Site().Get("FAQ.aspx");
        Assert.Equal(200, (int)response.StatusCode);
        string html = response.Content.ReadAsStringAsync().Result;
        Assert.Contains("id=\"Form1\"", html);
        Assert.Contains("Frequently Asked Questions", html);
    }
}
