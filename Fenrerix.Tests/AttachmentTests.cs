/*
 * Tests attachment handling: temporary uploads made before a card exists and then moved onto it,
 * uploads to case cards, listing, renaming, downloading, thumbnails, deleting, access rules and
 * the card timeline. AttachmentServer runs the real server with a private attachment folder and a
 * limit of 1 MB. It also wraps the domain event handler so every raised event is recorded in a
 * list that tests can inspect. Most tests file a claim through the wizard as a citizen, add a
 * caseworker of the insurance company straight into the database, and then call the client's
 * AttachmentService as each party. The last group calls AttachmentRules and Thumbnails directly,
 * without the server.
 */
using System.Net;
using Fenrerix.Client.Services;
using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server;
using Fenrerix.Server.Attachments;
using Fenrerix.Server.Authentication;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace Fenrerix.Tests;

/// <summary>
/// The real server with its attachment files in a folder of their own, a largest file of 1 MB, and the domain events
/// it raises recorded.
/// </summary>
public class AttachmentServer : FenrerixServer
{
    /// <summary>
    /// A new folder per fixture instance, named with a fresh GUID, so stored files from different
    /// test runs never mix. Dispose deletes it.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), $"fenrerix-test-attachments-{Guid.NewGuid():N}");
    /// <summary>
    /// Each domain event raised while the fixture's server runs, in the order the handler received
    /// it.
    /// </summary>
    public readonly List<IDomainEvent> Events = [];

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        base.ConfigureWebHost(builder);
        // The limit of 1048576 bytes is 1 MB, so a file of 1024 × 1024 + 1 bytes is one byte over
        // it. Each scoped IDomainEventHandler is replaced by the recorder wrapped around a real
        // DomainEventHandler.
        builder.UseSetting("Attachments:Folder", Folder)
            .UseSetting("Attachments:MaxAllowedSize", "1048576")
            .ConfigureTestServices(services => services.AddScoped<IDomainEventHandler>(provider =>
                new RecordingEventHandler(ActivatorUtilities.CreateInstance<DomainEventHandler>(provider), Events)));
    }

    protected override void Dispose(bool disposing)
    {
        // The server is disposed first, and the folder is deleted afterwards.
        base.Dispose(disposing);
        if (Directory.Exists(Folder))
            Directory.Delete(Folder, recursive: true);
    }

    /// <summary>
    /// Records each event and then hands it to the real handler, so event handling still runs as it
    /// would without the recorder.
    /// </summary>
    private class RecordingEventHandler(IDomainEventHandler inner, List<IDomainEvent> events) : IDomainEventHandler
    {
        public Task HandleAsync(IDomainEvent domainEvent)
        {
            // Requests can raise events in parallel, and List is not thread-safe, so adding to the
            // shared list is locked.
            lock (events)
                events.Add(domainEvent);
            return inner.HandleAsync(domainEvent);
        }
    }
}

public class AttachmentTests : IClassFixture<AttachmentServer>
{
    private readonly AttachmentServer _server;

    public AttachmentTests(AttachmentServer server) => _server = server;

    // The claim wizard.

    [Fact]
    public async Task A_picture_uploaded_in_the_claim_wizard_is_moved_onto_its_damaged_object_card()
    {
        // The damaged object's card id is chosen by the client before the claim exists. Temporary
        // uploads are keyed by the user and this id.
        var (companyId, lossEventId) = await AddCompanyAndLossEvent("41100001");
        var citizen = await _server.SignInCitizen("0202801001", "Birthe Bilag");
        var userId = (await new UserService(citizen).GetUserProfileAsync())!.UserId;
        var attachments = new AttachmentService(citizen);
        var damagedObjectId = Guid.NewGuid();
        var picture = Picture(1200, 800);

        // The stored name drops the extension, so the listing shows the name without .jpg.
        var uploaded = await attachments.UploadTemporaryAsync(userId, damagedObjectId, new BrowserFile("Kælder.jpg", "image/jpeg", picture));
        Assert.Equal(["Kælder"], (await attachments.GetTemporaryAttachmentsAsync(userId, damagedObjectId)).Select(x => x.FileName));
        Assert.Equal(HttpStatusCode.OK, (await citizen.GetAsync($"api/Attachments/thumbnail/temp/{userId}/{damagedObjectId}/{uploaded.AttachmentId}")).StatusCode);

        // Filing the claim moves the temporary upload onto the damaged object card with the same
        // id. The attachment keeps its AttachmentId.
        var caseFile = await FileClaim(citizen, "0202801001", companyId, lossEventId, damagedObjectId);

        var moved = Assert.Single(await attachments.GetAttachmentsAsync(caseFile.CaseFileId, damagedObjectId));
        Assert.Equal((uploaded.AttachmentId, "Kælder", ".jpg", false, true), (moved.AttachmentId, moved.FileName, moved.Extension, moved.IsTemporary, moved.PhysicalFileExists));
        Assert.Empty(await attachments.GetTemporaryAttachmentsAsync(userId, damagedObjectId));
        // The bytes served with the trailing /true segment are the uploaded bytes, unchanged.
        Assert.Equal(picture, await citizen.GetByteArrayAsync($"api/Attachments/{caseFile.CaseFileId}/{damagedObjectId}/{moved.AttachmentId}/true"));
    }

