/*
 * Renders a small table with one row per CategoryStatusInfo, showing the category name followed by
 * the assessed, used and remaining amounts. The header is written once as a static markup block.
 * The three amount cells go through SytenexDecimal with WarnNegative set.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;

namespace Fenrerix.Client.CaseCards
{
    public class CategoryTotalsTable : ComponentBase
    {
        /// <summary>
        /// Defaults to an empty list so an unset parameter renders just the header and an empty
        /// body. Explicitly passing null replaces that default, and the foreach below would then
        /// throw.
        /// </summary>
        [Parameter]
        public IEnumerable<CategoryStatusInfo> CategoryTotals { get; set; } =
            new List<CategoryStatusInfo>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "class", "small sytenex-table my-3");
            // The column headers Opgjort, Udnyttet and Resterende line up with the AssessedLoss,
            // ClaimedExpenses and Remaining cells written for each row.
            builder.AddMarkupContent(2,
                "<thead><tr class=\"my-0 py-0\"><th class=\"col-6 my-0 py-0\">Kategori</th>\r\n" +
                "            <th class=\"col-2 my-0 py-0 text-end\">Opgjort</th>\r\n" +
                "            <th class=\"col-2 my-0 py-0 text-end\">Udnyttet</th>\r\n" +
                "            <th class=\"col-2 my-0 py-0 text-end\">Resterende</th></tr></thead>\r\n    ");
            builder.OpenElement(3, "tbody");
            // Every row reuses the same sequence numbers and sets no key, so Blazor matches rows
            // by position when the list changes.
            foreach (var categoryTotal in CategoryTotals)
            {
                builder.OpenElement(4, "tr");
                builder.AddAttribute(5, "class", "my-0 py-0");

                builder.OpenElement(6, "td");
                builder.AddAttribute(7, "class", "col-6 my-0 py-0");
                // Categories for which IsNullOrWhiteSpace returns true are shown with the
                // placeholder "(Kategori ikke angivet)" instead of a blank cell.
                builder.AddContent(8, categoryTotal.Category.IsNullOrWhiteSpace()
                    ? "(Kategori ikke angivet)"
                    : categoryTotal.Category);
                builder.CloseElement();
                builder.AddMarkupContent(9, "\r\n                ");

                builder.OpenElement(10, "td");
                builder.AddAttribute(11, "class", "col-2 my-0 py-0 text-end");
                builder.OpenComponent<SytenexDecimal>(12);
                // Each amount cell gets WarnNegative set to true, so a negative value is flagged
                // by the decimal component.
                builder.AddComponentParameter(13, "Decimal", categoryTotal.AssessedLoss);
                builder.AddComponentParameter(14, "WarnNegative", true);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(15, "\r\n                ");

                builder.OpenElement(16, "td");
                builder.AddAttribute(17, "class", "col-2 my-0 py-0 text-end");
                builder.OpenComponent<SytenexDecimal>(18);
                builder.AddComponentParameter(19, "Decimal", categoryTotal.ClaimedExpenses);
                builder.AddComponentParameter(20, "WarnNegative", true);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(21, "\r\n                ");

                builder.OpenElement(22, "td");
                builder.AddAttribute(23, "class", "col-2 my-0 py-0 text-end");
                builder.OpenComponent<SytenexDecimal>(24);
                builder.AddComponentParameter(25, "Decimal", categoryTotal.Remaining);
                builder.AddComponentParameter(26, "WarnNegative", true);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
