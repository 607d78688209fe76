/*
 * Extends CaseCardModel for an additional-information card. Title and Comment must be non-blank,
 * at most 50 and 256 characters, and DamagedObjectCaseCardId may stay null.
 */
using Fenrerix.Domain.Core;
using System;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class AdditionalInformationCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "Titel skal angives.")]
    [StringLength(50, ErrorMessage = "Titlen må max være 50 tegn.")]
    public string? Title { get; set; }

    [Required(ErrorMessage = "Kommentar skal angives.")]
    [StringLength(256, ErrorMessage = "Kommentaren må max være 256 tegn.")]
    public string? Comment { get; set; }
    
    public Guid? DamagedObjectCaseCardId { get; set; }
}