    // The attachments of a case card.

    [Fact]
    public async Task A_caseworker_uploads_a_picture_and_a_pdf_lists_renames_downloads_and_deletes_them()
    {
        var (caseFile, card, _, caseworker) = await CaseFileWithCaseworker("41100002", "0202801002");
        var attachments = new AttachmentService(caseworker);
        var picture = Picture(1200, 800);
        var pdf = "%PDF-1.4\n% tilbud\n"u8.ToArray();

        // The extension is kept in lower case (.JPG becomes .jpg), and the name is kept without
        // it.
        var uploadedPicture = await attachments.UploadAsync(caseFile.CaseFileId, card, new BrowserFile("Facade.JPG", "image/jpeg", picture));
        var uploadedPdf = await attachments.UploadAsync(caseFile.CaseFileId, card, new BrowserFile("tilbud.pdf", "application/pdf", pdf));
        Assert.Equal([("Facade", ".jpg"), ("tilbud", ".pdf")], (await attachments.GetAttachmentsAsync(caseFile.CaseFileId, card)).Select(x => (x.FileName, x.Extension)));
        // The fixture's recorder shows that the upload raised an AttachmentUploadedEvent for this
        // attachment.
        Assert.Contains(_server.Events.OfType<Fenrerix.Domain.DomainEvents.AttachmentUploadedEvent>(), x => x.Attachment.AttachmentId == uploadedPdf.AttachmentId);

        uploadedPdf.FileName = "Tilbud fra tømrer";
        uploadedPdf.Description = "Udskiftning af gulv";
        // Renaming sends the changed model. The download name below is the new name with the
        // stored extension added.
        await attachments.ModifyAsync(caseFile.CaseFileId, card, uploadedPdf);
        var renamed = (await attachments.GetAttachmentsAsync(caseFile.CaseFileId, card)).Single(x => x.AttachmentId == uploadedPdf.AttachmentId);
        Assert.Equal(("Tilbud fra tømrer", "Udskiftning af gulv"), (renamed.FileName, renamed.Description));

        // Without the trailing /true segment the file is served as a download, with disposition
        // attachment and the file name in the encoded filename* field.
        var download = await caseworker.GetAsync($"api/Attachments/{caseFile.CaseFileId}/{card}/{uploadedPdf.AttachmentId}");
        Assert.Equal("attachment", download.Content.Headers.ContentDisposition!.DispositionType);
        Assert.Equal("Tilbud fra tømrer.pdf", download.Content.Headers.ContentDisposition.FileNameStar);
        Assert.Equal("application/pdf", download.Content.Headers.ContentType!.MediaType);
        Assert.Equal(pdf, await download.Content.ReadAsByteArrayAsync());
        // The /true segment serves the file inline, with its image content type.
        var inline = await caseworker.GetAsync($"api/Attachments/{caseFile.CaseFileId}/{card}/{uploadedPicture.AttachmentId}/true");
        Assert.Equal(("inline", "image/jpeg"), (inline.Content.Headers.ContentDisposition!.DispositionType, inline.Content.Headers.ContentType!.MediaType));
        // A 1200 × 800 picture gives a thumbnail whose longest side is Thumbnails.LongestSide. The
        // expected height of 267 is 800 × 400 / 1200 ≈ 266.7 rounded, which matches the 1000 ×
        // 2000 to 200 × 400 case further down.
        using (var thumbnail = SKBitmap.Decode(await caseworker.GetByteArrayAsync($"api/Attachments/{caseFile.CaseFileId}/{card}/{uploadedPicture.AttachmentId}/thumbnail")))
            Assert.Equal((Thumbnails.LongestSide, 267), (thumbnail.Width, thumbnail.Height));
        // A PDF gets no thumbnail here and returns 404.
        Assert.Equal(HttpStatusCode.NotFound, (await caseworker.GetAsync($"api/Attachments/{caseFile.CaseFileId}/{card}/{uploadedPdf.AttachmentId}/thumbnail")).StatusCode);

        await attachments.DeleteAsync(caseFile.CaseFileId, card, uploadedPdf.AttachmentId);
        Assert.Equal(["Facade"], (await attachments.GetAttachmentsAsync(caseFile.CaseFileId, card)).Select(x => x.FileName));
        Assert.Equal(HttpStatusCode.NotFound, (await caseworker.GetAsync($"api/Attachments/{caseFile.CaseFileId}/{card}/{uploadedPdf.AttachmentId}")).StatusCode);
        // The stored file is named after the attachment id in N format inside the fixture folder,
        // and deleting the attachment removes it.
        Assert.False(File.Exists(Path.Combine(_server.Folder, uploadedPdf.AttachmentId.ToString("N"))));
    }

