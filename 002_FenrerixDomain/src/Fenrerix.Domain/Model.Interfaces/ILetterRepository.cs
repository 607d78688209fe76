/*
 * Query over letters, with the ability to add a letter.
 */
using System.Linq;

namespace Fenrerix.Domain;

public interface ILetterRepository
{
    IQueryable<Letter> GetAll();
    void Add(Letter letter);
}
