/*
 * Backs a form for approving a fee review case card. On initialization it works out which fee
 * review case cards may be chosen, fetches an inspection fee rate for each one by its review start
 * date, and caches the rate and date by case card id. UpdateFeeAmount then reads those caches for
 * the selected card, writes the amount onto the model, and enables or disables the modal's submit
 * button.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Fenrerix.Client.Services;

namespace Fenrerix.Client.CaseCards;

[SuppressMessage("Auto-Property", "CA1050:Declare types in namespaces", Justification = "Razor component")]
[SuppressMessage("Roslynator", "RCS1110:Declare type inside namespace", Justification = "Required by Razor syntax")]
[SuppressMessage("Minor Bug", "S3917:Base types should not reference derived types", Justification = "Generic pattern")]
[SuppressMessage("Minor Bug", "S1450:Private fields only used as local variables should be converted to local variables", Justification = "This is bugging out, but is not the case")]
public partial class FeeReviewApprovalCaseCardForm : CaseCardForm<FeeReviewApprovalCaseCardModel>
{
    [Inject] private IFeeRateService FeeRateService { get; set; } = null!;

    [CascadingParameter] public required EditModal<FeeReviewApprovalCaseCardModel, FeeReviewApprovalCaseCardForm> EditModal { get; set; } = null!;
    public decimal? FeeAmount;
    private DateTimeOffset? _feeRateDate;
    private IList<FeeReviewCaseCardModel> _feeReviewOptions = new List<FeeReviewCaseCardModel>();
    /// <summary>
    /// Filled in OnInitializedAsync and keyed by fee review CaseCardId; UpdateFeeAmount looks up
    /// the selected card here.
    /// </summary>
    private readonly Dictionary<Guid, decimal?> _feeAmountPerFeeReviews = [];
    private readonly Dictionary<Guid, DateTimeOffset?> _feeRateStartDatePerFeeReviews = [];
    public string FeeReviewPlaceholder => _feeReviewOptions.IsNullOrEmpty() ? "Ingen valgbare godtgørelsesanmodninger" : "Vælg godtgørelse for tilsyn";

    private void UpdateFeeAmount()
    {
        if (Model.FeeReviewCaseCardId == null)
            return;

        // An id missing from the cache gives null, so Amount falls to 0 and submit is disabled.
        FeeAmount = _feeAmountPerFeeReviews.GetValueOrDefault(Model.FeeReviewCaseCardId.Value);
        Model.Amount = FeeAmount.GetValueOrDefault();
        _feeRateDate = _feeRateStartDatePerFeeReviews.GetValueOrDefault(Model.FeeReviewCaseCardId.Value);
        EditModal.DisableSubmit = FeeAmount == null;
        EditModal.RefreshState();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        if (Model == null || CaseFile == null)
            return;

        // Only fee review case cards without a corresponding fee review approval (which is not the current) is selectable
        _feeReviewOptions = CaseFile.FeeReviewCaseCards
            .Where(x => CaseFile.FeeReviewApprovalCaseCards.All(y => y.FeeReviewCaseCardId != x.CaseCardId))
            .ToList();

        // The filter drops the card already linked to this approval, so in delete mode it is added
        // back; Single throws unless exactly one card matches.
        if (EditMode == FormMode.Delete && Model.FeeReviewCaseCardId != null)
            _feeReviewOptions.Add(CaseFile.FeeReviewCaseCards.Single(x => x.CaseCardId == Model.FeeReviewCaseCardId));

        foreach (var feeReviewOption in _feeReviewOptions)
        {
            // Rates are fetched one after another, and ReviewStart.Value requires every option to
            // have a start date.
            _feeAmountPerFeeReviews[feeReviewOption.CaseCardId] = await FeeRateService.GetFeeRate(CaseFile.LossEventType,
                FeeRateType.Inspection, feeReviewOption.ReviewStart.Value.Date);
            _feeRateStartDatePerFeeReviews[feeReviewOption.CaseCardId] = feeReviewOption.ReviewStart;
        }

        // Runs after the caches are filled, so a preselected card gets its amount straight away.
        UpdateFeeAmount();
    }
}
