/*
 * Names an expense category, in a non-empty string of at most thirty characters, and tags it with
 * a damage type.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public class ExpenseCategory(string expenseCategoryName)
{
    public DamageType DamageType { get; set; }
    
    [StringLength(30)]
    [Required(AllowEmptyStrings = false)]
    public string ExpenseCategoryName { get; set; } = expenseCategoryName;
}
