/*
 * Renders a table of an assessor's fee with rows for hours, kilometers and expenses (units, rate
 * and amount), followed by a total row. OnParametersSet compares those three values in
 * FeeCalculationDetails with the ones on FeeCaseCard. It stores a flag for each value and a
 * message naming the ones that differ. BuildRenderTree shows that message below the table when any
 * flag is set, and AddAmountCell builds each numeric cell inside its own render region.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Services;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.Shared
{
    public class FeeCalculationDetailsTable : ComponentBase
    {
        [Inject]
        IFeeRateService FeeRateService { get; set; }

        [Parameter, EditorRequired]
        public LocalAssessorFeeCalculationDetails FeeCalculationDetails { get; set; }

        [Parameter]
        public FeeLocalAssessorCaseCardModel FeeCaseCard { get; set; }

        /// <summary>
        /// Built in OnParametersSet and rendered only when at least one difference flag is true.
        /// </summary>
        private string _differenceMsg = "";

        /// <summary>
        /// Set in OnParametersSet, and they keep their earlier values when either parameter is null
        /// there.
        /// </summary>
        private bool _hoursDifferent = false;
        private bool _kilometersDifferent = false;
        private bool _expensesDifferent = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var details = FeeCalculationDetails;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "gray-band py-2");
            builder.OpenElement(3, "table");
            builder.AddAttribute(4, "class", "table table-borderless table-sm small");
            builder.AddMarkupContent(6,
                "<thead><tr>" +
                "<th class=\"col-2 fw-normal\">Betegnelse</th>" +
                "<th class=\"col-2 fw-normal text-end\">Enheder</th>" +
                "<th class=\"col-2 fw-normal text-end\">Sats per enhed</th>" +
                "<th class=\"col-2 fw-normal text-end\">Beløb</th>" +
                "</tr></thead>");
            builder.OpenElement(7, "tbody");
            builder.AddAttribute(8, "class", "fw-bold");

            // Hours spent.
            builder.OpenElement(10, "tr");
            builder.AddAttribute(11, "class", "align-middle");
            builder.AddMarkupContent(13, "<td>Antal timer taksator har brugt</td>");
            // Each cell call moves the sequence on by 7, and a null details object shows 0 in
            // every cell.
            AddAmountCell(builder, 14, details?.HoursSpent ?? 0m, " timer");
            AddAmountCell(builder, 21, details?.FeePerHour ?? 0m, " kr.");
            // This is a lifted nullable multiplication: null details give null, and
            // GetValueOrDefault turns that into 0. For example, 2.5 hours at 400 kr. shows 1000
            // kr.
            AddAmountCell(builder, 28, (details?.HoursSpent * details?.FeePerHour).GetValueOrDefault(), " kr.");
            builder.CloseElement();

            // Kilometers driven.
            builder.OpenElement(35, "tr");
            builder.AddAttribute(36, "class", "align-middle");
            builder.AddMarkupContent(38, "<td>Antal kilometer taksator har kørt</td>");
            AddAmountCell(builder, 39, details?.KilometersDriven ?? 0m, " km");
            AddAmountCell(builder, 46, details?.FeePerKilometer ?? 0m, " kr.");
            AddAmountCell(builder, 53, (details?.KilometersDriven * details?.FeePerKilometer).GetValueOrDefault(), " kr.");
            builder.CloseElement();

            // Expenses.
            builder.OpenElement(60, "tr");
            builder.AddAttribute(61, "class", "align-middle");
            builder.AddMarkupContent(63, "<td>Udlæg, samlet</td>");
            AddAmountCell(builder, 64, details?.Expenses ?? 0m, " kr.");
            // Expenses have no rate, so this empty cell keeps the amount aligned, and the same
            // value fills both the units and amount columns.
            builder.AddMarkupContent(70, "<td></td>");
            AddAmountCell(builder, 71, details?.Expenses ?? 0m, " kr.");
            builder.CloseElement();

            // Total.
            builder.OpenElement(78, "tr");
            builder.AddAttribute(79, "class", "align-middle border-top fw-bold");
            builder.AddMarkupContent(81, "<td>Samlet godtgørelse</td><td></td><td></td>");
            // The total comes from details.Total as given and is not summed from the rows above.
            AddAmountCell(builder, 82, details?.Total ?? 0m, " kr.");
            builder.CloseElement();

            // Closes tbody, then table, then the outer div.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            if (_expensesDifferent || _hoursDifferent || _kilometersDifferent)
            {
                builder.OpenComponent<SytenexInfoMessage>(88);
                builder.AddAttribute(89, "ChildContent", (RenderFragment)(content => content.AddContent(90, _differenceMsg)));
                builder.CloseComponent();
            }
        }

        private static void AddAmountCell(RenderTreeBuilder builder, int sequence, decimal amount, string unit)
        {
            // OpenRegion starts its own sequence space, so the fixed numbers 0 to 4 below do not
            // clash between calls.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "td");
            builder.AddAttribute(1, "class", "text-end");
            builder.OpenComponent<SytenexDecimal>(2);
            builder.AddComponentParameter(3, "Decimal", amount);
            builder.CloseComponent();
            builder.AddContent(4, unit);
            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            // With either parameter missing there is nothing to compare, so the previous flags and
            // message remain.
            if (FeeCalculationDetails is null || FeeCaseCard is null)
            {
                return;
            }

            // Missing values on the case card count as 0. For example, a card with no hours
            // against details with 3 hours is flagged as different.
            _hoursDifferent = FeeCalculationDetails.HoursSpent != FeeCaseCard.HoursSpent.GetValueOrDefault();
            _kilometersDifferent = FeeCalculationDetails.KilometersDriven != FeeCaseCard.KilometersDriven.GetValueOrDefault();
            _expensesDifferent = FeeCalculationDetails.Expenses != FeeCaseCard.Expenses.GetValueOrDefault();

            // The message is rebuilt on every update even when nothing differs, and
            // BuildRenderTree decides whether to show it.
            _differenceMsg = "Der er sket ændringer i " + GetChangedFeeVariablesAsString() + " i godtgørelsesanmodningen. Redigér dette kort for at få de nyeste tal.";
        }

        private string GetChangedFeeVariablesAsString()
        {
            // Entries are always added in the order hours, kilometers, expenses.
            List<string> changedVariables = new();

            if (_hoursDifferent)
            {
                changedVariables.Add("antal timer");
            }

            if (_kilometersDifferent)
            {
                changedVariables.Add("antal kilometer");
            }

            if (_expensesDifferent)
            {
                changedVariables.Add("udlæg");
            }

            // Concatenate the strings. Produces a string in the form "a, b og c" if the list has
            // 3 elements.
            string str = "";
            // With two entries, hours and expenses, i=0 adds "antal timer" and i=1 is the last,
            // which gives "antal timer og udlæg". An empty list returns an empty string.
            for (int i = 0; i < changedVariables.Count; i++)
            {
                if (i == 0)
                {
                    // This is the first element.
                    str += changedVariables[i];
                }
                else if (i == changedVariables.Count - 1)
                {
                    // This is the last element.
                    str += $" og {changedVariables[i]}";
                }
                else
                {
                    // This is a middle element.
                    str += $", {changedVariables[i]}";
                }
            }

            return str;
        }
    }
}
