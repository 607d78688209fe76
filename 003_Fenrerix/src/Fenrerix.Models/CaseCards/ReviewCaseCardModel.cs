/*
 * Card for a period of oversight. The start is required, the end may stay null, and an optional
 * comment of up to 250 characters can be added.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class ReviewCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "Startdato for tilsyn skal angives")]
    public DateTimeOffset? ReviewStart { get; set; }
    /// <summary>
    /// No check ensures that the end comes after the start.
    /// </summary>
    public DateTimeOffset? ReviewEnd { get; set; }

    [StringLength(250, ErrorMessage = "Kommentaren må højst være 250 tegn.")]
    public string? Comment { get; set; }
}
