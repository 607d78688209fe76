/*
 * Offers only a query over letter templates, with no way to add or remove them.
 */
using System.Linq;

namespace Fenrerix.Domain;

public interface ILetterTemplateRepository
{
    IQueryable<LetterTemplate> GetAll();
}
