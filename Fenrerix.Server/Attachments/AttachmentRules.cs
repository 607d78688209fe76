using Fenrerix.Domain;
using Fenrerix.Domain.CaseCards;
using Fenrerix.Domain.Core;
using Fenrerix.Shared;

namespace Fenrerix.Server.Attachments;

/// <summary>Why a request about attachments is refused: the HTTP status and the Danish message the client shows.</summary>
public record Refusal(int StatusCode, string Message);

/// <summary>
/// Who may see and change the attachments of a case card, and which files may be uploaded.
/// </summary>
public static class AttachmentRules
{
    /// <summary>
    /// The attachments of a card are seen by those who may read the card in their role on the case file.
    /// </summary>
    public static Refusal? RefuseReading(CaseCard card, CaseFileRole role)
    {
        if (role == CaseFileRole.None)
            return new(StatusCodes.Status403Forbidden, "Du har ikke adgang til sagen.");
        if (!card.AllowAttachments())
            return new(StatusCodes.Status400BadRequest, "Sagskortet kan ikke have bilag.");
        if (!card.IsAuthorizedToRead(role))
            return new(StatusCodes.Status403Forbidden, "Du har ikke adgang til sagskortet.");
        return null;
    }

    /// <summary>
    /// Uploading, renaming and deleting take the right to change the card, and an open case file, except on the cards
    /// that the client lets take attachments after the case is closed (reviews, complaints, dispensation requests and the
    /// fees of site surveys and local assessors).
    /// </summary>
    public static Refusal? RefuseChanging(CaseFile caseFile, CaseCard card, CaseFileRole role)
    {
        if (RefuseReading(card, role) is { } refusal)
            return refusal;
        if (!card.IsAuthorizedToModify(role))
            return new(StatusCodes.Status403Forbidden, "Du har ikke ret til at ændre bilagene på sagskortet.");
        if (caseFile.CaseClosed && !ChangeableAfterClosure(card))
            return new(StatusCodes.Status403Forbidden, "Sagen er lukket, så bilagene kan ikke ændres.");
        return null;
    }

    public static bool ChangeableAfterClosure(CaseCard card)
        => card is ReviewCaseCard or ComplaintCaseCard or DispensationRequestCaseCard or FeeSiteSurveyCaseCard or FeeLocalAssessorCaseCard;

    /// <summary>
    /// A file is taken when its extension is permitted, it is not larger than allowed and its name keeps a valid character.
    /// </summary>
    public static Refusal? RefuseUpload(string fileName, long length, AttachmentConfigurationInfo configuration)
    {
        if (length > configuration.MaxAllowedSize)
            return TooLarge(configuration);
        if (!configuration.PermittedExtensions.ContainsKey(Extension(fileName)))
            return new(StatusCodes.Status400BadRequest, "Filens format understøttes ikke.");
        if (TrustedFileName(fileName) == "")
            return new(StatusCodes.Status400BadRequest, "Filens navn er ikke gyldigt. Navnet skal indeholde mindst ét gyldigt tegn.");
        return null;
    }

    public static Refusal TooLarge(AttachmentConfigurationInfo configuration)
        => new(StatusCodes.Status400BadRequest,
            $"Filen er for stor. Den må højst have en størrelse på {configuration.MaxAllowedSize / 1024 / 1024} MB.");

    /// <summary>The extension in lower case with its dot, the key of <see cref="AttachmentConfigurationInfo.PermittedExtensions"/>.</summary>
    public static string Extension(string fileName) => Path.GetExtension(fileName).ToLowerInvariant();

    /// <summary>The name without its extension and without the characters a file name may not have.</summary>
    public static string TrustedFileName(string fileName) => CleanName(Path.GetFileNameWithoutExtension(fileName));

    /// <summary>A name without the characters a file name may not have (on any system the file is saved on).</summary>
    public static string CleanName(string? name)
        => new string((name ?? "").Where(c => !char.IsControl(c) && !InvalidNameCharacters.Contains(c)).ToArray()).Trim();

    private static readonly HashSet<char> InvalidNameCharacters = [.. Path.GetInvalidFileNameChars(), '/', '\\', ':', '*', '?', '"', '<', '>', '|'];

    /// <summary>
    /// A new name and description: the name is what the user sees before the extension (which stays as uploaded).
    /// </summary>
    public static Refusal? RefuseRename(string? fileName, string? description)
    {
        var name = CleanName(fileName);
        if (name == "")
            return new(StatusCodes.Status400BadRequest, "Filnavn skal angives.");
        if (name.Length > MaxFileNameLength)
            return new(StatusCodes.Status400BadRequest, $"Filnavnet må højst være {MaxFileNameLength} tegn.");
        if (description?.Length > MaxDescriptionLength)
            return new(StatusCodes.Status400BadRequest, $"Beskrivelsen må højst være {MaxDescriptionLength} tegn.");
        return null;
    }

    /// <summary>As long as <see cref="AttachmentBase.FileName"/> may be.</summary>
    public const int MaxFileNameLength = 250;

    /// <summary>As long as <see cref="AttachmentBase.Description"/> may be.</summary>
    public const int MaxDescriptionLength = 4000;
}
