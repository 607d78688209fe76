/*
 * Renders a collapsible Bootstrap accordion that lists a case card's checklist items, each with a
 * checkbox and a button that marks it not relevant or includes it again. OnInitializedAsync loads
 * the items for the given case file and case card into _caseCardChecklist, and BuildRenderTree,
 * AllChecked and CheckStatus all read that list. Each click changes the item's State in the list
 * and then sends the item to the check item service. The event callback then re-renders the
 * component, so the header count and styling show the change.
 */
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Services;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.Shared;

public class Checklist : ComponentBase
{
    /// <summary>
    /// CSS isolation scope attribute. It is added to every rendered element and written inline in
    /// the markup strings, so the component's scoped styles match them.
    /// </summary>
    private const string ScopeId = "b-ouhovgvxj4";

    [Parameter] public CaseCardModel CaseCard { get; set; }
    [Parameter] public Guid CaseFileId { get; set; }

    [Inject] private ICaseCardCheckItemService CaseCardCheckItemService { get; set; }

    /// <summary>
    /// Starts empty rather than null. The first render can run before the awaited load finishes,
    /// and an empty list sends it to the early return instead of failing.
    /// </summary>
    private IList<CaseCardCheckItemModel> _caseCardChecklist = new List<CaseCardCheckItemModel>();
    /// <summary>
    /// True only when there is at least one item and every item is Checked or NotApplicable. Any()
    /// is needed because All is true on an empty list.
    /// </summary>
    private bool AllChecked => _caseCardChecklist.Any() && _caseCardChecklist.All(x =>
        x.State == CheckItemEnum.Checked || x.State == CheckItemEnum.NotApplicable);

    private string _id = "";

