/*
 * Complaint card model: the external case number and start date are required, the number capped at
 * 20 characters, while the end date and a comment of up to 250 characters are optional.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class ComplaintCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "Eksternt sagsnummer skal angives.")]
    [StringLength(20, ErrorMessage = "Eksternt sagsnummer må højst være 20 tegn.")]
    public string? ExternalCaseFileNumber { get; set; }

    [Required(ErrorMessage = "Dato skal angives.")]
    public DateTimeOffset? ComplaintStart { get; set; }

    public DateTimeOffset? ComplaintEnd { get; set; }

    [StringLength(250, ErrorMessage = "Kommentaren må højst være 250 tegn.")]
    public string? Comment { get; set; }
}
