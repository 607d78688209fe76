using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Fenrerix.Tests;

/// <summary>
/// The real server on a database of its own, and clients signed in through its sign-in stand-in.
/// </summary>
public class FenrerixServer : WebApplicationFactory<Program>
{
    public const string AdministratorCvr = "30741633";
    public const string AdministratorName = "Systemadministrator";

    private readonly string _database = Path.Combine(Path.GetTempPath(), $"fenrerix-test-{Guid.NewGuid():N}.db");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
        => builder.UseSetting("ConnectionStrings:Fenrerix", $"Data Source={_database};Pooling=false")
            .UseSetting("Mail:OutboxFolder", Path.Combine(Path.GetTempPath(), $"fenrerix-test-outbox-{Guid.NewGuid():N}"));

    public HttpClient Anonymous() => CreateClient();

    public Task<HttpClient> SignInCitizen(string cpr, string name) => SignIn(new() { ["cpr"] = cpr, ["name"] = name });

    public Task<HttpClient> SignInProfessional(string cvr, string name) => SignIn(new() { ["cvr"] = cvr, ["name"] = name });

    public Task<HttpClient> SignInAdministrator() => SignInProfessional(AdministratorCvr, AdministratorName);

    private async Task<HttpClient> SignIn(Dictionary<string, string> form)
    {
        var client = CreateClient();
        (await client.PostAsync("Authentication/SignedIn", new FormUrlEncodedContent(form))).EnsureSuccessStatusCode();
        return client;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        File.Delete(_database);
    }
}
