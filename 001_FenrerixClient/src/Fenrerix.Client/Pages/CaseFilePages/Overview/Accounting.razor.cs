/*
 * Renders a card with a case file's accounting overview: a table of assessed, used and remaining
 * amounts for losses, deductible and reimbursement. The parent supplies the figures through
 * AccountingOverview, along with the closed flag and the disclaimer flag; while AccountingOverview
 * is null a spinner takes the table's place. Two pieces of local state steer the output.
 * _showDetails, flipped by the header button, adds per-damage-type sections with collapsible
 * assessment, category and damaged-object rows. _showFullAccounting is bound to a switch shown
 * only to certain case-file roles; flipping it clears the data and asks the parent, through
 * ChangeAccountingOverview, for a new overview that matches the chosen view.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Shared;

namespace Fenrerix.Client.Pages.CaseFilePages.Overview;
[Layout(typeof(CaseFileLayout))]
public class Accounting : ComponentBase
{
    /// <summary>
    /// Controls whether the per-damage-type sections are rendered at all. It starts false, so the
    /// first render shows only the header row and the totals, and ToggleDetails flips it on each
    /// click of the header button.
    /// </summary>
    private bool _showDetails = false;
    /// <summary>
    /// Two-way bound to the role-restricted switch and read by SwitchAccountingView when it asks
    /// the parent for new data. It starts true, so the first request a toggle produces carries
    /// whatever value the switch has just stored.
    /// </summary>
    private bool _showFullAccounting = true;

    /// <summary>
    /// Null means the figures are not available yet, or are being reloaded after
    /// SwitchAccountingView cleared them; in that state the spinner is rendered in place of the
    /// table, and no property of this object is read.
    /// </summary>
    [Parameter] public AccountingOverviewInfo? AccountingOverview { get; set; }
    /// <summary>
    /// Nullable: both null and false count as an open case. Only true blanks the remaining cells of
    /// assessments, categories and damaged objects, and adds the closed-case note beside the
    /// heading.
    /// </summary>
    [Parameter] public bool? CaseClosed { get; set; }
    [Parameter] public bool ShowAccountingDisclaimer { get; set; }

    /// <summary>
    /// Called with the new switch value after the local overview has been cleared; the parent is
    /// expected to respond by passing a fresh AccountingOverview, otherwise the spinner stays.
    /// </summary>
    [Parameter] public required EventCallback<bool> ChangeAccountingOverview { get; set; }

    /// <summary>
    /// Builds the whole card in one pass, nesting each element between an Open call and its
    /// matching Close call. Each call carries a fixed sequence number tied to its position in this
    /// method, and the numbers inside loops repeat on every pass, which is what lets the diff match
    /// frames between renders. A new call needs its own unused number, and every Open must keep its
    /// Close in the same branch, or the tree becomes unbalanced.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Outer card, then the card body; both are closed by the last two Close calls at the end
        // of the method, after every branch has run.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "card");
        __builder.AddAttribute(2, "b-wdayv5yaog");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "card-body");
        __builder.AddAttribute(5, "b-wdayv5yaog");
        // Header strip: the title with its closed-case note on the left, and the role-restricted
        // switch on the right.
        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "border-bottom d-flex justify-content-between align-items-center");
        __builder.AddAttribute(8, "b-wdayv5yaog");
        __builder.OpenElement(9, "h6");
        __builder.AddAttribute(10, "class", "overview-card-title fw-bold");
        __builder.AddAttribute(11, "b-wdayv5yaog");
        __builder.AddMarkupContent(12, "Økonomi ");
        __builder.OpenElement(13, "span");
        __builder.AddAttribute(14, "class", "text-muted small");
        __builder.AddAttribute(15, "b-wdayv5yaog");
        // The note text is chosen before it is added, so exactly one content frame sits at
        // sequence 16 whether the text is empty or not.
        RenderTreeBuilder contentBuilder = __builder;
        int sequence = 16;
        string closedText;
        // Null and false both give an empty note, so a case whose closed state is unknown is
        // presented as open.
        if (!CaseClosed.HasValue || !CaseClosed.Value)
        {
            closedText = "";
        }
        else
        {
            closedText = "(Sagen er lukket og resterende erstatning er derfor 0 kr.)";
        }
        contentBuilder.AddContent(sequence, closedText);
        // Closes the span, then the h6, leaving the header flex container open for the switch.
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(17, "\r\n            \r\n            ");
        // Wraps the switch in an authorization view so that it is rendered only for the listed
        // case-file roles; other users see the header without it.
        __builder.OpenComponent<CaseFileAuthorizeView>(18);
        // The four role values are combined with bitwise OR into one value, cast to the nullable
        // role type the parameter expects.
        __builder.AddComponentParameter(19, "CaseFileRoles", (object?)((System.Nullable<global::Fenrerix.Domain.Core.CaseFileRole>)(global::Fenrerix.Domain.Core.CaseFileRole.Caseworker | global::Fenrerix.Domain.Core.CaseFileRole.Administrator | global::Fenrerix.Domain.Core.CaseFileRole.LocalAssessor | global::Fenrerix.Domain.Core.CaseFileRole.SuperVisor)));
        __builder.AddAttribute(20, "ChildContent", (RenderFragment)(__builder2 =>
        {
            // The switch is configured as negated, and its extra change callback triggers
            // SwitchAccountingView in addition to the ordinary two-way binding below.
            __builder2.OpenComponent<SytenexInputCheckbox>(21);
            __builder2.AddComponentParameter(22, "Negated", (object?)true);
            __builder2.AddComponentParameter(23, "ExtraValueChangedCallback", (object?)EventCallback.Factory.Create<bool?>(this, SwitchAccountingView));
            __builder2.AddComponentParameter(24, "Label", (object?)"Vis skadelidtes overblik");
            __builder2.AddComponentParameter(25, "AdditionalAttributes", (object?)new Dictionary<string, object>(new[] { new KeyValuePair<string, object>("class", "form-switch form-check-reverse") }));
            // Value, ValueChanged and ValueExpression together form the two-way binding:
            // ValueChanged writes the new value back into _showFullAccounting, and ValueExpression
            // identifies that field to the input.
            __builder2.AddComponentParameter(26, "Value", (object?)_showFullAccounting);
            __builder2.AddComponentParameter(27, "ValueChanged", (object?)EventCallback.Factory.Create<bool>(this, __value => _showFullAccounting = __value));
            __builder2.AddComponentParameter(28, "ValueExpression", (object?)(System.Linq.Expressions.Expression<Func<bool>>)(() => _showFullAccounting));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        // Closes the header flex container; whatever follows sits below the border line.
        __builder.CloseElement();
        // The disclaimer warns that deductible rates may have changed since the case was created.
        // It is driven purely by the parameter and is shown even while the spinner is displayed.
        if (ShowAccountingDisclaimer)
        {
            __builder.OpenElement(29, "div");
            __builder.AddAttribute(30, "class", "mt-2");
            __builder.AddAttribute(31, "b-wdayv5yaog");
            __builder.OpenComponent<SytenexInfoMessage>(32);
            __builder.AddComponentParameter(33, "LessPadding", (object?)true);
            __builder.AddAttribute(34, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(35, "Vær opmærksom på, at selvrisikosatser kan være ændret siden denne sags oprettelse, og økonomioverblikket er derfor ikke nødvendigvis retvisende.");
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        // Loading state: the spinner takes the table's place. The else branch may therefore assume
        // AccountingOverview is non-null throughout.
        if (AccountingOverview is null)
        {
            __builder.OpenElement(36, "div");
            __builder.AddAttribute(37, "class", "spinner-outer");
            __builder.AddAttribute(38, "b-wdayv5yaog");
            __builder.OpenComponent<SytenexSpinner>(39);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        else
        {
            // Four columns: label, assessed, used and remaining; the column widths 4, 2, 3 and 3
            // add up to a full 12-unit row.
            __builder.OpenElement(40, "table");
            __builder.AddAttribute(41, "class", "table table-borderless table-sm small");
            __builder.AddAttribute(42, "b-wdayv5yaog");
            __builder.OpenElement(43, "thead");
            __builder.AddAttribute(44, "b-wdayv5yaog");
            __builder.OpenElement(45, "tr");
            __builder.AddAttribute(46, "b-wdayv5yaog");
            __builder.OpenElement(47, "th");
            __builder.AddAttribute(48, "class", "col-4 fw-normal align-middle");
            __builder.AddAttribute(49, "b-wdayv5yaog");
            // Toggle button for the detail sections. The click goes through an event callback
            // bound to this component, so the component re-renders after ToggleDetails has flipped
            // the flag.
            __builder.OpenElement(50, "button");
            __builder.AddAttribute(51, "class", "btn p-0");
            __builder.AddAttribute(52, "type", "button");
            __builder.AddAttribute(53, "aria-label", "Fold ud");
            __builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new System.Action(ToggleDetails)));
            __builder.AddAttribute(55, "b-wdayv5yaog");
            __builder.OpenElement(56, "i");
            // Switches between a minus-square and a plus-square icon, so the icon shows what the
            // next click will do.
            __builder.AddAttribute(57, "class", "fa-regular " + (_showDetails ? "fa-square-minus" : "fa-square-plus"));
            __builder.AddAttribute(58, "b-wdayv5yaog");
            __builder.CloseElement();
            __builder.AddMarkupContent(59, "\r\n                            ");
            __builder.OpenElement(60, "i");
            __builder.AddAttribute(61, "class", "small ps-3");
            __builder.AddAttribute(62, "b-wdayv5yaog");
            __builder.AddContent(63, _showDetails ? "Skjul detaljer" : "Vis detaljer");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(64, "\r\n                    ");
            __builder.AddMarkupContent(65, "<th class=\"col-2 fw-normal text-end align-middle\" b-wdayv5yaog>Opgjort</th>\r\n                    ");
            __builder.AddMarkupContent(66, "<th class=\"col-3 fw-normal text-end align-middle\" b-wdayv5yaog>Udnyttet</th>\r\n                    ");
            __builder.AddMarkupContent(67, "<th class=\"col-3 fw-normal text-end align-middle\" b-wdayv5yaog>Resterende</th>");
            __builder.CloseElement();
            __builder.CloseElement();
            // Detail sections appear only when the dictionary has entries and details are switched
            // on; the totals tbody further down is rendered either way.
            if (AccountingOverview.DamageTypeAccountingDict.Count > 0 && _showDetails)
            {
                // Damage types are sorted by display name, empty ones are dropped, and only then
                // are indexes numbered, so the indexes run 0, 1, 2… over the visible sections
                // only. Example: types A (empty), B and C give B index 0 and C index 1, so their
                // collapsible groups get the ids group-of-rows-0 and group-of-rows-1.
                foreach ((KeyValuePair<DamageType, AccountingOverviewInfo.DamageTypeAccountingInfo> damageTypeRow, var index) in AccountingOverview.DamageTypeAccountingDict
                        .OrderBy(x => x.Key.GetDisplayName())
                        .Where(x => !x.Value.IsEmpty)
                        .Select((row, i) => (row, i)))
                {
                    // Each visible damage type emits three tbody blocks in order: a summary row
                    // with an expand button, a collapsible block with its assessments and damaged
                    // objects, and a block with its deductible and reimbursement rows.
                    __builder.OpenElement(68, "tbody");
                    __builder.AddAttribute(69, "b-wdayv5yaog");
                    __builder.OpenElement(70, "tr");
                    __builder.AddAttribute(71, "class", "bold");
                    __builder.AddAttribute(72, "b-wdayv5yaog");
                    __builder.OpenElement(73, "td");
                    __builder.AddAttribute(74, "class", "align-middle");
                    __builder.AddAttribute(75, "b-wdayv5yaog");
                    __builder.OpenComponent<SytenexExpandButton>(76);
                    // Must produce the same string as the id built for the collapsible tbody
                    // further down; GetExpandButtonTarget with its default empty suffix gives
                    // group-of-rows-{index}, exactly matching that id.
                    __builder.AddComponentParameter(77, "ControlTarget", (object?)GetExpandButtonTarget(index));
                    __builder.AddComponentParameter(78, "Text", (object?)damageTypeRow.Key.GetDisplayName());
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(79, "\r\n                                ");
                    __builder.OpenElement(80, "td");
                    __builder.AddAttribute(81, "class", "text-end align-middle");
                    __builder.AddAttribute(82, "b-wdayv5yaog");
                    __builder.OpenComponent<SytenexDecimal>(83);
                    __builder.AddComponentParameter(84, "Decimal", (object?)damageTypeRow.Value.AssessedLoss);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(85, "\r\n                                ");
                    __builder.OpenElement(86, "td");
                    __builder.AddAttribute(87, "class", "text-end align-middle");
                    __builder.AddAttribute(88, "b-wdayv5yaog");
                    __builder.OpenComponent<SytenexDecimal>(89);
                    __builder.AddComponentParameter(90, "Decimal", (object?)damageTypeRow.Value.AccumulatedLoss);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(91, "\r\n                                ");
                    __builder.OpenElement(92, "td");
                    __builder.AddAttribute(93, "class", "text-end align-middle");
                    __builder.AddAttribute(94, "b-wdayv5yaog");
                    __builder.OpenComponent<SytenexDecimal>(95);
                    // WarnNegative is set on every remaining-column cell and on no assessed or
                    // used cell. This damage-type remaining value is passed through as supplied,
                    // even for a closed case.
                    __builder.AddComponentParameter(96, "Decimal", (object?)damageTypeRow.Value.RemainingLoss);
                    __builder.AddComponentParameter(97, "WarnNegative", (object?)true);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    // Collapsible block for this damage type. It starts with the collapse class,
                    // and its id is the target of the expand button in the summary row above.
                    __builder.OpenElement(98, "tbody");
                    __builder.AddAttribute(99, "id", "group-of-rows-" + ($"{index}"));
                    __builder.AddAttribute(100, "class", "collapse");
                    __builder.AddAttribute(101, "b-wdayv5yaog");
                    // Assessments are listed by title. Each one gets a bold row with its own
                    // amounts, followed by its category rows and a spacer row.
                    foreach (AccountingOverviewInfo.DamageAssessmentAccountingInfo assessment in damageTypeRow.Value.DamageAssessmentAccountingList.OrderBy(x => x.DamageAssessmentTitle))
                    {
                        __builder.OpenElement(102, "tr");
                        __builder.AddAttribute(103, "class", "text-secondary");
                        __builder.AddAttribute(104, "b-wdayv5yaog");
                        __builder.OpenElement(105, "td");
                        __builder.AddAttribute(106, "class", "bold indent-2");
                        __builder.AddAttribute(107, "b-wdayv5yaog");
                        __builder.AddContent(108, assessment.DamageAssessmentTitle);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(109, "\r\n                                    ");
                        __builder.OpenElement(110, "td");
                        __builder.AddAttribute(111, "class", "text-end bold");
                        __builder.AddAttribute(112, "b-wdayv5yaog");
                        __builder.OpenComponent<SytenexDecimal>(113);
                        __builder.AddComponentParameter(114, "Decimal", (object?)assessment.AssessedLoss);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(115, "\r\n                                    ");
                        __builder.OpenElement(116, "td");
                        __builder.AddAttribute(117, "class", "text-end bold");
                        __builder.AddAttribute(118, "b-wdayv5yaog");
                        __builder.OpenComponent<SytenexDecimal>(119);
                        __builder.AddComponentParameter(120, "Decimal", (object?)assessment.AccumulatedLoss);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(121, "\r\n                                    ");
                        __builder.OpenElement(122, "td");
                        __builder.AddAttribute(123, "class", "text-end bold");
                        __builder.AddAttribute(124, "b-wdayv5yaog");
                        __builder.OpenComponent<SytenexDecimal>(125);
                        // For a closed case the remaining amount is shown as 0.00 instead of the
                        // stored value; null CaseClosed counts as open here as well.
                        __builder.AddComponentParameter(126, "Decimal", (object?)(CaseClosed.GetValueOrDefault() ? 0.00m : assessment.RemainingLoss));
                        __builder.AddComponentParameter(127, "WarnNegative", (object?)true);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        // Category rows are sorted by key. A null or empty key is shown with a
                        // placeholder label rather than as a blank cell.
                        foreach (KeyValuePair<string, AccountingOverviewInfo.CategoryLossInfo> category in assessment.CategoryAccountingList
                            .OrderBy(x => x.Key))
                        {
                            __builder.OpenElement(128, "tr");
                            __builder.AddAttribute(129, "class");
                            __builder.AddAttribute(130, "b-wdayv5yaog");
                            __builder.OpenElement(131, "td");
                            __builder.AddAttribute(132, "class", "indent-3 py-0");
                            __builder.AddAttribute(133, "b-wdayv5yaog");
                            __builder.AddContent(134, string.IsNullOrEmpty(category.Key) ? "(Kategori ikke angivet)" : category.Key);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(135, "\r\n                                            ");
                            __builder.OpenElement(136, "td");
                            __builder.AddAttribute(137, "class", "text-end py-0");
                            __builder.AddAttribute(138, "b-wdayv5yaog");
                            __builder.OpenComponent<SytenexDecimal>(139);
                            __builder.AddComponentParameter(140, "Decimal", (object?)category.Value.AssessedLoss);
                            __builder.CloseComponent();
                            __builder.CloseElement();
                            __builder.AddMarkupContent(141, "\r\n                                            ");
                            __builder.OpenElement(142, "td");
                            __builder.AddAttribute(143, "class", "text-end py-0");
                            __builder.AddAttribute(144, "b-wdayv5yaog");
                            __builder.OpenComponent<SytenexDecimal>(145);
                            __builder.AddComponentParameter(146, "Decimal", (object?)category.Value.AccumulatedLoss);
                            __builder.CloseComponent();
                            __builder.CloseElement();
                            __builder.AddMarkupContent(147, "\r\n                                            ");
                            __builder.OpenElement(148, "td");
                            __builder.AddAttribute(149, "class", "text-end py-0");
                            __builder.AddAttribute(150, "b-wdayv5yaog");
                            __builder.OpenComponent<SytenexDecimal>(151);
                            __builder.AddComponentParameter(152, "Decimal", (object?)(CaseClosed.GetValueOrDefault() ? 0.00m : category.Value.RemainingLoss));
                            __builder.AddComponentParameter(153, "WarnNegative", (object?)true);
                            __builder.CloseComponent();
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        // Empty spacer row spanning all four columns, separating one assessment's
                        // rows from the next.
                        __builder.AddMarkupContent(154, "<tr class b-wdayv5yaog><td colspan=\"4\" b-wdayv5yaog></td></tr>");
                    }
                    // Damaged objects without an assessment are listed only when this list has
                    // entries; with nothing in it, no heading row or object rows are emitted.
                    if (!damageTypeRow.Value.DamagedObjectAccountingList.IsNullOrEmpty())
                    {
                        // Expected loss is the sum of the objects' assessed losses. It fills both
                        // the assessed and remaining columns, while the used column is fixed at
                        // 0.00: objects of 1000 and 2500 give 3500, 0.00 and 3500. This heading
                        // remaining value is not zeroed for a closed case.
                        var expectedLoss = damageTypeRow.Value.DamagedObjectAccountingList.Sum(x => x.AssessedLoss);
                        __builder.OpenElement(155, "tr");
                        __builder.AddAttribute(156, "class", "text-secondary bold");
                        __builder.AddAttribute(157, "b-wdayv5yaog");
                        __builder.AddMarkupContent(158, "<td class=\"indent-2\" b-wdayv5yaog>Skader uden skadesopgørelse (forventet beløb)</td>\r\n                                        ");
                        __builder.OpenElement(159, "td");
                        __builder.AddAttribute(160, "class", "text-end py-0");
                        __builder.AddAttribute(161, "b-wdayv5yaog");
                        __builder.OpenComponent<SytenexDecimal>(162);
                        __builder.AddComponentParameter(163, "Decimal", (object?)expectedLoss);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(164, "\r\n                                        ");
                        __builder.OpenElement(165, "td");
                        __builder.AddAttribute(166, "class", "text-end py-0");
                        __builder.AddAttribute(167, "b-wdayv5yaog");
                        __builder.OpenComponent<SytenexDecimal>(168);
                        __builder.AddComponentParameter(169, "Decimal", (object?)0.00m);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(170, "\r\n                                        ");
                        __builder.OpenElement(171, "td");
                        __builder.AddAttribute(172, "class", "text-end py-0");
                        __builder.AddAttribute(173, "b-wdayv5yaog");
                        __builder.OpenComponent<SytenexDecimal>(174);
                        __builder.AddComponentParameter(175, "Decimal", (object?)expectedLoss);
                        __builder.AddComponentParameter(176, "WarnNegative", (object?)true);
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        // One row per damaged object, sorted by title. Used is always 0.00 and
                        // remaining becomes 0.00 when the case is closed.
                        foreach (AccountingOverviewInfo.DamagedObjectAccountingInfo damagedObject in damageTypeRow.Value.DamagedObjectAccountingList
                            .OrderBy(x => x.DamageObjectTitle))
                        {
                            __builder.OpenElement(177, "tr");
                            __builder.AddAttribute(178, "class");
                            __builder.AddAttribute(179, "b-wdayv5yaog");
                            __builder.OpenElement(180, "td");
                            __builder.AddAttribute(181, "class", "indent-3 py-0");
                            __builder.AddAttribute(182, "b-wdayv5yaog");
                            __builder.AddContent(183, damagedObject.DamageObjectTitle);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(184, "\r\n                                            ");
                            __builder.OpenElement(185, "td");
                            __builder.AddAttribute(186, "class", "text-end py-0");
                            __builder.AddAttribute(187, "b-wdayv5yaog");
                            __builder.OpenComponent<SytenexDecimal>(188);
                            __builder.AddComponentParameter(189, "Decimal", (object?)damagedObject.AssessedLoss);
                            __builder.CloseComponent();
                            __builder.CloseElement();
                            __builder.AddMarkupContent(190, "\r\n                                            ");
                            __builder.OpenElement(191, "td");
                            __builder.AddAttribute(192, "class", "text-end py-0");
                            __builder.AddAttribute(193, "b-wdayv5yaog");
                            __builder.OpenComponent<SytenexDecimal>(194);
                            __builder.AddComponentParameter(195, "Decimal", (object?)0.00m);
                            __builder.CloseComponent();
                            __builder.CloseElement();
                            __builder.AddMarkupContent(196, "\r\n                                            ");
                            __builder.OpenElement(197, "td");
                            __builder.AddAttribute(198, "class", "text-end py-0");
                            __builder.AddAttribute(199, "b-wdayv5yaog");
                            __builder.OpenComponent<SytenexDecimal>(200);
                            __builder.AddComponentParameter(201, "Decimal", (object?)(CaseClosed.GetValueOrDefault() ? 0.00m : damagedObject.RemainingLoss));
                            __builder.AddComponentParameter(202, "WarnNegative", (object?)true);
                            __builder.CloseComponent();
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                    }
                    // Trailing spacer, then the close of the collapsible tbody. That tbody is
                    // opened and closed even when the damage type has no assessments and no
                    // damaged objects.
                    __builder.AddMarkupContent(203, "<tr class b-wdayv5yaog><td colspan=\"4\" b-wdayv5yaog></td></tr>");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(204, "\r\n                            ");
                    // Deductible and reimbursement rows for this damage type sit outside the
                    // collapsible block, so they stay visible while the group is folded.
                    __builder.OpenElement(205, "tbody");
                    __builder.AddAttribute(206, "class", "bold");
                    __builder.AddAttribute(207, "b-wdayv5yaog");
                    __builder.OpenElement(208, "tr");
                    __builder.AddAttribute(209, "b-wdayv5yaog");
                    __builder.AddMarkupContent(210, "<td class=\"indent-1\" b-wdayv5yaog>Selvrisiko</td>\r\n                                ");
                    __builder.OpenElement(211, "td");
                    __builder.AddAttribute(212, "class", "text-end");
                    __builder.AddAttribute(213, "b-wdayv5yaog");
                    __builder.OpenComponent<SytenexDecimal>(214);
                    __builder.AddComponentParameter(215, "Decimal", (object?)damageTypeRow.Value.AssessedDeductible);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(216, "\r\n                                ");
                    __builder.OpenElement(217, "td");
                    __builder.AddAttribute(218, "class", "text-end");
                    __builder.AddAttribute(219, "b-wdayv5yaog");
                    __builder.OpenComponent<SytenexDecimal>(220);
                    __builder.AddComponentParameter(221, "Decimal", (object?)damageTypeRow.Value.AccumulatedDeductible);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(222, "\r\n                                ");
                    __builder.OpenElement(223, "td");
                    __builder.AddAttribute(224, "class", "text-end");
                    __builder.AddAttribute(225, "b-wdayv5yaog");
                    __builder.OpenComponent<SytenexDecimal>(226);
                    // The deductible and reimbursement remaining values at damage-type level are
                    // passed through unchanged, whether or not the case is closed.
                    __builder.AddComponentParameter(227, "Decimal", (object?)damageTypeRow.Value.RemainingDeductible);
                    __builder.AddComponentParameter(228, "WarnNegative", (object?)true);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(229, "\r\n                            ");
                    __builder.OpenElement(230, "tr");
                    __builder.AddAttribute(231, "b-wdayv5yaog");
                    __builder.AddMarkupContent(232, "<td class=\"indent-1\" b-wdayv5yaog>Erstatning</td>\r\n                                ");
                    __builder.OpenElement(233, "td");
                    __builder.AddAttribute(234, "class", "text-end");
                    __builder.AddAttribute(235, "b-wdayv5yaog");
                    __builder.OpenComponent<SytenexDecimal>(236);
                    __builder.AddComponentParameter(237, "Decimal", (object?)damageTypeRow.Value.AssessedReimbursement);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(238, "\r\n                                ");
                    __builder.OpenElement(239, "td");
                    __builder.AddAttribute(240, "class", "text-end");
                    __builder.AddAttribute(241, "b-wdayv5yaog");
                    __builder.OpenComponent<SytenexDecimal>(242);
                    __builder.AddComponentParameter(243, "Decimal", (object?)damageTypeRow.Value.AccumulatedReimbursement);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(244, "\r\n                                ");
                    __builder.OpenElement(245, "td");
                    __builder.AddAttribute(246, "class", "text-end");
                    __builder.AddAttribute(247, "b-wdayv5yaog");
                    __builder.OpenComponent<SytenexDecimal>(248);
                    __builder.AddComponentParameter(249, "Decimal", (object?)damageTypeRow.Value.RemainingReimbursement);
                    __builder.AddComponentParameter(250, "WarnNegative", (object?)true);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(251, "\r\n                            ");
                    // Bordered empty row that closes each damage-type section, separating it from
                    // the next one or from the totals.
                    __builder.AddMarkupContent(252, "<tr class=\"border-bottom \" b-wdayv5yaog><td colspan=\"4\" b-wdayv5yaog></td></tr>");
                    __builder.CloseElement();
                }
            }
            // Totals block, always rendered once data is present. Its figures come straight from
            // the overall properties and are not summed from the detail rows shown above.
            __builder.OpenElement(253, "tbody");
            __builder.AddAttribute(254, "class", "bold gray-band");
            __builder.AddAttribute(255, "b-wdayv5yaog");
            __builder.OpenElement(256, "tr");
            __builder.AddAttribute(257, "b-wdayv5yaog");
            __builder.AddMarkupContent(258, "<td class=\"indent-1\" b-wdayv5yaog>I alt</td>\r\n                    ");
            __builder.OpenElement(259, "td");
            __builder.AddAttribute(260, "class", "text-end amount");
            __builder.AddAttribute(261, "b-wdayv5yaog");
            __builder.OpenComponent<SytenexDecimal>(262);
            __builder.AddComponentParameter(263, "Decimal", (object?)AccountingOverview.OverallAssessedLoss);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(264, "\r\n                    ");
            __builder.OpenElement(265, "td");
            __builder.AddAttribute(266, "class", "text-end amount");
            __builder.AddAttribute(267, "b-wdayv5yaog");
            __builder.OpenComponent<SytenexDecimal>(268);
            __builder.AddComponentParameter(269, "Decimal", (object?)AccountingOverview.OverallAccumulatedLoss);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(270, "\r\n                    ");
            __builder.OpenElement(271, "td");
            __builder.AddAttribute(272, "class", "text-end amount");
            __builder.AddAttribute(273, "b-wdayv5yaog");
            __builder.OpenComponent<SytenexDecimal>(274);
            // The overall remaining loss, deductible and reimbursement are shown as supplied;
            // unlike the detail rows, they are not forced to zero when the case is closed.
            __builder.AddComponentParameter(275, "Decimal", (object?)AccountingOverview.OverallRemainingLoss);
            __builder.AddComponentParameter(276, "WarnNegative", (object?)true);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(277, "\r\n                ");
            __builder.OpenElement(278, "tr");
            __builder.AddAttribute(279, "b-wdayv5yaog");
            __builder.AddMarkupContent(280, "<td class=\"indent-1\" b-wdayv5yaog>Selvrisiko</td>\r\n                    ");
            __builder.OpenElement(281, "td");
            __builder.AddAttribute(282, "class", "text-end ");
            __builder.AddAttribute(283, "b-wdayv5yaog");
            __builder.OpenComponent<SytenexDecimal>(284);
            __builder.AddComponentParameter(285, "Decimal", (object?)AccountingOverview.OverallAssessedDeductible);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(286, "\r\n                    ");
            __builder.OpenElement(287, "td");
            __builder.AddAttribute(288, "class", "text-end ");
            __builder.AddAttribute(289, "b-wdayv5yaog");
            __builder.OpenComponent<SytenexDecimal>(290);
            __builder.AddComponentParameter(291, "Decimal", (object?)AccountingOverview.OverallAccumulatedDeductible);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(292, "\r\n                    ");
            __builder.OpenElement(293, "td");
            __builder.AddAttribute(294, "class", "text-end ");
            __builder.AddAttribute(295, "b-wdayv5yaog");
            __builder.OpenComponent<SytenexDecimal>(296);
            __builder.AddComponentParameter(297, "Decimal", (object?)AccountingOverview.OverallRemainingDeductible);
            __builder.AddComponentParameter(298, "WarnNegative", (object?)true);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(299, "\r\n                ");
            __builder.OpenElement(300, "tr");
            __builder.AddAttribute(301, "b-wdayv5yaog");
            __builder.AddMarkupContent(302, "<td class=\"indent-1\" b-wdayv5yaog>Erstatning</td>\r\n                    ");
            __builder.OpenElement(303, "td");
            __builder.AddAttribute(304, "class", "text-end ");
            __builder.AddAttribute(305, "b-wdayv5yaog");
            __builder.OpenComponent<SytenexDecimal>(306);
            __builder.AddComponentParameter(307, "Decimal", (object?)AccountingOverview.OverallAssessedReimbursement);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(308, "\r\n                    ");
            __builder.OpenElement(309, "td");
            __builder.AddAttribute(310, "class", "text-end ");
            __builder.AddAttribute(311, "b-wdayv5yaog");
            __builder.OpenComponent<SytenexDecimal>(312);
            __builder.AddComponentParameter(313, "Decimal", (object?)AccountingOverview.OverallAccumulatedReimbursement);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(314, "\r\n                    ");
            __builder.OpenElement(315, "td");
            __builder.AddAttribute(316, "class", "text-end ");
            __builder.AddAttribute(317, "b-wdayv5yaog");
            __builder.OpenComponent<SytenexDecimal>(318);
            __builder.AddComponentParameter(319, "Decimal", (object?)AccountingOverview.OverallRemainingReimbursement);
            __builder.AddComponentParameter(320, "WarnNegative", (object?)true);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            // Closes the totals tbody and then the table, leaving only the card body and the card
            // to close below.
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Builds the id that an expand button targets. With the default empty suffix, index 2 gives
    /// group-of-rows-2, the same string the collapsible tbody uses as its id.
    /// </summary>
    private string GetExpandButtonTarget(int i, string extraId = "") => $"group-of-rows-{i}{extraId}";

    /// <summary>
    /// Only flips the flag; the re-render that follows the click callback shows or hides the detail
    /// sections.
    /// </summary>
    private void ToggleDetails() => _showDetails = !_showDetails;

    /// <summary>
    /// Clearing the overview first means the re-render that follows shows the spinner in place of
    /// the stale table until the parent passes new data. The value sent is read from
    /// _showFullAccounting, so the binding's ValueChanged must already have stored the new switch
    /// value.
    /// </summary>
    private async Task SwitchAccountingView()
    {
        AccountingOverview = null;
        await ChangeAccountingOverview.InvokeAsync(_showFullAccounting);
    }
}
