/*
 * Integration tests that drive the client's service classes over HTTP against one server fixture
 * shared by the whole class. Each test files its own case and invites its own e-mail address, so
 * cards and mails from other tests never match. Each test also signs in fresh citizens whose CPR
 * numbers come from a shared counter. Invitation tokens are taken from the mail files the outbox
 * sender writes, so a token can only be read after the invite or resend that sent it.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Fenrerix.Client.Services;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Mail;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace Fenrerix.Tests;

/// <summary>
/// The injured party's representative through the client's own services against the real server: invited by the
/// caseworker by e-mail, accepting through the link, and the profiles of the users on the case.
/// </summary>
public class RepresentativeTests : IClassFixture<FenrerixServer>
{
    private readonly FenrerixServer _server;
    /// <summary>
    /// Incremented with Interlocked so parallel sign-ins still get distinct CPR numbers.
    /// </summary>
    private static int _next;

    public RepresentativeTests(FenrerixServer server) => _server = server;

    [Fact]
    public async Task The_caseworker_invites_a_representative_who_accepts_and_then_opens_the_case_as_the_injured_party()
    {
        var c = await NewCase();
        var cardId = await Api<RepresentativeCaseCardModel>(c.Caseworker, "Representative").AddAsync(c.Id, new() { Email = "advokat@example.dk" });
        var token = TokenFromOutbox("advokat@example.dk", c.Number);

        var representative = await _server.SignInCitizen(NextCpr(), "Rasmus Repræsentant");
        // Before accepting, the representative has no access to the case; ThrowsAnyAsync also
        // accepts exceptions derived from HttpRequestException.
        await Assert.ThrowsAnyAsync<HttpRequestException>(() => new CaseFileService(representative).GetCaseFileByCaseNumber(c.Number));
        await new RepresentativeService(representative, new CaseFileService(representative)).ConfirmInvitation(c.Number, token);

        var caseFile = (await new CaseFileService(representative).GetCaseFileByCaseNumber(c.Number))!;
        Assert.Equal(CaseFileRole.InjuredParty, caseFile.CaseFileRole);
        var card = Assert.Single(caseFile.RepresentativeCaseCards);
        Assert.Equal(EmailInvitationStatusType.AccessGranted, card.EmailInvitationStatus);
        // The acceptance is recorded as a change by the representative, while the injured party
        // card keeps the name it was filed under.
        Assert.Equal("Rasmus Repræsentant", card.LastChangeTransaction?.UserName);
        Assert.Equal("Karen Skadelidt", caseFile.InjuredPartyCaseCard?.LastChangeTransaction?.UserName);

        var profile = await new UserService(c.Caseworker).GetUserProfileInfoFromIdAsync(c.Id, card.UserId!.Value);
        Assert.Equal("Rasmus Repræsentant", profile?.Name);
        // The card that gained access is the same one the caseworker created, not a new one.
        Assert.Equal(cardId, card.CaseCardId);
    }

    [Fact]
    public async Task A_wrong_or_replaced_token_is_refused_in_Danish()
    {
        var c = await NewCase();
        var cardId = await Api<RepresentativeCaseCardModel>(c.Caseworker, "Representative").AddAsync(c.Id, new() { Email = "fuldmagt@example.dk" });
        var first = TokenFromOutbox("fuldmagt@example.dk", c.Number);
        // Resending replaces the token, so the first mail's token must stop working.
        await new RepresentativeService(c.Caseworker, new CaseFileService(c.Caseworker)).ResendInvitation(c.Id, cardId);
        var second = TokenFromOutbox("fuldmagt@example.dk", c.Number);
        Assert.NotEqual(first, second);

        var representative = await _server.SignInCitizen(NextCpr(), "Rikke Repræsentant");
        var service = new RepresentativeService(representative, new CaseFileService(representative));
        // Refusals are checked before the valid token is used, so they cannot be caused by an
        // invitation that was already accepted.
        foreach (var wrong in new[] { first, "forkert" })
        {
            var refused = await Assert.ThrowsAsync<SytenexClientException>(() => service.ConfirmInvitation(c.Number, wrong));
            Assert.Equal(HttpStatusCode.NotFound, refused.StatusCode);
            Assert.Contains("Invitationen findes ikke", refused.Message);
        }
        await service.ConfirmInvitation(c.Number, second);
        Assert.Equal(CaseFileRole.InjuredParty, (await new CaseFileService(representative).GetCaseFileByCaseNumber(c.Number))!.CaseFileRole);
    }

    [Fact]
    public async Task The_injured_partys_profile_is_found_by_CPR_for_those_on_the_case_only()
    {
        var c = await NewCase();
        var profile = await new UserService(c.Caseworker).GetUserProfileInfoFromCprAsync(c.Id, c.Cpr);
        Assert.Equal("Karen Skadelidt", profile?.Name);
        // An unknown CPR gives null rather than an error; it cannot clash with generated numbers,
        // which all start with 03.
        Assert.Null(await new UserService(c.Caseworker).GetUserProfileInfoFromCprAsync(c.Id, "0101010101"));

        var stranger = await _server.SignInCitizen(NextCpr(), "Fremmed");
        await Assert.ThrowsAsync<HttpRequestException>(() => new UserService(stranger).GetUserProfileInfoFromCprAsync(c.Id, c.Cpr));
    }

    private Task<FenrerixServer.FiledCase> NewCase() => _server.FileCase();

    /// <summary>The token of the accept link in the newest mail to the address.</summary>
    private string TokenFromOutbox(string to, string caseFileNumber)
    {
        var folder = ((OutboxEmailSender)_server.Services.GetRequiredService<IEmailSender>()).Folder;
        // Picks the mails whose first line names the address; the name tiebreak keeps the choice
        // fixed when two files share a write time, as a quick resend can cause. First throws if no
        // such mail was sent.
        var newest = Directory.GetFiles(folder, "*.txt")
            .Where(x => File.ReadLines(x).First() == $"To: {to}")
            .OrderByDescending(File.GetLastWriteTimeUtc).ThenByDescending(x => x)
            .First();
        // The case number is escaped so its characters match literally; the token is the run of
        // non-space characters after token=, and it is unescaped because the link carries it
        // URL-encoded.
        var link = Regex.Match(File.ReadAllText(newest), $@"http://localhost/sager/{Regex.Escape(caseFileNumber)}/repraesentant\?token=(\S+)");
        Assert.True(link.Success);
        return Uri.UnescapeDataString(link.Groups[1].Value);
    }

    /// <summary>
    /// Ten digits: 03 and the counter padded to eight, so the first call gives 0300000001.
    /// </summary>
    private static string NextCpr() => $"03{Interlocked.Increment(ref _next):D8}";

    private static CaseCardCrudApiClient<T> Api<T>(HttpClient client, string segment) where T : CaseCardModel, new()
        => new(client, new CaseFileService(client), segment);
}
