/*
 * Lists the expense categories of each damage type for any signed-in user; adding and deleting
 * them needs SystemAdministrator. Names count as the same whatever their letter case: Add's
 * duplicate check and Delete's lookup both go through FindAsync. So a category stored as "Maling"
 * is found by "maling".
 */
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Server.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The expense categories of each damage type that damage-assessment lines are put in; the system administrator keeps
/// them, the case cards read them.
/// </summary>
[ApiController]
[Authorize]
[Route("api/ExpenseCategories")]
public class ExpenseCategoriesController(IExpenseCategoryRepository repository, FenrerixDbContext db) : ControllerBase
{
    /// <summary>
    /// Sorted after loading, by damage type and then by name, ignoring case under the current
    /// culture.
    /// </summary>
    [HttpGet]
    public async Task<IEnumerable<ExpenseCategoryModel>> GetAll()
        => (await repository.GetAll().ToListAsync())
            .OrderBy(x => x.DamageType).ThenBy(x => x.ExpenseCategoryName, StringComparer.CurrentCultureIgnoreCase)
            .Select(x => x.ToModel());

    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    [HttpPost]
    public async Task<IActionResult> Add(ExpenseCategoryModel model)
    {
        // A damage type number outside the enum is refused.
        if (!Enum.IsDefined(model.DamageType))
            return BadRequest("Skadetype skal vælges");
        var name = model.ExpenseCategoryName!.Trim();
        // A name of only spaces trims to empty and is refused.
        if (name.Length == 0)
            return BadRequest("Navn skal angives");
        // 409 when the damage type already has this name in any letter case. The message shows the
        // damage type's display name in lower case.
        if (await FindAsync(model.DamageType, name) != null)
            return Conflict($"Kategorien \"{name}\" findes allerede for {model.DamageType.GetDisplayName().ToLowerInvariant()}.");

        repository.Add(model.DamageType, name);
        await db.SaveChangesAsync();
        return NoContent();
    }

    /// <summary>The client puts the name in the path unescaped, so a name with a slash arrives as more segments.</summary>
    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    [HttpDelete("{damageType}/{**expenseCategoryName}")]
    public async Task<IActionResult> Delete(DamageType damageType, string expenseCategoryName)
    {
        // Deleting uses the same case-insensitive lookup, so the name in the path need not match
        // the stored case.
        if (await FindAsync(damageType, expenseCategoryName) is not { } category)
            return NotFound("Kategorien findes ikke.");
        repository.Remove(category);
        await db.SaveChangesAsync();
        return NoContent();
    }

    /// <summary>
    /// Lowers both the given name and each stored name before comparing them, and returns the first
    /// match or null.
    /// </summary>
    private async Task<ExpenseCategory?> FindAsync(DamageType damageType, string name)
    {
        var lowerName = name.ToLower();
        return await repository.GetAll().FirstOrDefaultAsync(x => x.DamageType == damageType && x.ExpenseCategoryName.ToLower() == lowerName);
    }
}
