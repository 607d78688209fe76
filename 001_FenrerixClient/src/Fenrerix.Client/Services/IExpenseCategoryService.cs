/*
 * Contract for listing, adding and deleting expense categories. Delete takes the whole model
 * rather than an id.
 */
using System.Net.Http;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public interface IExpenseCategoryService
{
    Task<IEnumerable<ExpenseCategoryModel>> GetExpenseCategoriesAsync();
    Task Add(ExpenseCategoryModel expenseCategory);
    Task Delete(ExpenseCategoryModel category);
}
