using System.Data;
using System.Net;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace SiteTests;

/// <summary>A browser's session with the running site, and the stand-in database behind it.</summary>
public class Site
{
    public const string Root = "http://127.0.0.1:8080/directory/";
    readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });

    public Site(string userAgent = "Mozilla/5.0 (X11; Linux x86_64) SiteTests")
    {
        client.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);
    }

    public HttpResponseMessage Get(string page) => client.GetAsync(Root + page).Result;

    public string GetText(string page) => Get(page).Content.ReadAsStringAsync().Result;

    /// <summary>Posts a form as a browser would: its hidden fields as the page gave them, then the fields filled in.</summary>
    public HttpResponseMessage Post(string page, string formHtml, Dictionary<string, string> fields)
    {
        var form = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(formHtml, "<input[^>]*type=\"hidden\"[^>]*>"))
        {
            string name = Regex.Match(input.Value, "name=\"([^\"]+)\"").Groups[1].Value;
            form[name] = WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value);
        }
        foreach (var field in fields)
            form[field.Key] = field.Value;
        return client.PostAsync(Root + page, new FormUrlEncodedContent(form)).Result;
    }

    public static DataTable Query(string sql, params object[] values)
    {
        using var connection = new MySqlConnection("Server=127.0.0.1;User ID=physref;Password=physref;Database=physref");
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        for (int i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue("@p" + i, values[i]);
        var table = new DataTable();
        table.Load(command.ExecuteReader());
        return table;
    }

    /// <summary>Adds a physician of its own for a test: its dr_id and its last name.</summary>
    public static (string DrId, string LastName) AddPhysician(string title)
    {
        string drId = new Random().Next(100000, 999999).ToString(), lastName = UniqueName();
        Query("insert into drname (dr_id, dr_fname, dr_lname, drtitle) values (@p0, 'Dana', @p1, @p2)", drId, lastName, title);
        return (drId, lastName);
    }

    /// <summary>A name no other test uses, of letters only, that the site's Cleanse leaves as it is.</summary>
    public static string UniqueName() => "T" + new string(Guid.NewGuid().ToString("N").Select(c => (char)('a' + c % 16)).Take(10).ToArray());
}
