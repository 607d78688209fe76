/*
 * Checklist item access: fetch all items (possibly null), add one, or delete one by Guid.
 */
using Fenrerix.Client.Shared;
using Fenrerix.Models;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public interface IChecklistService
{
    Task<IEnumerable<ChecklistItemModel>?> GetAllAsync();
    Task AddAsync(ChecklistItemModel itemModel);
    Task DeleteAsync(Guid itemId);
}
