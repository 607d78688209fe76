/*
 * Queries, adds and removes expense categories. Adding needs a damage type and a name, and returns
 * the new category.
 */
using System.Linq;
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public interface IExpenseCategoryRepository
{
    IQueryable<ExpenseCategory> GetAll();
    ExpenseCategory Add(DamageType damageType, string expenseCategoryName);
    void Remove(ExpenseCategory expenseCategory);
}