    [Fact]
    public async Task A_file_uploaded_in_an_add_form_is_moved_onto_the_card_when_it_is_added()
    {
        var (caseFile, _, _, caseworker) = await CaseFileWithCaseworker("41100008", "0202801008");
        var userId = (await new UserService(caseworker).GetUserProfileAsync())!.UserId;
        var attachments = new AttachmentService(caseworker);
        // The card id is made up before the card exists, the way an add form would do, so the file
        // can be uploaded under it as a temporary attachment first.
        var model = new AdditionalInformationCaseCardModel { CaseCardId = Guid.NewGuid(), Title = "Revne", Comment = "Revne i soklen" };
        var uploaded = await attachments.UploadTemporaryAsync(userId, model.CaseCardId, new BrowserFile("revne.png", "image/png", Picture(10, 10, SKEncodedImageFormat.Png)));

        // Adding the card moves the temporary upload keyed by the card id onto the new card, and
        // the temporary list for that id is empty afterwards.
        await new CaseCardCrudApiClient<AdditionalInformationCaseCardModel>(caseworker, new CaseFileService(caseworker), "AdditionalInformation")
            .AddAsync(caseFile.CaseFileId, model);

        Assert.Equal(uploaded.AttachmentId, Assert.Single(await attachments.GetAttachmentsAsync(caseFile.CaseFileId, model.CaseCardId)).AttachmentId);
        Assert.Empty(await attachments.GetTemporaryAttachmentsAsync(userId, model.CaseCardId));
    }

    [Fact]
    public async Task A_file_of_a_refused_type_and_a_too_large_file_are_refused_with_their_messages()
    {
        var citizen = await _server.SignInCitizen("0202801003", "Frede Fil");
        var userId = (await new UserService(citizen).GetUserProfileAsync())!.UserId;
        var attachments = new AttachmentService(citizen);
        var card = Guid.NewGuid();

        var refusedType = await Assert.ThrowsAsync<SytenexClientException>(() =>
            attachments.UploadTemporaryAsync(userId, card, new BrowserFile("program.exe", "application/octet-stream", [1, 2, 3])));
        // The stream from BrowserFile does not apply maxAllowedSize, so the oversized file reaches
        // the server, which refuses it with 400 and states the limit in MB.
        var tooLarge = await Assert.ThrowsAsync<SytenexClientException>(() =>
            attachments.UploadTemporaryAsync(userId, card, new BrowserFile("stor.jpg", "image/jpeg", new byte[1024 * 1024 + 1])));

        Assert.Equal((HttpStatusCode.BadRequest, "Filens format understøttes ikke."), (refusedType.StatusCode, refusedType.Message));
        Assert.Equal((HttpStatusCode.BadRequest, "Filen er for stor. Den må højst have en størrelse på 1 MB."), (tooLarge.StatusCode, tooLarge.Message));
        // Neither refused upload leaves a temporary attachment behind.
        Assert.Empty(await attachments.GetTemporaryAttachmentsAsync(userId, card));
    }

