/*
 * Holds an expense case card that links a damage assessment to a creditor and lists expense lines.
 * The card sums those lines into TotalExpense and reports whether it can be deleted. Each line can
 * also say on its own whether it is blank.
 */
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

namespace Fenrerix.Models.CaseCards;

public class ExpenseCaseCardModel : CaseCardModel
{
    [Required(ErrorMessage = "Titel skal angives")]
    public string? Title { get; set; }

    [Required(ErrorMessage = "Skadesopgørelse skal vælges")]
    public Guid? DamageAssessmentCaseCardId { get; set; }

    [Required(ErrorMessage = "Kreditor skal vælges")]
    public Guid? CreditorCaseCardId { get; set; }

    /// <summary>
    /// These are the expense lines. TotalExpense and IsDeletable are both computed from them.
    /// </summary>
    public IList<ExpenseItemModel> Items { get; set; } = new List<ExpenseItemModel>();

    [Range(-9999999999.99, 9999999999.99, ErrorMessage = "Den samlede værdi af linjerne skal være mellem -9.999.999.999,99 kr. og 9.999.999.999,99 kr.")]
    public decimal TotalExpense => Items.Sum(x => x.Expense ?? 0.0M);

    public DamageType DamageType { get; set; }

    /// <summary>
    /// The card can be deleted only while no line refers to a reimbursement card. An empty list
    /// makes it deletable.
    /// </summary>
    public bool IsDeletable => !Items.Any(x => x.ReimburseCaseCardId.HasValue);
}

public class ExpenseItemModel
{
    /// <summary>
    /// Each new line gets a fresh id, so lines without content stay distinct.
    /// </summary>
    public ExpenseItemModel()
    {
        ExpenseItemId = Guid.NewGuid();
    }

    [StringLength(30)]
    public string? Category { get; set; } = string.Empty;

    [StringLength(80)]
    [Required(AllowEmptyStrings = true)]
    public string Description { get; set; } = string.Empty;

    public Guid ExpenseItemId { get; set; }

    public decimal? Expense { get; set; }

    public int Rank { get; set; }

    public Guid? ReimburseCaseCardId { get; set; }

    /// <summary>
    /// Returns true only when Category, Description and Expense are all empty. ReimburseCaseCardId
    /// is not considered here.
    /// </summary>
    public bool IsDeletable()
    {
        if (string.IsNullOrEmpty(Category) &&
            string.IsNullOrEmpty(Description) &&
            !Expense.HasValue)
        {
            return true;
        }
        
        return false;
    }
}
