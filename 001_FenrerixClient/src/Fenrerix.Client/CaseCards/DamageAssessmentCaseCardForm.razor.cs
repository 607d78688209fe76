/*
 * Renders the edit form for a damage assessment case card. A header row holds the damaged-object
 * selector, the inspection date, and the VAT and status radio groups, and an editable item grid
 * sits below it. On initialization the form finds the damaged objects that have no assessment yet,
 * builds the grid for the current selection, and decides from the hearing and approval cards
 * whether the status toggle is locked. UpdateGrid runs both at start-up and when the selection
 * changes: it resolves the selected object, loads the expense categories for its damage type, and
 * rebuilds the columns and rows.
 */
using GridTable;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.GridTable;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Fenrerix.Client.CaseCards;

public class DamageAssessmentCaseCardForm : CaseCardForm<DamageAssessmentCaseCardModel>
{
    [Inject] IExpenseCategoryService _expenseCategoryService { get; set; }

    public IList<IEditGridColumn<DamageAssessmentItemModel>> Columns { get; set; } = [];

    public IList<DamageAssessmentItemModel> Rows { get; set; } = [];

    public IList<string> Categories { get; set; } = [];

    /// <summary>
    /// Every damaged-object card in the case file, so UpdateGrid can resolve the selected id even
    /// when that object is missing from the selector's options.
    /// </summary>
    private IList<DamagedObjectCaseCardModel> _allDamagedObjects;

    /// <summary>
    /// Set by UpdateGrid, and null when nothing is selected or the id matches no card. A null value
    /// makes GetColumns yield no columns.
    /// </summary>
    private DamagedObjectCaseCardModel DamagedObject;

    /// <summary>
    /// True only for the three building damage types. It swaps the unit and materials columns in
    /// for the acquisition-year column.
    /// </summary>
    private bool IsBuildingAssessment;

    /// <summary>
    /// Options for the selector: the damaged objects that no assessment card references yet.
    /// </summary>
    private IList<DamagedObjectCaseCardModel> _uncoveredDamagedObjects;

    /// <summary>
    /// A render that happens while UpdateGrid is awaiting the category service sees this as false
    /// and leaves out the grid and validation summary.
    /// </summary>
    public bool _showGrid;

    /// <summary>
    /// Computed once in OnInitializedAsync from the approval cards. When true, the status group
    /// becomes read-only.
    /// </summary>
    public bool CompletionToggleDisabled { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered until the base form has supplied a Model.
        if (Model == null) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column gap-2");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row");

