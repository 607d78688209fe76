/*
 * Expense category input with a damage type that must not be zero and a name that must be
 * non-blank and at most 30 characters.
 */
using Fenrerix.Domain.Core;
using Fenrerix.Models.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Models;

public class ExpenseCategoryModel
{
    public ExpenseCategoryModel() { }

    /// <summary>
    /// Copies both fields when other is given. A null other leaves the defaults: a zero damage type
    /// and a null name.
    /// </summary>
    public ExpenseCategoryModel(ExpenseCategoryModel? other) {
        if (other != null)
        {
            this.DamageType = other.DamageType;
            this.ExpenseCategoryName = other.ExpenseCategoryName;
        }
    }

    [RequiredEnum(ErrorMessage = "Skadetype skal vælges")]
    public DamageType DamageType { get; set; }

    [Required(AllowEmptyStrings = false, ErrorMessage = "Navn skal angives")]
    [StringLength(30, ErrorMessage = "Kategorien kan max være 30 tegn.")]
    public string? ExpenseCategoryName { get; set; }
}
