/*
 * These tests run against one FenrerixServer fixture shared by the whole class, so every citizen
 * sign-in uses a different CPR number. The client services wrap HttpClients from the fixture:
 * Anonymous() calls without signing in, while SignInCitizen and SignInAdministrator return
 * signed-in clients. Together the tests check which loss events and announcements the public sees,
 * the roles a LoginState reports, logout, and who may write announcements or profiles.
 */
using System.Net;
using System.Net.Http.Json;
using Fenrerix.Client.Services;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace Fenrerix.Tests;

public class StartTests : IClassFixture<FenrerixServer>
{
    private readonly FenrerixServer _server;

    public StartTests(FenrerixServer server) => _server = server;

    [Fact]
    public async Task The_front_page_lists_the_loss_events_claims_can_still_be_filed_for()
    {
        // The repository and DbContext come from one scope, so the SaveChangesAsync call below
        // writes what the repository added.
        using (var scope = _server.Services.CreateScope())
        {
            var lossEvents = scope.ServiceProvider.GetRequiredService<ILossEventRepository>();
            // Claims can be filed for this event for another 30 days.
            lossEvents.Add("Stormflod december", LossEventType.StormSurge, DateTime.Today, DateTimeOffset.Now.AddDays(30), "2630");
            // This event's deadline passed a day ago, so the front page must leave it out.
            lossEvents.Add("Skybrud i fjor", LossEventType.Flood, DateTime.Today.AddYears(-1), DateTimeOffset.Now.AddDays(-1));
            await scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().SaveChangesAsync();
        }

        var current = await new LossEventService(_server.Anonymous()).GetAllCurrentLossEventsInfosAsync();

        Assert.Contains(current, x => x.Title == "Stormflod december");
        Assert.DoesNotContain(current, x => x.Title == "Skybrud i fjor");
    }

    [Fact]
    public async Task A_citizen_and_the_administrator_sign_in_get_their_roles_and_sign_out()
    {
        var citizen = await _server.SignInCitizen("0101801234", "Karen Jensen");
        var administrator = await _server.SignInAdministrator();

        var citizenState = await citizen.GetFromJsonAsync<LoginState>("Authentication/LoginState");
        var administratorState = await administrator.GetFromJsonAsync<LoginState>("Authentication/LoginState");
        Assert.Equal("Karen Jensen", citizenState!.UserName);
        Assert.Empty(citizenState.Roles);
        // The administrator's roles are exactly one: SystemAdministrator.
        Assert.Equal([nameof(BaseRole.SystemAdministrator)], administratorState!.Roles);

        await citizen.GetAsync("Authentication/logout");
        // After logout, LoginState answers 204 with no body, and the protected profile API answers
        // 401.
        Assert.Equal(HttpStatusCode.NoContent, (await citizen.GetAsync("Authentication/LoginState")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await citizen.GetAsync("api/Users/Profile")).StatusCode);
    }

    [Fact]
    public async Task An_active_operation_announcement_is_shown_to_everyone_and_only_administrators_write_them()
    {
        var administrator = new OperationAnnouncementService(await _server.SignInAdministrator());
        // "Nu" began an hour ago and runs for two hours, so it is active now; "Senere" only starts
        // tomorrow.
        await administrator.AddAsync(Announcement("Nu", DateTimeOffset.Now.AddHours(-1)));
        await administrator.AddAsync(Announcement("Senere", DateTimeOffset.Now.AddDays(1)));

        var active = await new OperationAnnouncementService(_server.Anonymous()).GetActiveAsync();

        Assert.Contains(active, x => x.Title == "Nu");
        Assert.DoesNotContain(active, x => x.Title == "Senere");
        var citizen = new OperationAnnouncementService(await _server.SignInCitizen("0101801235", "Ole Olsen"));
        // A non-success answer reaches the client service as a SytenexClientException that carries
        // the HTTP status.
        var refused = await Assert.ThrowsAsync<SytenexClientException>(() => citizen.AddAsync(Announcement("Nej", DateTimeOffset.Now)));
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
    }

    [Fact]
    public async Task A_new_citizen_completes_the_profile_with_an_e_mail_and_only_their_own()
    {
        var client = await _server.SignInCitizen("0101801236", "Peter Hansen");
        var users = new UserService(client);
        var profile = await users.GetUserProfileAsync();
        Assert.False(profile!.IsProfileComplete);

        profile.Email = "peter@example.dk";
        profile.Address = "Taastrup Hovedgade 86";
        profile.PostalCode = "2630";
        await users.UpdateUserProfileAsync(profile);

        Assert.True((await client.GetFromJsonAsync<LoginState>("Authentication/LoginState"))!.IsProfileComplete);
        Assert.Equal("Taastrup Hovedgade 86", (await users.GetUserProfileAsync())!.Address);
        // With another user's id in the profile, the update must fail.
        profile.UserId = Guid.NewGuid();
        await Assert.ThrowsAsync<SytenexClientException>(() => users.UpdateUserProfileAsync(profile));
    }

    /// <summary>
    /// Each announcement is active for two hours from its start.
    /// </summary>
    private static OperationAnnouncementModel Announcement(string title, DateTimeOffset from)
        => new() { Title = title, Message = "Driftsforstyrrelse", ActiveFrom = from, ActiveTo = from.AddHours(2) };
}
