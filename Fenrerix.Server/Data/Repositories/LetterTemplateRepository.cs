using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Server.Letters;

namespace Fenrerix.Server.Data;

/// <summary>
/// The letter templates. The shipped ones missing from the table are added on use (saved at once when nothing else
/// waits to be saved, else with the request's own save), so a database that missed the seeding at start gets them too.
/// </summary>
public class LetterTemplateRepository(FenrerixDbContext db) : ILetterTemplateRepository
{
    public IQueryable<LetterTemplate> GetAll()
    {
        if (!db.ChangeTracker.HasChanges())
            LetterTemplates.Seed(db);
        return db.LetterTemplates;
    }

    /// <summary>The template of the type: the table's row, else the shipped one (added to the table).</summary>
    public async Task<LetterTemplate?> GetAsync(TemplateType type)
    {
        if (await db.LetterTemplates.FindAsync(type) is { } template)
            return template;
        if (LetterTemplates.Shipped().FirstOrDefault(x => x.TemplateType == type) is not { } shipped)
            return null;
        db.LetterTemplates.Add(shipped);
        return shipped;
    }
}
