/*
 * Carries one attachment's data, keyed by case file, case card and attachment ids, with flags for
 * file presence and temporary status.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models;

public class AttachmentModel
{
    public Guid CaseFileId { get; set; }
    public Guid CaseCardId { get; set; }
    public Guid AttachmentId { get; set; }

    /// <summary>
    /// Validation fails on null, empty or whitespace-only names, because Required leaves
    /// AllowEmptyStrings false.
    /// </summary>
    [Required(ErrorMessage = "Filnavn skal angives.")]
    public string? FileName { get; set; }
    public string? Description { get; set; }
    public string? Extension { get; set; }
    public bool PhysicalFileExists { get; set; }
    public bool IsTemporary { get; set; }
    public Guid? UserId { get; set; }
}