    [Fact]
    public async Task Another_citizen_gets_403_and_the_injured_party_may_see_but_not_change_the_damaged_objects_attachments()
    {
        var (caseFile, card, citizen, caseworker) = await CaseFileWithCaseworker("41100004", "0202801004");
        var uploaded = await new AttachmentService(caseworker).UploadAsync(caseFile.CaseFileId, card, new BrowserFile("Tag.png", "image/png", Picture(300, 200, SKEncodedImageFormat.Png)));
        var injuredPartyId = (await new UserService(citizen).GetUserProfileAsync())!.UserId;
        var other = await _server.SignInCitizen("0202801005", "Anden Borger");
        var others = new AttachmentService(other);

        // Listing through the client fails as HttpRequestException, while uploading and deleting
        // fail as SytenexClientException with the server's message. Both carry 403.
        var list = await Assert.ThrowsAsync<HttpRequestException>(() => others.GetAttachmentsAsync(caseFile.CaseFileId, card));
        var upload = await Assert.ThrowsAsync<SytenexClientException>(() => others.UploadAsync(caseFile.CaseFileId, card, new BrowserFile("x.jpg", "image/jpeg", Picture(10, 10))));
        // A citizen may touch only their own temporary attachments, even when given another user's
        // id.
        var temporary = await Assert.ThrowsAsync<SytenexClientException>(() => others.DeleteTemporaryAsync(injuredPartyId, card, uploaded.AttachmentId));
        Assert.Equal(HttpStatusCode.Forbidden, list.StatusCode);
        Assert.Equal((HttpStatusCode.Forbidden, "Du har ikke adgang til sagen."), (upload.StatusCode, upload.Message));
        Assert.Equal((HttpStatusCode.Forbidden, "Du kan kun se og ændre dine egne midlertidige bilag."), (temporary.StatusCode, temporary.Message));
        Assert.Equal(HttpStatusCode.Forbidden, (await other.GetAsync($"api/Attachments/{caseFile.CaseFileId}/{card}/{uploaded.AttachmentId}/true")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await other.GetAsync($"api/Attachments/temp/{injuredPartyId}/{card}")).StatusCode);
        // Without sign-in the request gets 401 rather than 403.
        Assert.Equal(HttpStatusCode.Unauthorized, (await _server.Anonymous().GetAsync($"api/Attachments/{caseFile.CaseFileId}/{card}/{uploaded.AttachmentId}/true")).StatusCode);

        var injuredParty = new AttachmentService(citizen);
        // The injured party may list the damaged object's attachments, but deleting them gives
        // 403.
        Assert.Equal(["Tag"], (await injuredParty.GetAttachmentsAsync(caseFile.CaseFileId, card)).Select(x => x.FileName));
        var change = await Assert.ThrowsAsync<SytenexClientException>(() => injuredParty.DeleteAsync(caseFile.CaseFileId, card, uploaded.AttachmentId));
        Assert.Equal((HttpStatusCode.Forbidden, "Du har ikke ret til at ændre bilagene på sagskortet."), (change.StatusCode, change.Message));
    }

    [Fact]
    public async Task A_closed_case_file_takes_no_new_attachments_on_its_damaged_objects()
    {
        var (caseFile, card, _, caseworker) = await CaseFileWithCaseworker("41100006", "0202801006");
        // Closes the case by writing a CaseCompletionCaseCard with status Closed straight into the
        // database. The card's change transaction is recorded against the first stored user.
        using (var scope = _server.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<FenrerixDbContext>();
            var stored = await db.CaseFiles.SingleAsync(x => x.CaseFileId == caseFile.CaseFileId);
            stored.CaseCompletionCaseCard = db.Add(new CaseCompletionCaseCard
            {
                CaseFileId = stored.CaseFileId,
                Status = CaseStatusEnum.Closed,
                LastChangeTransaction = scope.ServiceProvider.GetRequiredService<IUserTransactionRepository>().Add(await db.Users.FirstAsync())
            }).Entity;
            await db.SaveChangesAsync();
        }

        // On a closed case, uploading to a damaged object card is refused with 403 and the message
        // about the closed case.
        var refused = await Assert.ThrowsAsync<SytenexClientException>(() =>
            new AttachmentService(caseworker).UploadAsync(caseFile.CaseFileId, card, new BrowserFile("sent.jpg", "image/jpeg", Picture(10, 10))));

        Assert.Equal((HttpStatusCode.Forbidden, "Sagen er lukket, så bilagene kan ikke ændres."), (refused.StatusCode, refused.Message));
    }