        // The object can only be picked when adding a new card that is not completed. OnChange
        // rebuilds the grid for the new choice.
        builder.OpenComponent<SytenexInputSelect<DamagedObjectCaseCardModel, Guid?>>(4);
        builder.AddComponentParameter(5, "class", "col-5");
        builder.AddComponentParameter(6, "ValueSelector", new Func<DamagedObjectCaseCardModel, Guid?>(x => x.CaseCardId));
        builder.AddComponentParameter(7, "Label", "Skade");
        builder.AddComponentParameter(8, "AllOptions", (IEnumerable<DamagedObjectCaseCardModel>)_uncoveredDamagedObjects);
        builder.AddComponentParameter(9, "OnChange", EventCallback.Factory.Create(this, new Func<Task>(UpdateGrid)));
        builder.AddComponentParameter(10, "Placeholder", "Vælg skade");
        builder.AddComponentParameter(11, "IsReadOnly", EditMode != FormMode.AddNew || Model.IsCompleted.GetValueOrDefault());
        builder.AddComponentParameter(12, "Value", Model.DamagedObjectCaseCardId);
        // UpdateGrid reads Model.DamagedObjectCaseCardId, so the grid follows whatever value is
        // written here.
        builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => Model.DamagedObjectCaseCardId = value));
        builder.AddComponentParameter(14, "ValueExpression", (Expression<Func<Guid?>>)(() => Model.DamagedObjectCaseCardId));
        builder.AddAttribute(15, "ItemTemplate", (RenderFragment<DamagedObjectCaseCardModel>)(item => itemBuilder => itemBuilder.AddContent(16, item.Title)));
        builder.CloseComponent();

        builder.OpenComponent<SytenexInputDate<DateTimeOffset?>>(17);
        builder.AddComponentParameter(18, "class", "col-3");
        builder.AddComponentParameter(19, "Label", "Besigtigelsesdato");
        builder.AddComponentParameter(20, "IsReadOnly", Model.IsCompleted.GetValueOrDefault());
        builder.AddComponentParameter(21, "Value", Model.InspectionDate);
        builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<DateTimeOffset?>(this, value => Model.InspectionDate = value));
        builder.AddComponentParameter(23, "ValueExpression", (Expression<Func<DateTimeOffset?>>)(() => Model.InspectionDate));
        builder.CloseComponent();

        builder.OpenComponent<SytenexInputRadioGroup<bool?>>(24);
        builder.AddComponentParameter(25, "class", "col-2");
        builder.AddComponentParameter(26, "Values", (IList<bool?>)new List<bool?> { true, false });
        // Only true and false are offered, so the null text shows only before a choice is made.
        builder.AddComponentParameter(27, "DisplayNameSelector", new Func<bool?, string>(x => x.HasValue ? (x.Value ? "Inklusive" : "Eksklusive") : "Vælg"));
        builder.AddComponentParameter(28, "Label", "Moms");
        builder.AddComponentParameter(29, "IsReadOnly", Model.IsCompleted.GetValueOrDefault());
        builder.AddComponentParameter(30, "Value", Model.VatIncluded);
        builder.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<bool?>(this, value => Model.VatIncluded = value));
        builder.AddComponentParameter(32, "ValueExpression", (Expression<Func<bool?>>)(() => Model.VatIncluded));
        builder.CloseComponent();

        builder.OpenComponent<SytenexInputRadioGroup<bool?>>(33);
        builder.AddComponentParameter(34, "class", "col-2");
        builder.AddComponentParameter(35, "Values", (IList<bool?>)new List<bool?> { true, false });
        builder.AddComponentParameter(36, "DisplayNameSelector", new Func<bool?, string>(x => x.HasValue ? (x.Value ? "Færdig" : "Kladde") : ""));
        builder.AddComponentParameter(37, "Label", "Status");
        // This group is not tied to IsCompleted, so a completed card can be switched back to draft
        // unless an approval has locked it.
        builder.AddComponentParameter(38, "IsReadOnly", CompletionToggleDisabled);
        builder.AddComponentParameter(39, "Value", Model.IsCompleted);
        builder.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<bool?>(this, value => Model.IsCompleted = value));
        builder.AddComponentParameter(41, "ValueExpression", (Expression<Func<bool?>>)(() => Model.IsCompleted));
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "row");

        if (_showGrid)
        {
            builder.OpenComponent<EditGrid<DamageAssessmentItemModel>>(44);
            builder.AddComponentParameter(45, "Columns", Columns);
            builder.AddComponentParameter(46, "Rows", Rows);
            // Each row decides for itself, through IsDeletable, whether the grid lets it be
            // removed.
            builder.AddComponentParameter(47, "RowIsDeletable", new Func<DamageAssessmentItemModel, bool>(item => item.IsDeletable()));
            builder.AddComponentParameter(48, "IsReadOnly", Model.IsCompleted.GetValueOrDefault());
            builder.CloseComponent();

            builder.OpenComponent<ValidationSummary>(49);
            builder.CloseComponent();
        }

        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // Kept so that UpdateGrid can look up the selected object among all cards, not just the
        // uncovered ones.
        _allDamagedObjects = CaseFile.DamagedObjectCaseCards;

        // Keeps the objects that no assessment card points to. For example, with objects A, B and
        // C and one assessment on B, the result is A and C.
        _uncoveredDamagedObjects = CaseFile.DamagedObjectCaseCards
            .Where(x => CaseFile.DamageAssessmentCaseCards
                .All(y => y.DamagedObjectCaseCardId != x.CaseCardId))
            .ToList();

        // Must run before the Add below, because it is what sets DamagedObject from the model's
        // id.
        await UpdateGrid();

        // When editing, this card's own assessment covers its object, so the filter above removed
        // it. Adding it back lets the read-only selector show the current value.
        if(EditMode != FormMode.AddNew)
        {
            _uncoveredDamagedObjects.Add(DamagedObject);
        }

        // The hearing card that belongs to this assessment, or null if there is none.
        var injuredPartyHearing = CaseFile.InjuredPartyAssessmentHearingCaseCards.FirstOrDefault(x => x.DamageAssessmentCaseCardId == Model?.CaseCardId);

        var hearingIsApproved = CaseFile.InjuredPartyAssessmentHearingApprovalCaseCards.FirstOrDefault(x => x.InjuredPartyAssessmentHearingCaseCardId == injuredPartyHearing?.CaseCardId)?.IsApproved
            ?? false;

        // Items count as locked once either the injured-party hearing is approved or a caseworker
        // approval is approved. SingleOrDefault throws if two caseworker approvals reference this
        // assessment.
        var injuredPartyItemsAreNotLocked = hearingIsApproved
            || (CaseFile.CaseWorkerAssessmentApprovalCaseCards.SingleOrDefault(x => x.DamageAssessmentCaseCardId == Model?.CaseCardId)?.IsApproved
            ?? false);

        // Either approval makes the status toggle read-only.
        CompletionToggleDisabled = injuredPartyItemsAreNotLocked;
    }

    private async Task UpdateGrid()
    {
        _showGrid = false;

        // A null id or an unknown id leaves DamagedObject null. A duplicate CaseCardId makes
        // SingleOrDefault throw.
        DamagedObject = _allDamagedObjects.SingleOrDefault(x => x.CaseCardId == Model.DamagedObjectCaseCardId);

        // Any other damage type, or no selection, counts as a non-building assessment.
        IsBuildingAssessment = DamagedObject?.DamageType is DamageType.Building or DamageType.BuildingOwnerBuilding or DamageType.FacilityBuilding;

        // The category service is only called when an object is selected. Categories are limited
        // to those whose damage type matches the selected object.
        Categories = DamagedObject == null ? [] : (await _expenseCategoryService.GetExpenseCategoriesAsync())
            .Where(x => x.DamageType == DamagedObject.DamageType)
            .Select(x => x.ExpenseCategoryName)
            .ToList();

        // Materialized so that the lazy iterator runs once, against the DamagedObject and
        // Categories values that were just set.
        Columns = GetColumns().ToList();

        // Rows refers to the model's own item list, so edits and deletions in the grid land
        // directly in Model.DamageAssessmentItems.
        Rows = Model.DamageAssessmentItems;

        _showGrid = true;
    }

    /// <summary>
    /// Column order matters for the layout. Building assessments get nine columns and all other
    /// types get eight; the difference is unit and materials versus acquisition year.
    /// </summary>
    private IEnumerable<IEditGridColumn<DamageAssessmentItemModel>> GetColumns()
    {
        if (DamagedObject == null) yield break;

        // A cleared description is stored as an empty string, not null.
        yield return new EditGridTextInputColumn<DamageAssessmentItemModel>(
            "Beskrivelse",
            item => item.Description,
            (item, s) => item.Description = s ?? "",
            "col-2");

        // The choices come from the category list loaded for the selected damage type; a cleared
        // value is stored as an empty string.
        yield return new EditGridSelectionColumn<DamageAssessmentItemModel>(
            "Kategori",
            item => item.Category,
            (item, value) => item.Category = value ?? "",
            Categories,
            "col-2");

        yield return new EditGridDecimalInputColumn<DamageAssessmentItemModel>(
            "Antal",
            item => item.Quantity,
            (item, value) => item.Quantity = value,
            "col-1");

        if (IsBuildingAssessment) yield return new EditGridTextInputColumn<DamageAssessmentItemModel>(
            "Enhed",
            item => item.Unit,
            (item, value) => item.Unit = value,
            "col");

        // A cleared unit price becomes zero, because the model property does not accept null.
        yield return new EditGridDecimalInputColumn<DamageAssessmentItemModel>(
            "Pris/styk",
            item => item.UnitAquisitionCost,
            (item, value) => item.UnitAquisitionCost = value.GetValueOrDefault(),
            "col-2");

        // Display-only column; the model computes this total, and N2 shows it with two decimals.
        yield return new EditGridDisplayColumn<DamageAssessmentItemModel>(
            "Nyværdi i alt",
            item => item.ItemAquisitionCost,
            "N2",
            "col-2");

        if (IsBuildingAssessment) yield return new EditGridDecimalInputColumn<DamageAssessmentItemModel>(
            "Heraf materialer",
            item => item.MaterialsCost,
            (item, value) => item.MaterialsCost = value,
            "col-2");

        if (!IsBuildingAssessment) yield return new EditGridYearInputColumn<DamageAssessmentItemModel>(
            "Anskaffet år",
            item => item.AquisitionYear,
            (item, value) => item.AquisitionYear = value,
            "col");

        // The soft hyphen lets the long header break inside the word when the column is narrow.
        yield return new EditGridDecimalInputColumn<DamageAssessmentItemModel>(
            "Værdi\u00ADforringelse %",
            item => item.RelativeDepreciation,
            (item, value) => item.RelativeDepreciation = value,
            "col");

        // The model computes the loss value, which is read-only and formatted with two decimals.
        yield return new EditGridDisplayColumn<DamageAssessmentItemModel>(
            "Skades\u00ADopgørelse",
            item => item.ItemLoss,
            "N2",
            "col-2");
    }
}
