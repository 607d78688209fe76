/*
 * Caseworker card model linking a user to the case; AssociationDate is nullable so Required can
 * reject a missing date.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class CaseworkerCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "Sagsbehandler skal vælges")]
    public Guid UserId { get; set; }
    [Required]
    public DateTimeOffset? AssociationDate { get; set; }
}
