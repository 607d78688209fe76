/*
 * Completion card model: Status is required, Comment is optional but capped at 250 characters, and
 * CompletionDate may stay null.
 */
using Fenrerix.Domain.Core;
using System;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class CaseCompletionCaseCardModel : CaseCardModel
{
    [Required]
    public CaseStatusEnum Status { get; set; }

    [StringLength(250, ErrorMessage = "Kommentaren må højst være 250 tegn.")]
    public string? Comment { get; set; }

    public DateTimeOffset? CompletionDate { get; set; }
}
