/*
 * Card recording when a site inspection takes place; the date and time are required and the
 * comment is optional.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class SiteSurveyCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "Dato og tid skal angives")]
    public DateTimeOffset? InspectionDateTime { get; set; }

    [StringLength(250, ErrorMessage = "Kommentaren må højst være 250 tegn.")]
    public string? Comment { get; set; }
}
