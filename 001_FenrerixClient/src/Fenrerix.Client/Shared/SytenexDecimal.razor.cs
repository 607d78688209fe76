/*
 * Shows a decimal with the "N2" format, which uses group separators, two decimals and the current
 * culture. It adds the text-danger class only for negative values when WarnNegative is set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace Fenrerix.Client.Shared
{
    public class SytenexDecimal : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "span");
            // Both conditions must hold; otherwise an empty class attribute is written.
            __builder.AddAttribute(1, "class", IsNegative && WarnNegative ? "text-danger" : "");
            // For example, -1234.5 gives "-1,234.50" under an English culture and red text when
            // WarnNegative is true.
            __builder.AddContent(2, Decimal.ToString("N2"));
            __builder.CloseElement();
        }

        [Parameter]
        public decimal Decimal { get; set; }

        [Parameter]
        public bool WarnNegative { get; set; }

        private bool IsNegative => Decimal < decimal.Zero;
    }
}
