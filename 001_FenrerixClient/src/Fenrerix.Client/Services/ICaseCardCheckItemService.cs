/*
 * Contract for reading a case card's check items, addressed by case file and card id, and for
 * saving one item.
 */
using Fenrerix.Models;
using System.Net.Http.Json;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Services;

public interface ICaseCardCheckItemService
{
    Task<IList<CaseCardCheckItemModel>> GetByCaseCardId(Guid caseFileId, Guid caseCardId);
    Task UpdateCaseCardCheckItemModel(CaseCardCheckItemModel itemModel);
}
