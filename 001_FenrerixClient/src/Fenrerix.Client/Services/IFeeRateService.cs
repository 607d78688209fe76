/*
 * Declares the client's fee-rate operations. It reads all FeeRateModel records, adds and modifies
 * them, and deletes them by id. It also has existence, duplicate and rate lookups keyed by
 * loss-event type, fee-rate type and date, and the rate lookup may answer null.
 */
using System.Net;
using System.Net.Http;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public interface IFeeRateService
{
    Task<IEnumerable<FeeRateModel>> GetAsync();
    Task ModifyAsync(FeeRateModel feeRateModel);
    Task<bool> FeeRateExists(LossEventType lossEventType, FeeRateType type, DateTimeOffset date);
    Task<bool> FeeRateIsDuplicate(LossEventType lossEventType, FeeRateType type, DateTimeOffset date);
    Task<decimal?> GetFeeRate(LossEventType lossEventType, FeeRateType type, DateTimeOffset date);
    Task DeleteAsync(Guid feeRateId);
    Task AddAsync(FeeRateModel feeRateModel);
    Task<LocalAssessorFeeCalculationDetails> GetLocalAssessorFeeCalculationDetails( FeeLocalAssessorCaseCardModel model, LossEventType lossEventType);
}
