using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Domain.DomainEvents;
using Fenrerix.Models.CaseCards;
using Fenrerix.Server.Data;

namespace Fenrerix.Server.Letters;

/// <summary>
/// Writes the letters a card gives: a preview (a PDF kept for an hour in a temporary folder, for its user only), or
/// the stored letter (a Letter row, its PDF in the letters folder, and a LetterAddedEvent).
/// The letters folder is the setting <c>Letters:Folder</c>, else <c>letters</c> inside the attachments folder
/// (<c>Attachments:Folder</c>), relative to the content root.
/// </summary>
public class LetterWriter(
    FenrerixDbContext db,
    IDomainEventService domainEventService,
    IConfiguration configuration,
    IWebHostEnvironment environment)
{
    /// <summary>
    /// After this time a preview is refused by PreviewFile and deleted the next time a preview is
    /// saved.
    /// </summary>
    private static readonly TimeSpan PreviewLifetime = TimeSpan.FromHours(1);

    public static string PreviewFolder { get; } = Path.Combine(Path.GetTempPath(), "fenrerix-letter-previews");

    /// <summary>
    /// Relative settings are resolved against the content root, and an absolute setting is used as
    /// given. With neither setting the folder is &lt;content root&gt;/attachments/letters.
    /// </summary>
    public string LettersFolder => Path.GetFullPath(Path.Combine(environment.ContentRootPath,
        configuration["Letters:Folder"] ?? Path.Combine(configuration["Attachments:Folder"] ?? "attachments", "letters")));

    public async Task<(TemplateType Type, string Title, byte[] Pdf)?> Render(CaseFile caseFile, CaseCardModel model, string sender)
    {
        // Null means there is no letter: either the card type gives none or no template is stored
        // for it.
        if (LetterContent.TypeOf(model) is not { } type)
            return null;
        if (await new LetterTemplateRepository(db).GetAsync(type) is not { } template)
            return null;
        var names = new Dictionary<Guid, string?>();
        // Only a caseworker card's user gets a name. Any other id, or an unknown user, resolves to
        // null.
        if (model is CaseworkerCaseCardModel caseworker)
            names[caseworker.UserId] = (await db.Users.FindAsync(caseworker.UserId))?.GetUserName();
        var lines = LetterTemplates.Fill(template.Template, LetterContent.ValuesOf(caseFile, model, sender, id => names.GetValueOrDefault(id)));
        var title = LetterTemplates.TitleOf(lines, type);
        return (type, title, LetterPdf.Render(title, $"Sag {caseFile.CaseFileNumber}", lines));
    }

    public static Guid SavePreview(byte[] pdf, Guid userId)
    {
        Directory.CreateDirectory(PreviewFolder);
        // Expired previews are removed only here, when a new one is saved. A file that cannot be
        // deleted, for example one that is still open, does not stop the save.
        foreach (var old in new DirectoryInfo(PreviewFolder).GetFiles("*.pdf").Where(x => x.LastWriteTimeUtc < DateTime.UtcNow - PreviewLifetime))
            try { old.Delete(); } catch (IOException) { }
        var id = Guid.NewGuid();
        // The user id in the name binds the preview to its user. Any other user asks for a
        // different path, and PreviewFile finds nothing.
        File.WriteAllBytes(PreviewPath(id, userId), pdf);
        return id;
    }

    /// <summary>The preview's file, if it is the user's and still kept.</summary>
    public static string? PreviewFile(Guid previewId, Guid userId)
    {
        var path = PreviewPath(previewId, userId);
        // An expired file that has not yet been deleted counts as gone.
        return File.Exists(path) && File.GetLastWriteTimeUtc(path) >= DateTime.UtcNow - PreviewLifetime ? path : null;
    }

    private static string PreviewPath(Guid previewId, Guid userId) => Path.Combine(PreviewFolder, $"{previewId:N}_{userId:N}.pdf");

    /// <summary>Renders and stores the card's letter; the caller saves the changes and dispatches the event.</summary>
    public async Task<Letter?> Store(CaseFile caseFile, CaseCardModel model, string sender)
    {
        if (await Render(caseFile, model, sender) is not { } letter)
            return null;
        var stored = new Letter
        {
            CaseFileId = caseFile.CaseFileId,
            LetterId = Guid.NewGuid(),
            PdfId = Guid.NewGuid(),
            Title = letter.Title,
            CreationDateTime = DateTimeOffset.Now,
            TemplateType = letter.Type
        };
        Directory.CreateDirectory(LettersFolder);
        // The file is named by PdfId, not LetterId. It is on disk before the caller saves the
        // Letter row.
        await File.WriteAllBytesAsync(PathOf(stored), letter.Pdf);
        new LetterRepository(db).Add(stored);
        domainEventService.Enqueue(new LetterAddedEvent(stored));
        return stored;
    }

    public string PathOf(Letter letter) => Path.Combine(LettersFolder, $"{letter.PdfId:N}.pdf");

    /// <summary>
    /// Who may list and open the case's letters: the caseworkers, the supervision and the injured party, as
    /// Letter.UserIsAuthorizedToRead says.
    /// </summary>
    public static bool MayRead(CaseFileRole role)
        => role != CaseFileRole.None && (CaseFileRole.Caseworker | CaseFileRole.SuperVisor | CaseFileRole.InjuredParty).HasFlag(role);
}
