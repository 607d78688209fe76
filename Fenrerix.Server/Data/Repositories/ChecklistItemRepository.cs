/*
 * Exposes the checklist items as a query and stages additions and removals on the shared context;
 * nothing is written until the caller saves.
 */
using Fenrerix.Data.Repositories;
using Fenrerix.Domain;

namespace Fenrerix.Server.Data;

public class ChecklistItemRepository(FenrerixDbContext db) : IChecklistItemRepository
{
    public IQueryable<ChecklistItem> All => db.ChecklistItems;

    public void Add(ChecklistItem checklistItem) => db.ChecklistItems.Add(checklistItem);

    public void Delete(ChecklistItem checklistItem) => db.ChecklistItems.Remove(checklistItem);
}