    [Fact]
    public async Task The_cards_timeline_lists_its_attachment_changes_and_shows_its_attachments_as_they_were_after_the_card_is_deleted()
    {
        var (caseFile, card, _, caseworker) = await CaseFileWithCaseworker("41100007", "0202801007");
        var attachments = new AttachmentService(caseworker);
        var uploaded = await attachments.UploadAsync(caseFile.CaseFileId, card, new BrowserFile("tilbud.pdf", "application/pdf", "%PDF-1.4\n"u8.ToArray()));
        uploaded.FileName = "Tilbud fra tømrer";
        await attachments.ModifyAsync(caseFile.CaseFileId, card, uploaded);
        await attachments.DeleteAsync(caseFile.CaseFileId, card, uploaded.AttachmentId);
        // The damaged object card itself is deleted last, so the timeline below is read from
        // history after the card no longer exists.
        await new CaseCardCrudApiClient<DamagedObjectCaseCardModel>(caseworker, new CaseFileService(caseworker), "DamagedObject").DeleteAsync(caseFile.CaseFileId, card);

        // The timeline lists the newest entry first: the delete, then the rename, then the upload.
        // Each description ends with the attachment's name at that change, after the " – "
        // separator.
        var timeline = (await new CaseFileService(caseworker).GetHistoricCaseCardsByCaseCardIdAsync(caseFile.CaseFileId, card))!.ToList();
        var changes = timeline.Where(x => x.TimelineEntryType == TimelineEntryType.AttachmentChanged).ToList();
        Assert.Equal(["Tilbud fra tømrer", "Tilbud fra tømrer", "tilbud"], changes.Select(x => x.Description.Split(" – ").Last()));
        Assert.All(changes, x => Assert.Equal("Sagsbehandler 41100007", x.ChangedByUser));
        var asOf = new List<string>();
        // Each point is read as of the time of its change. After the delete no attachment remains,
        // after the rename it has the new name, and after the upload it has the original name
        // without the extension.
        foreach (var change in changes)
            asOf.Add(string.Join(", ", (await attachments.GetAttachmentsTemporalAsOf(caseFile.CaseFileId, card, change.UtcPointInTime)).Select(x => x.FileName)));
        Assert.Equal(["", "Tilbud fra tømrer", "tilbud"], asOf);
    }

    // The rules themselves.

    [Fact]
    public void Only_a_role_that_may_change_the_card_changes_its_attachments_and_a_closed_case_only_on_the_cards_that_allow_it()
    {
        var open = new CaseFile();
        var closed = new CaseFile { CaseCompletionCaseCard = new CaseCompletionCaseCard { Status = CaseStatusEnum.Closed } };
        var damagedObject = new DamagedObjectCaseCard();

        // A null result means the action is allowed. A refusal carries a status code and a
        // message.
        Assert.Null(AttachmentRules.RefuseChanging(open, damagedObject, CaseFileRole.Caseworker));
        Assert.Equal(403, AttachmentRules.RefuseChanging(open, damagedObject, CaseFileRole.InjuredParty)!.StatusCode);
        Assert.Null(AttachmentRules.RefuseReading(damagedObject, CaseFileRole.InjuredParty));
        Assert.Equal("Du har ikke adgang til sagen.", AttachmentRules.RefuseReading(damagedObject, CaseFileRole.None)!.Message);
        Assert.Equal("Sagen er lukket, så bilagene kan ikke ændres.", AttachmentRules.RefuseChanging(closed, damagedObject, CaseFileRole.Caseworker)!.Message);
        // A closed case still lets an administrator change attachments on a complaint card, unlike
        // on a damaged object card.
        Assert.Null(AttachmentRules.RefuseChanging(closed, new ComplaintCaseCard(), CaseFileRole.Administrator));
        Assert.Equal("Sagskortet kan ikke have bilag.", AttachmentRules.RefuseReading(new LeadInsuranceCaseCard(), CaseFileRole.Caseworker)!.Message);
        Assert.Equal("Du har ikke adgang til sagskortet.", AttachmentRules.RefuseReading(new AttachmentsCaseCard(), CaseFileRole.InjuredParty)!.Message);
    }

