/*
 * Holds an inspection appointment, whose only field is a required date and time.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class InspectionAppointmentCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "Dato skal angives")]
    public DateTimeOffset? InspectionDateTime { get; set; }
}
