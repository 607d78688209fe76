/*
 * Reads, adds and deletes expense categories through the api/ExpenseCategories endpoints using the
 * injected HttpClient.
 */
using System.Net.Http;
using Fenrerix.Domain.Core;
using Fenrerix.Models;

using System.Net.Http.Json;

namespace Fenrerix.Client.Services
{
    public class ExpenseCategoryService : IExpenseCategoryService
    {
        private readonly HttpClient _httpClient;

        public ExpenseCategoryService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<IEnumerable<ExpenseCategoryModel>> GetExpenseCategoriesAsync()
        {
            return await _httpClient.GetFromJsonAsync<IEnumerable<ExpenseCategoryModel>>("api/ExpenseCategories");
        }

        public async Task Add(ExpenseCategoryModel expenseCategory)
        {
            var response = await _httpClient.PostAsJsonAsync("api/ExpenseCategories/", expenseCategory);
            response.SytenexEnsureSuccessStatusCode();
        }

        public async Task Delete(ExpenseCategoryModel category)
        {
            // A category is addressed by its DamageType and ExpenseCategoryName, placed as two
            // path segments, so both must be set on the model passed in.
            var response = await _httpClient.DeleteAsync($"api/ExpenseCategories/{category.DamageType}/{category.ExpenseCategoryName}");
            response.SytenexEnsureSuccessStatusCode();
        }
    }
}
