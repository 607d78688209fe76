/*
 * LetterServer is the shared fixture with one extra setting, a letters folder of its own. The
 * tests create letters through LetterService, fetch them as PDFs from the api/letters routes, and
 * parse them with PdfSharp to read the document's Title and Subject. A preview is tied to the
 * caseworker who asked for it. A stored letter is listed for the case's injured party and refused
 * to strangers.
 */
using System.Net;
using System.Net.Http.Json;
using Fenrerix.Client.Services;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using PdfSharp.Pdf.IO;

namespace Fenrerix.Tests;

/// <summary>The server with its letters in a folder of their own.</summary>
public class LetterServer : FenrerixServer
{
    /// <summary>
    /// The property initializer runs at construction, before the host is built, so ConfigureWebHost
    /// can already read the path.
    /// </summary>
    public string LettersFolder { get; } = Path.Combine(Path.GetTempPath(), $"fenrerix-test-letters-{Guid.NewGuid():N}");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // The base call keeps the database and outbox settings, and the letters folder is added on
        // top.
        base.ConfigureWebHost(builder);
        builder.UseSetting("Letters:Folder", LettersFolder);
    }
}

/// <summary>
/// Letters through the client's own LetterService against the real server: the caseworker previews the letter a
/// case-completion card gives, saves the card, and the injured party finds the letter under "Breve" and opens it.
/// </summary>
public class LetterTests(LetterServer server) : IClassFixture<LetterServer>
{

    [Fact]
    public async Task The_caseworker_previews_a_case_completion_letter_with_the_case_number_in_it()
    {
        var c = await NewCase();
        var model = new CaseCompletionCaseCardModel { Status = CaseStatusEnum.Closed, CompletionDate = DateTimeOffset.Now, Comment = "Sagen er færdigbehandlet." };

        // The preview request returns an id, and the PDF is then fetched by that id.
        var previewId = await new LetterService(c.Caseworker).GetCaseCompletionPreview(c.Id, model);
        var pdf = await Pdf(c.Caseworker, $"api/letters/preview/{previewId}/true");
        Assert.Contains(c.Number, pdf.Info.Subject);
        Assert.Equal("Meddelelse om sagens status", pdf.Info.Title);

        // The citizen's own preview request fails inside LetterService as a SytenexClientException
        // mentioning Forbidden. Her GET of the caseworker's preview gives 404.
        var refused = await Assert.ThrowsAsync<SytenexClientException>(() => new LetterService(c.Citizen).GetCaseCompletionPreview(c.Id, model));
        Assert.Contains("Forbidden", refused.Message);
        Assert.Equal(HttpStatusCode.NotFound, (await c.Citizen.GetAsync($"api/letters/preview/{previewId}/true")).StatusCode);
    }

    [Fact]
    public async Task A_saved_case_completion_card_stores_its_letter_which_the_injured_party_lists_and_opens()
    {
        var c = await NewCase();
        // Saving the case-completion card is what makes the server store the letter the citizen
        // then lists.
        await new CaseCardCrudApiClient<CaseCompletionCaseCardModel>(c.Caseworker, new CaseFileService(c.Caseworker), "CaseCompletion")
            .AddAsync(c.Id, new() { Status = CaseStatusEnum.Closed, CompletionDate = DateTimeOffset.Now, Comment = "Afsluttet" });

        var letter = Assert.Single(await new LetterService(c.Citizen).GetLetters(c.Id));
        Assert.Equal(TemplateType.CaseCompletion, letter.TemplateType);
        Assert.Equal("Meddelelse om sagens status", letter.Title);
        var response = await c.Citizen.GetAsync($"api/letters/{c.Id}/{letter.LetterId}/true");
        // Content-Disposition is read from the content headers, falling back to the response
        // headers if it is absent there.
        Assert.StartsWith("inline", response.Content.Headers.ContentDisposition?.ToString() ?? response.Headers.GetValues("Content-Disposition").Single());
        Assert.Contains(c.Number, (await Pdf(c.Citizen, $"api/letters/{c.Id}/{letter.LetterId}/true")).Info.Subject);

        var stranger = await server.SignInCitizen(server.NextCpr(), "Fremmed Person");
        // A stranger listing the case's letters gets 403. An unknown letter id on the case gives
        // 404.
        Assert.Equal(HttpStatusCode.Forbidden, (await stranger.GetAsync($"api/letters/{c.Id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await c.Citizen.GetAsync($"api/letters/{c.Id}/{Guid.NewGuid()}/true")).StatusCode);
    }

    /// <summary>
    /// Requires a 200 response with media type application/pdf. The bytes are opened in Import mode
    /// and must hold at least one page.
    /// </summary>
    private static async Task<PdfSharp.Pdf.PdfDocument> Pdf(HttpClient client, string url)
    {
        var response = await client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("application/pdf", response.Content.Headers.ContentType?.MediaType);
        var document = PdfReader.Open(new MemoryStream(await response.Content.ReadAsByteArrayAsync()), PdfDocumentOpenMode.Import);
        Assert.True(document.PageCount >= 1);
        return document;
    }

    private Task<FenrerixServer.FiledCase> NewCase() => server.FileCase();

}
