/*
 * Holds an approval of a review fee claim. It needs the review fee card's id and a yes/no status,
 * and it carries an optional date, a comment, the amount and the payment timestamps.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class FeeReviewApprovalCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "Godtgørelsesanmodning for tilsyn skal vælges.")]
    public Guid? FeeReviewCaseCardId { get; set; }

    [Required(ErrorMessage = "Status skal angives.")]
    public bool? IsApproved { get; set; }

    public DateTimeOffset? ApprovalDate { get; set; }

    [StringLength(256, ErrorMessage = "Kommentaren må højst være 256 tegn lang.")]
    public string? Comment { get; set; }

    public decimal Amount { get; set; }

    public DateTimeOffset? SubmittedForPaymentAt { get; set; }

    public DateTimeOffset? PaymentProcessedAt { get; set; }
}
