/*
 * Reimbursement card built from expense lines taken from other cards. The loss total and the
 * deductible are computed from those lines and the reimbursed amount rather than stored. Validate
 * requires at least one line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Fenrerix.Domain.Core;

namespace Fenrerix.Models.CaseCards;

public class ReimburseCaseCardModel : CaseCardModel, IValidatableObject
{
    public DateTimeOffset RegisteredAt { get; set; }
    /// <summary>
    /// Must be set before LossAmount, DeductibleAmount or Validate are used, because each of them
    /// enumerates this collection.
    /// </summary>
    public ICollection<ReimburseExpenseItemModel> ExpenseItems { get; set; }
    public DamageType DamageType { get; set; }
    public DeductibleRule DeductibleRule { get; set; }

    /// <summary>
    /// Recomputed on every read, and the Range check applies to this derived sum.
    /// </summary>
    [Range(-9999999999.99, 9999999999.99, ErrorMessage = "Den samlede værdi af linjerne skal være mellem -9.999.999.999,99 kr. og 9.999.999.999,99 kr.")]
    public decimal LossAmount => ExpenseItems.Sum(x => x.ExpenseAmount);

    public decimal ReimburseAmount { get; set; }

    public Guid CreditorId { get; set; }
    public DateTimeOffset? SubmittedForPaymentAt { get; set; }
    public DateTimeOffset? PaymentProcessedAt { get; set; }
    public bool EnforceMinimumDeductible { get; set; } = false;
    /// <summary>
    /// Lines of 1000 and 500 with a ReimburseAmount of 1200 give a LossAmount of 1500 and a
    /// deductible of 300. The result is negative if the reimbursement exceeds the loss.
    /// </summary>
    public decimal DeductibleAmount => LossAmount - ReimburseAmount;
    public bool TransfersDisabled { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // The error names no member, so it is reported for the model as a whole.
        if (!ExpenseItems.Any())
            yield return new ValidationResult("Der skal vælges mindst én post til erstatning");
    }
}

/// <summary>
/// One reimbursed line, pointing to the expense card and to the expense item on it that it came
/// from.
/// </summary>
public class ReimburseExpenseItemModel
{
    public Guid ReimburseItemId { get; set; }
    public Guid ExpenseCaseCardId { get; set; }
    [StringLength(30)]
    public string Category { get; set; } = string.Empty;
    public Guid ExpenseItemId { get; set; }
    /// <summary>
    /// AllowEmptyStrings means only null is rejected; an empty description passes.
    /// </summary>
    [StringLength(80)]
    [Required(AllowEmptyStrings = true)]
    public string Description { get; set; } = string.Empty;
    public decimal ExpenseAmount { get; set; }
}
