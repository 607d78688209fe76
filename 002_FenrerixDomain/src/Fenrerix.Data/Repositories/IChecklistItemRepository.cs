/*
 * Gives query access to checklist items and lets callers add or delete one item at a time.
 */
using System.Linq;
using Fenrerix.Domain;

namespace Fenrerix.Data.Repositories;

public interface IChecklistItemRepository
{
    IQueryable<ChecklistItem> All { get; }
    void Add(ChecklistItem checklistItem);
    void Delete(ChecklistItem checklistItem);
}
