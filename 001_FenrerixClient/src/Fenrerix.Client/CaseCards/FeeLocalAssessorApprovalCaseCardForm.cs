/*
 * Renders a Blazor form for approving or rejecting a local assessor's fee request on a case file.
 * On initialization it builds the list of selectable requests and loads fee calculation details
 * for each one through the fee-rate service. It then runs UpdateFeeCalculationDetails, which also
 * runs whenever the selected request or the status changes. That method copies the calculated
 * figures into the model, records whether the hourly and per-kilometer rates exist, and switches
 * the cascaded modal's submit button on or off. BuildRenderTree draws the selector, the amount and
 * details table (a spinner until loading ends), the status radios, the comment, and a warning that
 * lists the missing rates.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using static Fenrerix.Domain.Core.IListExtensions;

namespace Fenrerix.Client.CaseCards;

public class FeeLocalAssessorApprovalCaseCardForm : CaseCardForm<FeeLocalAssessorApprovalCaseCardModel>
{
    /// <summary>
    /// Supplied by the enclosing modal. The form writes DisableSubmit on it and calls RefreshState
    /// so the modal re-renders its submit button.
    /// </summary>
    [CascadingParameter]
    public required EditModal<FeeLocalAssessorApprovalCaseCardModel, FeeLocalAssessorApprovalCaseCardForm> EditModal { get; set; }

    /// <summary>
    /// Computes a request's fee calculation details from the request and the case file's loss event
    /// type.
    /// </summary>
    [Inject]
    private IFeeRateService FeeRateService { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // Returning here leaves the options empty and _feesLoaded false, so the spinner stays.
        // UpdateFeeCalculationDetails is also never called, so DisableSubmit keeps whatever value
        // the modal gave it.
        if (Model == null || CaseFile == null)
        {
            return;
        }

        // Keeps only the requests that no approval card on the case file points to. For example,
        // with requests A, B and C and one approval pointing to B, the options are A and C.
        _feeLocalAssessorOptions = CaseFile
            .FeeLocalAssessorCaseCards
            .Where(x => CaseFile.FeeLocalAssessorApprovalCaseCards
                .All(y => y.FeeLocalAssessorCaseCardId != x.CaseCardId))
            .ToList();

        // In a Delete operation, make sure that the original CaseCard is present in the list of selectable CaseCards 
        if (EditMode == FormMode.Delete)
        {
            // The request linked to the model being deleted was filtered out above, so it is added
            // back here for the selector to show it. Single throws if that id matches none or more
            // than one of the case file's requests.
            if (Model.FeeLocalAssessorCaseCardId.HasValue)
            {
                _feeLocalAssessorOptions.Add(CaseFile
                    .FeeLocalAssessorCaseCards
                    .Single(x => x.CaseCardId == Model.FeeLocalAssessorCaseCardId));
            }
        }
        
        // One awaited service call per option, run one after another. Both dictionaries are keyed
        // by the option's CaseCardId, so a repeated id overwrites the earlier entry.
        foreach (var feeLocalAssessorOption in _feeLocalAssessorOptions)
        {
            _assessmentDatePerFeeAssessor[feeLocalAssessorOption.CaseCardId] =
                feeLocalAssessorOption.AssessmentDate;
            _feeCalculationDetailsPerFeeAssessor[feeLocalAssessorOption.CaseCardId] =
                await FeeRateService.GetLocalAssessorFeeCalculationDetails(feeLocalAssessorOption, CaseFile.LossEventType);
        }

        // Set before recalculating, so the next render shows the amount and details table instead
        // of the spinner.
        _feesLoaded = true;
        UpdateFeeCalculationDetails();
    }

    /// <summary>
    /// Chooses the placeholder text depending on whether any request is selectable.
    /// </summary>
    private string FeeLocalAssessorPlaceholder =>
        _feeLocalAssessorOptions.IsNullOrEmpty() ? "Ingen valgbare godtgørelsesanmodninger" : "Vælg godtgørelse for taksation";

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor can diff renders. The loaded, not-loaded and
    /// warning branches each use their own number ranges.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Model != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column gap-3");

            builder.OpenComponent<SytenexInputSelect<FeeLocalAssessorCaseCardModel, Guid?>>(2);
            builder.AddComponentParameter(3, "class", "col-12");
            builder.AddComponentParameter(4, "ValueSelector", new Func<FeeLocalAssessorCaseCardModel, Guid?>(x => x.CaseCardId));
            builder.AddComponentParameter(5, "Label", "Godtgørelsesanmodning for taksation");
            builder.AddComponentParameter(6, "AllOptions", (IEnumerable<FeeLocalAssessorCaseCardModel>)_feeLocalAssessorOptions);
            builder.AddComponentParameter(7, "Placeholder", FeeLocalAssessorPlaceholder);
            // The selector can be changed only when adding a new approval and at least one request
            // is selectable. An existing approval stays bound to its request.
            builder.AddComponentParameter(8, "IsReadOnly", EditMode != FormMode.AddNew || _feeLocalAssessorOptions.IsNullOrEmpty());
            // Fires after the value changes, so the recalculation reads the newly selected id from
            // the model.
            builder.AddComponentParameter(9, "OnChange", EventCallback.Factory.Create(this, UpdateFeeCalculationDetails));
            builder.AddComponentParameter(10, "Value", Model.FeeLocalAssessorCaseCardId);
            builder.AddComponentParameter(11, "ValueChanged",
                EventCallback.Factory.Create<Guid?>(this, value => Model.FeeLocalAssessorCaseCardId = value));
            builder.AddComponentParameter(12, "ValueExpression",
                (Expression<Func<Guid?>>)(() => Model.FeeLocalAssessorCaseCardId));
            // Each option shows its header and its assessment date. AssessmentDate.Value throws if
            // an option has no date.
            builder.AddAttribute(13, "ItemTemplate", (RenderFragment<FeeLocalAssessorCaseCardModel>)(context => itemBuilder =>
            {
                itemBuilder.AddContent(14, context.CaseCardHeader);
                itemBuilder.AddContent(15, " med dato ");
                itemBuilder.AddContent(16, context.AssessmentDate.Value.ToSytenexDate());
            }));
            builder.CloseComponent();

            if (_feesLoaded)
            {
                builder.OpenComponent<SytenexDisplayField>(17);
                builder.AddComponentParameter(18, "Label", "Beløb");
                builder.AddComponentParameter(19, "class", "col-6");
                builder.AddAttribute(20, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenComponent<SytenexDecimal>(21);
                    // The model's Amount, shown as 0 when it is null.
                    contentBuilder.AddComponentParameter(22, "Decimal", Model?.Amount ?? 0);
                    contentBuilder.CloseComponent();
                    contentBuilder.AddContent(23, " kr.");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(24, "\r\n            ");
                builder.OpenComponent<FeeCalculationDetailsTable>(25);
                builder.AddComponentParameter(26, "FeeCalculationDetails", _feeCalculationDetails);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SytenexSpinner>(27);
                builder.CloseComponent();
            }

            // Only true and false are offered. The selector maps null to an empty label, true to
            // approve and false to reject. Changing the status recalculates, because approval
            // decides whether stored or freshly calculated figures are used.
            builder.OpenComponent<SytenexInputRadioGroup<bool?>>(28);
            builder.AddComponentParameter(29, "class", "col-4");
            builder.AddComponentParameter(30, "Values", (IList<bool?>)new List<bool?> { true, false });
            builder.AddComponentParameter(31, "DisplayNameSelector",
                new Func<bool?, string>(x => x == null ? "" : (x == true ? "Godkend" : "Afvis")));
            builder.AddComponentParameter(32, "Label", "Status");
            builder.AddComponentParameter(33, "OnChange", EventCallback.Factory.Create(this, UpdateFeeCalculationDetails));
            builder.AddComponentParameter(34, "Value", Model.IsApproved);
            builder.AddComponentParameter(35, "ValueChanged",
                EventCallback.Factory.Create<bool?>(this, value => Model.IsApproved = value));
            builder.AddComponentParameter(36, "ValueExpression", (Expression<Func<bool?>>)(() => Model.IsApproved));
            builder.CloseComponent();
            builder.AddMarkupContent(37, "\r\n        ");

            builder.OpenComponent<SytenexInputTextArea>(38);
            builder.AddComponentParameter(39, "Label", "Kommentar");
            builder.AddComponentParameter(40, "Value", Model.Comment);
            builder.AddComponentParameter(41, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => Model.Comment = value));
            builder.AddComponentParameter(42, "ValueExpression", (Expression<Func<string>>)(() => Model.Comment));
            builder.CloseComponent();

            // Shown only when submit is disabled and a request is chosen, which means at least one
            // rate was found missing.
            if (EditModal.DisableSubmit && _feeLocalAssessorOptionChosen)
            {
                builder.OpenComponent<SytenexWarningBand>(43);
                builder.AddAttribute(44, "ChildContent", (RenderFragment)(warningBuilder =>
                {
                    warningBuilder.AddMarkupContent(45, "<b>Der mangler en eller flere godtgørelses&shy;satser til denne anmodning og godkendelsen kan derfor ikke gemmes.</b><br>\r\n                ");
                    warningBuilder.OpenElement(46, "b");
                    // `!= true` also covers null. The first list gets the mb-0 class only when the
                    // transport list will not follow it, so whichever list is last has no bottom
                    // margin.
                    if (_assessmentRateAvailable != true)
                    {
                        warningBuilder.OpenElement(47, "ul");
                        warningBuilder.AddAttribute(48, "class", _transportRateAvailable == true ? "mb-0" : "");
                        warningBuilder.OpenElement(49, "li");
                        warningBuilder.AddMarkupContent(50, "Hændelsestype: ");
                        warningBuilder.AddContent(51, CaseFile.LossEventType.GetDisplayName());
                        warningBuilder.CloseElement();
                        warningBuilder.AddMarkupContent(52, "\r\n                            ");
                        warningBuilder.OpenElement(53, "li");
                        warningBuilder.AddContent(54, "Sats: ");
                        warningBuilder.AddContent(55, FeeRateType.FeeForAppendixForLocalAssessor.GetDisplayName());
                        warningBuilder.CloseElement();
                        warningBuilder.AddMarkupContent(56, "\r\n                            ");
                        warningBuilder.OpenElement(57, "li");
                        warningBuilder.AddContent(58, "Dato: ");
                        warningBuilder.AddContent(59, _assessmentDate.GetValueOrDefault().ToSytenexDate());
                        warningBuilder.CloseElement();
                        warningBuilder.CloseElement();
                    }
                    if (_transportRateAvailable != true)
                    {
                        warningBuilder.OpenElement(60, "ul");
                        warningBuilder.AddAttribute(61, "class", "mb-0");
                        warningBuilder.OpenElement(62, "li");
                        warningBuilder.AddMarkupContent(63, "Hændelsestype: ");
                        warningBuilder.AddContent(64, CaseFile.LossEventType.GetDisplayName());
                        warningBuilder.CloseElement();
                        warningBuilder.AddMarkupContent(65, "\r\n                            ");
                        warningBuilder.OpenElement(66, "li");
                        warningBuilder.AddContent(67, "Sats: ");
                        warningBuilder.AddContent(68, FeeRateType.FeeForTravelForLocalAssessor.GetDisplayName());
                        warningBuilder.CloseElement();
                        warningBuilder.AddMarkupContent(69, "\r\n                            ");
                        warningBuilder.OpenElement(70, "li");
                        warningBuilder.AddContent(71, "Dato: ");
                        warningBuilder.AddContent(72, _assessmentDate.GetValueOrDefault().ToSytenexDate());
                        warningBuilder.CloseElement();
                        warningBuilder.CloseElement();
                    }
                    warningBuilder.CloseElement();
                    warningBuilder.AddMarkupContent(73, "\r\n                ");
                    warningBuilder.AddMarkupContent(74, "<b>Tilpas satser under Administration | Godt&shy;gørelses&shy;satser.</b>");
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }

    /// <summary>
    /// Runs after initialization and on each change of request or status.
    /// </summary>
    private void UpdateFeeCalculationDetails()
    {
        // With no request chosen, the rate flags below keep their previous values, and the submit
        // state is derived from those values.
        _feeLocalAssessorOptionChosen = Model.FeeLocalAssessorCaseCardId != null;
        if (_feeLocalAssessorOptionChosen)
        {
            _assessmentDate = _assessmentDatePerFeeAssessor.GetValueOrDefault(Model.FeeLocalAssessorCaseCardId!.Value);
            // An approved approval that already exists rebuilds its details from the values stored
            // on the model, so the saved figures are shown rather than the current rates.
            if (Model.IsApproved == true && EditMode != FormMode.AddNew)
            {
                _feeCalculationDetails =
                    LocalAssessorFeeCalculationDetails.CreateFromFeeLocalAssessorApprovalModel(Model);
            }
            else
            {
                // Otherwise the precomputed details for the chosen request are copied into the
                // model's hours, kilometers, expenses and rates. The indexer throws if the id is
                // not among the loaded options.
                _feeCalculationDetails = _feeCalculationDetailsPerFeeAssessor[Model.FeeLocalAssessorCaseCardId!.Value];
                Model.HoursSpent = _feeCalculationDetails.HoursSpent;
                Model.KilometersDriven = _feeCalculationDetails.KilometersDriven;
                Model.Expenses = _feeCalculationDetails.Expenses;
                Model.FeePerKilometer = _feeCalculationDetails.FeePerKilometer;
                Model.FeePerHour = _feeCalculationDetails.FeePerHour;
            }

            // A rate counts as available when its value is non-null, even if that value is zero.
            _assessmentRateAvailable = _feeCalculationDetails.FeePerHour != null;
            _transportRateAvailable = _feeCalculationDetails.FeePerKilometer != null;
        }

        // Submit is enabled only when both flags are true, so null (nothing evaluated yet)
        // disables it. For example, a request with an hourly rate but no per-kilometer rate
        // disables submit and shows only the transport list in the warning.
        if (_assessmentRateAvailable is true && _transportRateAvailable is true)
        {
            EditModal.DisableSubmit = false;
        }
        else
        {
            EditModal.DisableSubmit = true;
        }

        // Needed because the modal does not re-render on its own after DisableSubmit changes.
        EditModal.RefreshState();
    }

    /// <summary>
    /// Null until a chosen request has been evaluated. After that they hold the results for the
    /// most recently evaluated request.
    /// </summary>
    private bool? _assessmentRateAvailable;
    private bool? _transportRateAvailable;
    private DateTimeOffset? _assessmentDate;
    private bool _feeLocalAssessorOptionChosen;
    /// <summary>
    /// Null until a request is chosen. In that case the details table is given null.
    /// </summary>
    private LocalAssessorFeeCalculationDetails _feeCalculationDetails;
    /// <summary>
    /// False until every option's details have been fetched.
    /// </summary>
    private bool _feesLoaded;
    private IList<FeeLocalAssessorCaseCardModel> _feeLocalAssessorOptions = new List<FeeLocalAssessorCaseCardModel>();
    /// <summary>
    /// Both are keyed by the request's CaseCardId and filled once in OnInitializedAsync. The
    /// recalculation then reads them without calling the service again.
    /// </summary>
    private readonly Dictionary<Guid, DateTimeOffset?> _assessmentDatePerFeeAssessor = new();
    private readonly Dictionary<Guid, LocalAssessorFeeCalculationDetails> _feeCalculationDetailsPerFeeAssessor = new();
}
