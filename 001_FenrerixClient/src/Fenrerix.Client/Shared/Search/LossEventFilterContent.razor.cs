/*
 * Renders one loss event as a filter label: its title, an optional count in parentheses, and, when
 * the event has a date, that date with a marker icon while claims can still be filed. The count
 * comes from a cascading value rather than from the filter object, so the same label can be shown
 * with or without it. IsOpenForClaimsFiling decides whether the icon appears, comparing the
 * deadline with the current time each time the component renders.
 */
using System;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared.Search
{
    public class LossEventFilterContent : ComponentBase
    {
        /// <summary>
        /// Added as an attribute to every element rendered here, including inside the raw icon
        /// markup, so the component's scoped styles match them.
        /// </summary>
        private const string ScopeAttribute = "b-6v7nhznoi5";

        [Parameter, EditorRequired]
        public LossEventFilter LossEventFilter { get; set; } = default!;

        /// <summary>
        /// Supplied by an ancestor cascading a value named "Amount"; when nothing cascades it stays
        /// null and the count span is left out.
        /// </summary>
        [CascadingParameter(Name = nameof(Amount))]
        public int? Amount { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The integer passed to each builder call is a fixed sequence id for that source
            // position; Blazor's diffing expects each id to stay the same between renders.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column w-100 pe-3");
            builder.AddAttribute(2, ScopeAttribute);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, ScopeAttribute);
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, ScopeAttribute);
            builder.AddContent(7, LossEventFilter.Title);
            builder.CloseElement();
            // For example, an Amount of 3 renders "(3)" in a small span after the title.
            if (Amount.HasValue)
            {
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "small ms-1");
                builder.AddAttribute(10, ScopeAttribute);
                builder.AddContent(11, "(");
                builder.AddContent(12, Amount);
                builder.AddContent(13, ")");
                builder.CloseElement();
            }
            builder.CloseElement();

            // The whole date row, including the icon, appears only when the event has a date.
            if (LossEventFilter.EventDate.HasValue)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, ScopeAttribute);
                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "small");
                builder.AddAttribute(18, ScopeAttribute);
                builder.AddContent(19, LossEventFilter.EventDate?.ToSytenexDate());
                builder.CloseElement();
                if (IsOpenForClaimsFiling())
                {
                    builder.AddMarkupContent(20, "<i class=\"fa-solid fa-circle fa-xs ms-2\" data-bs-toggle=\"tooltip\" data-bs-placement=\"top\" title=\"Åben for anmeldelse\" b-6v7nhznoi5></i>");
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Returns false when there is no deadline; otherwise true only while the deadline is
        /// strictly later than now, so a deadline equal to the current instant counts as closed.
        /// </summary>
        public bool IsOpenForClaimsFiling()
        {
            if (LossEventFilter.ClaimsFilingDeadline == null)
                return false;

            return LossEventFilter.ClaimsFilingDeadline > DateTimeOffset.Now;
        }
    }
}
