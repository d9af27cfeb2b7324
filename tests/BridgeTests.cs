/*
 * Drives the built bridge as a child process under mono: each test writes one JSON request to its
 * standard input and compares the single line it prints. The package name, catalogue path and
 * window handle that Run sets decide which branch the bridge takes. The expected purchase and
 * review answers match the fixed results of the Store stub, so they never report success.
 */
using System.Diagnostics;
using Xunit;

public class BridgeTests
{
    /// <summary>Runs the bridge as its callers do and returns its one line of output.</summary>
    static string Run(string request, string package = "Zal.Remote_1.0.0.0_x64__test", string catalogue = null, string window = "4242")
    {
        // The bridge is found four levels above the test output folder in src/bin; the window
        // handle, when given, is its only argument.
        var start = new ProcessStartInfo("mono") { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "../../../../src/bin/StoreBridge.exe"));
        // A null window leaves the argument out, which the failure theory expects to end in the
        // 80070057 detail.
        if (window != null) start.ArgumentList.Add(window);
        start.Environment["STORE_PACKAGE_FULL_NAME"] = package;
        // Left unset unless a test names a catalogue, so the default catalogue file is read.
        if (catalogue != null) start.Environment["STORE_CATALOGUE"] = catalogue;
        using var process = Process.Start(start)!;
        process.StandardInput.WriteLine(request);
        // Closing stdin ends the request; ReadToEnd then waits until the bridge closes its output
        // after its one reply.
        process.StandardInput.Close();
        return process.StandardOutput.ReadToEnd().Trim();
    }

    [Fact]
    public void ProductGivesTheDefaultSubscription()
    {
        // A request with neither product nor token gives the default product, here a one-year
        // subscription with a trial at $19.99.
        Assert.Equal("""{"ok":true,"available":true,"price":"$19.99","owned":false,"periodic":true,"period":1,"unit":"Year","trial":true}""",
            Run("""{"action":"product"}"""));
    }

    [Theory]
    [InlineData("pro_1", """{"ok":true,"available":true,"price":"$4.99","owned":false,"periodic":false,"period":0,"unit":"","trial":false}""")]
    [InlineData("pro_2", """{"ok":true,"available":false}""")]
    public void ProductNeedsItsOwnToken(string token, string expected)
    {
        // The same product id gives full details with token pro_1 but only available:false with
        // pro_2, so the token decides whether the product counts as found.
        Assert.Equal(expected, Run($$"""{"action":"product","product":"ABCDEF123456","token":"{{token}}"}"""));
    }

    [Theory]
    [InlineData("purchase", """{"ok":false,"status":"NotPurchased"}""")]
    [InlineData("review", """{"ok":false,"status":"CanceledByUser"}""")]
    public void StoreDialogsAnswerWithTheirStatus(string action, string expected)
    {
        Assert.Equal(expected, Run($$"""{"action":"{{action}}"}"""));
    }

    [Theory]
    [InlineData("collections")]
    [InlineData("purchase-id")]
    public void CustomerKeysFollowTicketAndReference(string action)
    {
        string first = Run($$"""{"action":"{{action}}","ticket":"t1","reference":"user-1"}""");
        // A non-empty ticket must give ok:true with a value.
        Assert.StartsWith("""{"ok":true,"value":""", first);
        // Changing only the reference must change the key.
        Assert.NotEqual(first, Run($$"""{"action":"{{action}}","ticket":"t1","reference":"user-2"}"""));
        // An empty ticket gives ok:false with an empty value.
        Assert.Equal("""{"ok":false,"value":""}""", Run($$"""{"action":"{{action}}","ticket":"","reference":"user-1"}"""));
    }

    [Fact]
    public void WithoutAPackageTheStoreMustBeInstalled()
    {
        // An empty STORE_PACKAGE_FULL_NAME is answered with store-install-required instead of
        // product details.
        Assert.Equal("""{"ok":false,"error":"store-install-required"}""", Run("""{"action":"product"}""", package: ""));
    }

    [Theory]
    [InlineData("""{"action":"product","product":"abc"}""", null, "4242", "80070057")]
    [InlineData("""{"action":"product"}""", null, null, "80070057")]
    [InlineData("""{"action":"collections","reference":"user-1"}""", null, "4242", "80131577")]
    [InlineData("""{"action":"refund"}""", null, "4242", "80070057")]
    [InlineData("""{"action":"product"}""", "/nonexistent/catalogue.json", "4242", "80070003")]
    public void FailuresAnswerStoreUnavailable(string request, string catalogue, string window, string hresult)
    {
        // Each case expects store-unavailable with its own code as detail: a short product id, no
        // window argument, collections without a ticket, an unknown action, and a catalogue path
        // that does not exist.
        Assert.Equal($$"""{"ok":false,"error":"store-unavailable","detail":"{{hresult}}"}""", Run(request, catalogue: catalogue, window: window));
    }
}
