/*
 * Holds an approval of a site survey fee. It carries a required yes/no status, a comment of up to
 * 256 characters, the amount, the approval date and the payment timestamps.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class FeeSiteSurveyApprovalCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "Status skal angives.")]
    public bool? IsApproved { get; set; }

    [StringLength(256, ErrorMessage = "Kommentaren må højst være 256 tegn lang.")]
    public string? Comment { get; set; }

    public decimal Amount { get; set; }

    public DateTimeOffset? ApprovalDate { get; set; }

    public DateTimeOffset? SubmittedForPaymentAt { get; set; }

    public DateTimeOffset? PaymentProcessedAt { get; set; }
}
