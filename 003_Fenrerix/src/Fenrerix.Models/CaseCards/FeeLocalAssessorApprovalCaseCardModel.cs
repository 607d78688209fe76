/*
 * Holds an approval of a local assessor's fee claim. It carries the claimed hours, kilometres and
 * expenses, the hourly and per-kilometre rates, the payment timestamps, and an Amount worked out
 * from those figures.
 */
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models.CaseCards;

public class FeeLocalAssessorApprovalCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "Godtgørelsesanmodning for taksation skal vælges.")]
    public Guid? FeeLocalAssessorCaseCardId { get; set; }

    [Required(ErrorMessage = "Status skal angives.")]
    public bool? IsApproved { get; set; }

    public DateTimeOffset? ApprovalDate { get; set; }

    [StringLength(256, ErrorMessage = "Kommentaren må højst være 256 tegn lang.")]
    public string? Comment { get; set; }

    public decimal HoursSpent { get; set; }

    public decimal? FeePerHour { get; set; }

    public decimal KilometersDriven { get; set; }

    public decimal? FeePerKilometer { get; set; }

    public decimal Expenses { get; set; }

    /// <summary>
    /// Amount is read-only and recalculated from the current fields on every read.
    /// </summary>
    public decimal Amount
    {
        get
        {
            // If either rate is missing the amount is 0, even when Expenses is above zero.
            if (FeePerKilometer == null || FeePerHour == null)
            {
                return decimal.Zero;
            }

            // The amount is hours times the hourly rate, plus kilometres times the kilometre rate,
            // plus expenses. For example, 7.5 hours at 450 plus 120 km at 3.5 plus 200 gives 3375
            // + 420 + 200 = 3995.
            return decimal.Add(decimal.Add(decimal.Multiply(HoursSpent, (decimal)FeePerHour), decimal.Multiply(KilometersDriven, (decimal)FeePerKilometer)), Expenses);
        }
    }

    public DateTimeOffset? SubmittedForPaymentAt { get; set; }

    public DateTimeOffset? PaymentProcessedAt { get; set; }
}
