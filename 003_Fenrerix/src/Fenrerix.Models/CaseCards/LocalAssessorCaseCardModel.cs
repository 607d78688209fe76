/*
 * Card linking an assessor user to the case file. Both values are nullable so that Required
 * rejects them when they are unset.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class LocalAssessorCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "Taksator skal vælges")]
    public Guid? UserId { get; set; }

    [Required]
    public DateTimeOffset? AssociationDate { get; set; }
}
