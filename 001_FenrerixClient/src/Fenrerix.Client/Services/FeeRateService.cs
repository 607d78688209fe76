/*
 * Client for the fee-rate endpoints. It lists, adds, changes and deletes rates, checks whether a
 * rate exists or would be a duplicate for a loss event type, rate type and day, and looks up a
 * single rate value. GetLocalAssessorFeeCalculationDetails combines two such lookups with a local
 * assessor fee card's figures into LocalAssessorFeeCalculationDetails, whose Total multiplies them
 * out.
 */
using System.Net;
using System.Net.Http;

using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services
{
    public class FeeRateService : IFeeRateService
    {
        private readonly HttpClient _httpClient;

        public FeeRateService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<IEnumerable<FeeRateModel>> GetAsync()
        {
            return await _httpClient.GetFromJsonAsync<IEnumerable<FeeRateModel>>("api/FeeRates/");
        }

        public async Task ModifyAsync(FeeRateModel feeRateModel)
        {
            var response =
                await _httpClient.PutAsJsonAsync($"api/FeeRates/{feeRateModel.FeeRateId}",
                    feeRateModel);
            response.SytenexEnsureSuccessStatusCode();
        }

        public async Task<bool> FeeRateExists(LossEventType lossEventType, FeeRateType type, DateTimeOffset date)
        {
            // The enums go into the query string by name and the date as an eight-digit
            // year-month-day string. The time of day and the offset are dropped, so the lookup
            // works per calendar day.
            return await _httpClient.GetFromJsonAsync<bool>($"api/FeeRates/exists?lossEventType={lossEventType}&feeRateType={type}&date={date:yyyyMMdd}");
        }
        public async Task<bool> FeeRateIsDuplicate(LossEventType lossEventType, FeeRateType type, DateTimeOffset date)
        {
            return await _httpClient.GetFromJsonAsync<bool>($"api/FeeRates/isDuplicate?lossEventType={lossEventType}&feeRateType={type}&date={date:yyyyMMdd}");
        }


        public async Task<decimal?> GetFeeRate(LossEventType lossEventType, FeeRateType type, DateTimeOffset date)
        {
            var response = await _httpClient.GetAsync($"api/FeeRates/FeeRate?lossEventType={lossEventType}&feeRateType={type}&date={date:yyyyMMdd}");
            // A 404 is returned to the caller as null rather than an exception. Any other failure
            // status throws HttpRequestException from EnsureSuccessStatusCode below.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<decimal>();
        }

        public async Task DeleteAsync(Guid feeRateId)
        {
            var response = await _httpClient.DeleteAsync($"api/FeeRates/{feeRateId}");
            response.SytenexEnsureSuccessStatusCode();
        }

        public async Task AddAsync(FeeRateModel feeRateModel)
        {
            var response = await _httpClient.PostAsJsonAsync($"api/FeeRates/", feeRateModel);
            response.SytenexEnsureSuccessStatusCode();
        }

        public async Task<LocalAssessorFeeCalculationDetails> GetLocalAssessorFeeCalculationDetails(
            FeeLocalAssessorCaseCardModel model, LossEventType lossEventType)
        {
            // Missing expenses, kilometres and hours count as zero, but AssessmentDate must be
            // set, because .Value on an empty nullable throws InvalidOperationException. The two
            // rate lookups run one after the other, and either may yield null.
            var details = new LocalAssessorFeeCalculationDetails()
            {
                Expenses = model.Expenses ?? 0,
                KilometersDriven = model.KilometersDriven ?? 0,
                FeePerKilometer = await this.GetFeeRate(lossEventType, FeeRateType.Mileage, model.AssessmentDate.Value.Date),
                HoursSpent = model.HoursSpent ?? 0,
                FeePerHour = await this.GetFeeRate(lossEventType, FeeRateType.Assessment, model.AssessmentDate.Value.Date),
            };
            return details;
        }
    }

    /// <summary>
    /// Holds the inputs of a local assessor fee and derives its total. Instances are built either
    /// from a fee card plus looked-up rates, or from an approval card's stored values.
    /// </summary>
    public class LocalAssessorFeeCalculationDetails
    {
        public decimal HoursSpent { get; init; }
        public decimal? FeePerHour { get; init; }
        public decimal KilometersDriven { get; init; }
        public decimal? FeePerKilometer { get; init; }
        public decimal Expenses { get; init; }

        public decimal Total
        {
            get
            {
                // Without both rates the total is zero, even when Expenses alone is non-zero.
                // Example: 3 hours at 500, 40 km at 2 and 100 in expenses give 1500 + 80 + 100 =
                // 1680.
                if (!this.FeePerKilometer.HasValue || !this.FeePerHour.HasValue)
                {
                    return decimal.Zero;
                }
                return this.HoursSpent * this.FeePerHour.Value + this.KilometersDriven * this.FeePerKilometer.Value +
                       this.Expenses;
            }
        }

        public static LocalAssessorFeeCalculationDetails CreateFromFeeLocalAssessorApprovalModel(
            FeeLocalAssessorApprovalCaseCardModel model)
        {
            return new LocalAssessorFeeCalculationDetails()
            {
                HoursSpent = model.HoursSpent,
                FeePerHour = model.FeePerHour,
                KilometersDriven = model.KilometersDriven,
                FeePerKilometer = model.FeePerKilometer,
                Expenses = model.Expenses,
            };
        }
    }
}