    [Theory]
    [InlineData("Skade.JPG", 1000, null)]
    [InlineData("Skade.gif", 1000, "Filens format understøttes ikke.")]
    [InlineData("uden-endelse", 1000, "Filens format understøttes ikke.")]
    [InlineData("Skade.pdf", 2048, "Filen er for stor. Den må højst have en størrelse på 0 MB.")]
    [InlineData("***.pdf", 10, "Filens navn er ikke gyldigt. Navnet skal indeholde mindst ét gyldigt tegn.")]
    public void An_upload_takes_a_permitted_type_within_the_size_and_a_valid_name(string fileName, long length, string? refusal)
    {
        // The extension lookup accepts .JPG for .jpg, so the check is not case-sensitive. A limit
        // of 1024 bytes is reported as 0 MB in the message, which shows whole megabytes rounded
        // down.
        var configuration = new AttachmentConfigurationInfo
        {
            MaxAllowedSize = 1024,
            PermittedExtensions = { [".jpg"] = new() { ThumbnailType = ThumbnailType.Image }, [".pdf"] = new() { ThumbnailType = ThumbnailType.Pdf } }
        };

        // RefuseUpload returns null for an accepted upload, so the Message compared here is null
        // in the first case.
        Assert.Equal(refusal, AttachmentRules.RefuseUpload(fileName, length, configuration)?.Message);
    }

    [Fact]
    public void A_renamed_attachment_keeps_a_valid_name_of_at_most_250_characters()
    {
        // The slash and the newline are removed and the ends are trimmed. The spaces on each side
        // of the slash remain, which leaves two spaces in the middle.
        Assert.Equal("Tagrende  nord", AttachmentRules.CleanName(" Tagrende / nord\n"));
        // " / " cleans to an empty name, so it gets the message that a file name is required.
        Assert.Equal("Filnavn skal angives.", AttachmentRules.RefuseRename(" / ", null)!.Message);
        // The limits are 250 characters for the name and 4000 for the description, and one
        // character over either is refused.
        Assert.Equal("Filnavnet må højst være 250 tegn.", AttachmentRules.RefuseRename(new string('a', 251), null)!.Message);
        Assert.Equal("Beskrivelsen må højst være 4000 tegn.", AttachmentRules.RefuseRename("a", new string('b', 4001))!.Message);
        Assert.Null(AttachmentRules.RefuseRename("Tagrende", "Revnet"));
    }

    [Fact]
    public void A_thumbnail_is_scaled_and_turned_upright_as_the_camera_noted()
    {
        // A 40 × 20 white picture with one red pixel in the top-left corner. Where that pixel ends
        // up shows how the picture was turned.
        using var picture = new SKBitmap(40, 20);
        picture.Erase(SKColors.White);
        picture.SetPixel(0, 0, SKColors.Red);

        // RightTop rotates a quarter turn clockwise, so 40 × 20 becomes 20 × 40 and the red pixel
        // moves to (19, 0). TopRight mirrors the picture side to side, which moves the pixel to
        // (39, 0).
        using var turned = Thumbnails.Orient(picture, SKEncodedOrigin.RightTop);
        using var mirrored = Thumbnails.Orient(picture, SKEncodedOrigin.TopRight);

        Assert.Equal((20, 40), (turned.Width, turned.Height));
        Assert.Equal(SKColors.Red, turned.GetPixel(19, 0));
        Assert.Equal(SKColors.Red, mirrored.GetPixel(39, 0));
        var path = Path.GetTempFileName();
        // Make reads from a file path. The temporary file is deleted before the size is checked.
        File.WriteAllBytes(path, Picture(1000, 2000));
        using var thumbnail = SKBitmap.Decode(Thumbnails.Make(path));
        File.Delete(path);
        // A 1000 × 2000 picture is scaled by 0.2 so its longer side becomes 400, giving 200 × 400.
        Assert.Equal((200, 400), (thumbnail.Width, thumbnail.Height));
    }

    // Setting up.

    private async Task<(Guid companyId, Guid lossEventId)> AddCompanyAndLossEvent(string cvr)
    {
        using var scope = _server.Services.CreateScope();
        var company = scope.ServiceProvider.GetRequiredService<IInsuranceCompanyRepository>()
            .Add($"Bilag Forsikring {cvr}", cvr, true, "Klausdalsbrovej 601", "Ballerup", "2750", "70112233", "post@example.dk", null);
        // The flood loss event started three days ago and stays open for 60 days. Its postal code
        // is the same as the damage location that FileClaim uses.
        var lossEvent = scope.ServiceProvider.GetRequiredService<ILossEventRepository>()
            .Add($"Skybrud {cvr}", LossEventType.Flood, DateTime.Today.AddDays(-3), DateTimeOffset.Now.AddDays(60), "2630");
        await scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().SaveChangesAsync();
        return (company.CompanyId, lossEvent.LossEventId);
    }

