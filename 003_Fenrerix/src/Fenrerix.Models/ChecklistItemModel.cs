/*
 * Checklist entry tied to a case card type, with text and a sort priority, all three validated.
 */
using System;
using Fenrerix.Domain.Core;
using Fenrerix.Models.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models;

public class ChecklistItemModel
{
    public Guid ItemId { get; set; }

    [RequiredEnum(ErrorMessage = "Sagskorttype skal vælges.")]
    public CaseCardType CaseCardType { get; set; }

    [Required(ErrorMessage = "Tekst skal angives.")]
    public string? Text { get; set; }

    /// <summary>
    /// SortPriority is nullable because Range lets null pass, so Required catches a missing value.
    /// Range accepts 1 through 1000 inclusive, so 0 fails.
    /// </summary>
    [Required(ErrorMessage = "Prioritet skal angives som et tal mellem 1 og 1000.")]
    [Range(1, 1000, ErrorMessage = "Prioritet skal angives som et tal mellem 1 og 1000.")]
    public int? SortPriority { get; set; }
}
