/*
 * Lists letters and stages new ones for the caller to save.
 */
using Fenrerix.Domain;

namespace Fenrerix.Server.Data;

public class LetterRepository(FenrerixDbContext db) : ILetterRepository
{
    public IQueryable<Letter> GetAll() => db.Letters;

    public void Add(Letter letter) => db.Letters.Add(letter);
}