    /// <summary>A claim filed by a citizen through the wizard, and a caseworker of its insurance company.</summary>
    private async Task<(CaseFileModel caseFile, Guid damagedObjectId, HttpClient citizen, HttpClient caseworker)> CaseFileWithCaseworker(string cvr, string cpr)
    {
        var (companyId, lossEventId) = await AddCompanyAndLossEvent(cvr);
        var citizen = await _server.SignInCitizen(cpr, $"Borger {cpr}");
        var damagedObjectId = Guid.NewGuid();
        var caseFile = await FileClaim(citizen, cpr, companyId, lossEventId, damagedObjectId);

        // The caseworker's name and CVR make up the user key. Signing in with the same pair
        // matches the user stored here.
        var name = $"Sagsbehandler {cvr}";
        using (var scope = _server.Services.CreateScope())
        {
            var user = new ProfessionalUser { UserKey = Session.ProfessionalUserKey(cvr, name), Name = name, Cvr = cvr, Email = "sb@example.dk" };
            // The caseworker role is for floods, the same loss event type as the claim, and it is
            // granted in the claim's insurance company.
            user.UserCompanyRoles.Add(new UserCompanyRole { User = user, CompanyId = companyId, RoleName = RoleNames.CaseWorker(LossEventType.Flood) });
            scope.ServiceProvider.GetRequiredService<IUserRepository>().AddUser(user);
            await scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().SaveChangesAsync();
        }
        return (caseFile, damagedObjectId, citizen, await _server.SignInProfessional(cvr, name));
    }

    private static async Task<CaseFileModel> FileClaim(HttpClient citizen, string cpr, Guid companyId, Guid lossEventId, Guid damagedObjectId)
    {
        var caseFiles = new CaseFileService(citizen);
        // The wizard returns the case file number, which is then used to fetch the full case file
        // model.
        var caseFileNumber = await caseFiles.CreateWizardCaseFileAsync(new CaseFileWizardModel
        {
            LossEventCaseCard = new LossEventCaseCardModel { IsDeclared = true, LossEventId = lossEventId, LossEventType = LossEventType.Flood },
            LeadInsuranceCaseCard = new LeadInsuranceCaseCardModel { InsuranceCompanyId = companyId, InsurancePolicyNumber = "P-1", ClaimsFiledDate = DateTimeOffset.Now },
            InjuredPartyCaseCard = new InjuredPartyCaseCardModel
            {
                Name = "Skadelidt", Cpr = cpr, Address = "Taastrup Hovedgade 86", City = "Taastrup", PostalCode = "2630", Country = "Danmark",
                PhoneNumber = "12345678", Email = "borger@example.dk"
            },
            DamageLocationCaseCard = new DamageLocationCaseCardModel
            {
                Address = "Taastrup Hovedgade 86", City = "Taastrup", PostalCode = "2630", Country = "Danmark",
                MunicipalityCode = "0169", MunicipalityName = "Høje-Taastrup"
            },
            DamagedObjectCaseCards = [new DamagedObjectCaseCardModel { CaseCardId = damagedObjectId, Title = "Kælder", DamageType = DamageType.Building }]
        });
        return (await caseFiles.GetCaseFileByCaseNumber(caseFileNumber!))!;
    }

    private static byte[] Picture(int width, int height, SKEncodedImageFormat format = SKEncodedImageFormat.Jpeg)
    {
        // A solid-colour picture of the given size, encoded at quality 90 as JPEG unless another
        // format is given.
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(SKColors.SteelBlue);
        using var image = SKImage.FromBitmap(bitmap);
        return image.Encode(format, 90).ToArray();
    }

    /// <summary>A file as the browser hands it to the client's upload.</summary>
    private sealed class BrowserFile(string name, string contentType, byte[] content) : IBrowserFile
    {
        public string Name => name;
        public DateTimeOffset LastModified => DateTimeOffset.Now;
        public long Size => content.Length;
        public string ContentType => contentType;
        /// <summary>
        /// Each call returns a new stream over the same bytes, starting at the beginning.
        /// </summary>
        public Stream OpenReadStream(long maxAllowedSize = 512000, CancellationToken cancellationToken = default) => new MemoryStream(content);
    }
}
