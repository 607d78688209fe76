/*
 * Lists expense categories and stages new and removed ones. A category is keyed by its damage type
 * and name, so adding an existing pair fails on save.
 */
using Fenrerix.Domain;
using Fenrerix.Domain.Core;

namespace Fenrerix.Server.Data;

public class ExpenseCategoryRepository(FenrerixDbContext db) : IExpenseCategoryRepository
{
    public IQueryable<ExpenseCategory> GetAll() => db.ExpenseCategories;

    public ExpenseCategory Add(DamageType damageType, string expenseCategoryName)
    {
        var category = new ExpenseCategory(expenseCategoryName) { DamageType = damageType };
        db.ExpenseCategories.Add(category);
        return category;
    }

    public void Remove(ExpenseCategory expenseCategory) => db.ExpenseCategories.Remove(expenseCategory);
}
