using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

public sealed class WebApp : IDisposable
{
    readonly Process server;
    public readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8085") };

    public WebApp()
    {
        // start.sh sits four levels above the test output folder; it is started and not awaited,
        // since the server keeps running.
        server = Process.Start("bash", Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../start.sh")));
        // Polls the home page every half second for at most 120 tries, about a minute; connection
        // failures arrive from .Result as AggregateException and count as not ready yet.
        for (int i = 0; i < 120; i++)
        {
            try { if (Client.GetAsync("/").Result.IsSuccessStatusCode) return; } catch (AggregateException) { }
            Thread.Sleep(500);
        }
        throw new TimeoutException("the web app did not start");
    }

    /// <summary>
    /// Kills the whole tree so the processes started by the script stop too, not only bash.
    /// </summary>
    public void Dispose() => server.Kill(entireProcessTree: true);
}

public class WebTests : IClassFixture<WebApp>
{
    readonly HttpClient client;
    public WebTests(WebApp app) => client = app.Client;

    /// <summary>
    /// Blocks on .Result; GetStringAsync throws on a non-success status, wrapped in
    /// AggregateException.
    /// </summary>
    string Get(string path) => client.GetStringAsync(path).Result;

    /// <summary>Posts a form as a browser does, with an anti-forgery token.</summary>
    HttpResponseMessage Post(string path, string name, string description, string price)
    {
        // A fresh Create form is fetched on every post to scrape its token; the client's default
        // cookie handling keeps the matching anti-forgery cookie from that GET, which the check
        // needs alongside the form field.
        string token = Regex.Match(Get("/Item/Create"), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        return client.PostAsync(path, new FormUrlEncodedContent(new Dictionary<string, string> {
            ["__RequestVerificationToken"] = token, ["Name"] = name, ["Description"] = description, ["Price"] = price })).Result;
    }

    [Theory]
    [InlineData("/", "Shop Bridge")]
    [InlineData("/Home/About", "Shop Bridge contains a list of items to sell.")]
    [InlineData("/Home/Contact", "Contact Us on support@contact.example")]
    public void HomeScreensShow(string path, string text)
    {
        Assert.Contains(text, Get(path));
    }

    [Fact]
    public void ItemsAreCreatedListedEditedAndDeleted()
    {
        string lamp = "Lamp " + Guid.NewGuid(), chair = "Chair " + Guid.NewGuid();
        Assert.Equal(HttpStatusCode.OK, Post("/Item/Create", lamp, "Desk lamp", "12.50").StatusCode);
        Post("/Item/Create", chair, "Oak", "40");
        string list = Get("/Item");
        Assert.Contains(chair, list);
        // The lazy match takes the first Details link after the lamp's name in the listing, which
        // holds its id.
        string id = Regex.Match(list, Regex.Escape(lamp) + "[\\s\\S]*?/Item/Details/(\\d+)").Groups[1].Value;
        Assert.Contains("Desk lamp", Get("/Item/Details/" + id));
        Post("/Item/Edit/" + id, lamp, "Desk lamp", "15.75");
        Assert.Contains("15.75", Get("/Item/Details/" + id));
        // The delete post sends empty fields; the page it lands on must no longer list the lamp.
        Assert.DoesNotContain(lamp, Post("/Item/Delete/" + id, "", "", "").Content.ReadAsStringAsync().Result);
        // Editing the id after deletion must show the app's error text.
        Assert.Contains("Something went wrong", Post("/Item/Edit/" + id, lamp, "", "1").Content.ReadAsStringAsync().Result);
        // Deleting the lamp must leave the chair listed.
        Assert.Contains(chair, Get("/Item"));
    }

    [Fact]
    public void CreateWithoutAPriceShowsTheFormAgain()
    {
        string name = "Priceless " + Guid.NewGuid();
        // An empty price fails validation and shows the form again with the message, and the item
        // must not reach the list.
        Assert.Contains("The Price field is required.", Post("/Item/Create", name, "x", "").Content.ReadAsStringAsync().Result);
        Assert.DoesNotContain(name, Get("/Item"));
    }

    [Theory]
    [InlineData("/Nowhere", HttpStatusCode.NotFound)]
    [InlineData("/Item/Details/999999", HttpStatusCode.NotFound)]
    [InlineData("/Item/Details", HttpStatusCode.BadRequest)]
    [InlineData("/Item/Edit", HttpStatusCode.BadRequest)]
    [InlineData("/Item/Delete/1", HttpStatusCode.NotFound)]
    public void BadAddressesAreRefused(string path, HttpStatusCode status)
    {
        // GetAsync does not throw on error statuses, so the code can be compared: an unknown path
        // or id gives NotFound, and a missing id gives BadRequest.
        Assert.Equal(status, client.GetAsync(path).Result.StatusCode);
    }
}