    protected override async Task OnInitializedAsync()
    {
        // Per-card id prefix. The collapse target is this value plus "child", so two checklists on
        // one page toggle separately as long as their card ids differ.
        _id = "checklist_" + CaseCard?.CaseCardId;
        _caseCardChecklist = await CaseCardCheckItemService.GetByCaseCardId(CaseFileId, CaseCard.CaseCardId);

        await base.OnInitializedAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no items nothing is rendered at all, not even the header.
        if (_caseCardChecklist.Count == 0)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "accordion pb-3 px-3 pt-3");
        builder.AddAttribute(2, "id", _id);
        builder.AddAttribute(3, ScopeId);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "accordion-item");
        builder.AddAttribute(6, ScopeId);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "accordion-header");
        builder.AddAttribute(9, "aria-label", _id);
        builder.AddAttribute(10, ScopeId);

        builder.OpenElement(11, "button");
        // Concatenating null adds nothing but the surrounding spaces, so the all-checked class
        // appears only when AllChecked holds.
        builder.AddAttribute(12, "class", "accordion-button checklist-accordion " + (AllChecked ? "all-checked" : null) + " nested-accordion-btn collapsed");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "data-bs-toggle", "collapse");
        // Bootstrap's collapse plugin reads these data-bs attributes to show and hide the element
        // whose id is _id plus "child".
        builder.AddAttribute(15, "data-bs-target", "#" + _id + "child");
        builder.AddAttribute(16, "aria-expanded", "false");
        builder.AddAttribute(17, "aria-controls", _id + "child");
        builder.AddAttribute(18, ScopeId);
        builder.AddMarkupContent(19, "<h6 class=\"mb-0 panel-space fw-bold\" b-ouhovgvxj4>\r\n                        Tjekliste\r\n                    </h6>\r\n                    ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "flex-fill d-flex justify-content-end checklist-status mx-2");
        builder.AddAttribute(22, ScopeId);
        builder.AddContent(23, CheckStatus());
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(24, "\r\n            ");

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "id", _id + "child");
        builder.AddAttribute(27, "class", "accordion-collapse collapse");
        builder.AddAttribute(28, "aria-labelledby", _id);
        builder.AddAttribute(29, "data-bs-parent", "#" + _id);
        builder.AddAttribute(30, ScopeId);

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "accordion-body d-flex flex-column py-0");
        builder.AddAttribute(33, ScopeId);

        // Items are sorted by SortPriority through NullLastComparer. Items with equal priority
        // fall back to alphabetical order by Text.
        var orderedItems = _caseCardChecklist
            .OrderBy(x => x.SortPriority, new NullLastComparer())
            .ThenBy(x => x.Text);

        foreach (var item in orderedItems)
        {
            var isNotApplicable = item.State == CheckItemEnum.NotApplicable;

            // Sequence numbers repeat for each item, as Blazor expects for loop output. The two
            // branches below use distinct numbers, so when an item switches branch it is diffed as
            // different content.
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "d-flex justify-content-between flex-row check-item border-bottom px-2 py-3");
            builder.AddAttribute(36, ScopeId);

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "form-check mb-0");
            builder.AddAttribute(39, ScopeId);

            builder.OpenElement(40, "input");
            builder.AddAttribute(41, "class", "form-check-input ");
            // The checkbox of a NotApplicable item is disabled, so Toggle is reached only from
            // Checked or Unchecked items.
            builder.AddAttribute(42, "disabled", isNotApplicable);
            builder.AddAttribute(43, "type", "checkbox");
            builder.AddAttribute(44, "id", item.ItemId);
            builder.AddAttribute(45, "checked", item.State == CheckItemEnum.Checked);
            // Each lambda captures its own foreach variable, so the callback updates the item it
            // was rendered for. Passing this as receiver makes the component re-render after the
            // handler completes.
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(item)));
            builder.AddAttribute(47, ScopeId);
            builder.CloseElement();

            builder.AddMarkupContent(48, "\r\n                                ");

            builder.OpenElement(49, "label");
            builder.AddAttribute(50, "class", "form-check-label " + (isNotApplicable ? "text-decoration-line-through" : ""));
            builder.AddAttribute(51, "for", item.ItemId);
            builder.AddAttribute(52, ScopeId);
            builder.AddContent(53, item.Text);
            builder.CloseElement();

            builder.CloseElement();

            // NotApplicable items offer "Inkludér", which resets them to Unchecked. All others
            // offer "Ej relevant", which marks them NotApplicable whether or not they are checked.
            if (isNotApplicable)
            {
                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "flex-column-reverse d-flex justify-content-end align-items-end");
                builder.AddAttribute(56, ScopeId);
                builder.OpenElement(57, "button");
                builder.AddAttribute(58, "type", "button");
                builder.AddAttribute(59, "class", "btn btn-link text-nowrap py-0 border-0 btn-sm");
                builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateState(item, CheckItemEnum.Unchecked)));
                builder.AddAttribute(61, ScopeId);
                builder.AddMarkupContent(62, "Inkludér");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "flex-column-reverse d-flex justify-content-end align-items-end");
                builder.AddAttribute(65, ScopeId);
                builder.OpenElement(66, "button");
                builder.AddAttribute(67, "type", "button");
                builder.AddAttribute(68, "class", "btn btn-link text-nowrap py-0 border-0 btn-sm");
                builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateState(item, CheckItemEnum.NotApplicable)));
                builder.AddAttribute(70, ScopeId);
                builder.AddContent(71, "Ej relevant");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task Toggle(CaseCardCheckItemModel item)
    {
        // Any state other than Unchecked becomes Unchecked, so Checked flips to Unchecked and
        // Unchecked flips to Checked.
        var newState = item.State == CheckItemEnum.Unchecked ? CheckItemEnum.Checked : CheckItemEnum.Unchecked;
        await UpdateState(item, newState);
    }

    private async Task UpdateState(CaseCardCheckItemModel item, CheckItemEnum newState)
    {
        // The in-memory item changes before the service call, so the list read by the next render
        // already holds the new state.
        item.State = newState;
        await CaseCardCheckItemService.UpdateCaseCardCheckItemModel(item);
    }

    private string CheckStatus()
    {
        var totalItems = _caseCardChecklist.Count;
        // NotApplicable items count as filled in. For example, 2 Checked, 1 NotApplicable and 2
        // Unchecked give "3 ud af 5 udfyldt".
        var checkedItems = _caseCardChecklist.Count(x => x.State != CheckItemEnum.Unchecked);

        return $"{checkedItems} ud af {totalItems} udfyldt";
    }
}
