/*
 * Exposes stored case card check items as a query and adds a whole list of them in one call.
 */
using System.Collections.Generic;
using System.Linq;
using Fenrerix.Domain;

namespace Fenrerix.Data.Repositories;

public interface ICaseCardCheckItemRepository
{
    IQueryable<CaseCardCheckItem> All { get; }
    void AddRange(IList<CaseCardCheckItem> caseCardCheckItems);
}
