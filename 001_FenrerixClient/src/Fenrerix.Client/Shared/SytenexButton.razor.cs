using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared
{
    /// <summary>
    /// The tooltip attributes sit on the wrapping div because a disabled button raises no mouse
    /// events, so a tooltip on the button itself would never show.
    /// </summary>
    public class SytenexButton : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "d-flex flex-column");
            // Extra attributes go to the wrapper div, not to the button.
            __builder.AddMultipleAttributes(2, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ExtraAttributes));
            __builder.AddAttribute(3, "data-bs-toggle", "tooltip");
            __builder.AddAttribute(4, "data-bs-placement", "top");
            // A null title drops the attribute, so the tooltip text exists only while Disabled is
            // true.
            __builder.AddAttribute(5, "title", Disabled ? DisabledText : null);
            __builder.OpenElement(6, "button");
            __builder.AddAttribute(7, "type", "button");
            __builder.AddAttribute(8, "class", ButtonClass);
            // Execute defaults to a completed task, so a button without a handler does nothing
            // when clicked.
            __builder.AddAttribute(9, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Execute()));
            __builder.AddAttribute(10, "disabled", Disabled);
            __builder.AddContent(11, ChildContent);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public IReadOnlyDictionary<string, object>? ExtraAttributes { get; set; }

        /// <summary>
        /// The action to execute when the button is clicked.
        /// </summary>
        [Parameter]
        public Func<Task> Execute { get; set; } = () => Task.CompletedTask;

        /// <summary>
        /// The CSS class to apply to the button. Default is 'btn btn-secondary'.
        /// </summary>
        [Parameter]
        public string ButtonClass { get; set; } = "btn btn-secondary";

        /// <summary>
        /// Whether the button is disabled. If true, the button is disabled with a tooltip with the reason.
        /// </summary>
        [Parameter]
        public bool Disabled { get; set; }

        /// <summary>
        /// The tooltip to display when the button is disabled.
        /// </summary>
        [Parameter]
        public string? DisabledText { get; set; }
    }
}
