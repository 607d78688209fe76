/*
 * Renders one dropdown entry that runs an Execute delegate when clicked. The entry registers
 * itself with a cascading ISytenexCommandDropDown on initialization and unregisters on disposal.
 * That registration lets the parent dropdown see each item's CanExecute and disable its toggle
 * when no entry can run. Without a cascading dropdown, both calls are skipped and the item works
 * alone.
 */
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System;

namespace Fenrerix.Client.Shared
{
    public class SytenexCommandDropdownItem : ComponentBase, IDisposable, ISytenexCommandItem
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "li");
            __builder.OpenElement(1, "button");
            __builder.AddAttribute(2, "class", "dropdown-item");
            __builder.AddAttribute(3, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
            __builder.AddMultipleAttributes(4, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ExtraAttributes));
            // The entry is disabled whenever CanExecute is false, which is also its default.
            __builder.AddAttribute(5, "disabled", !CanExecute);
            __builder.AddContent(6, ChildContent);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object>? ExtraAttributes { get; set; }

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [Parameter]
        public Func<Task>? Execute { get; set; }

        /// <summary>
        /// Read by the parent dropdown through ISytenexCommandItem to decide whether its toggle
        /// button is disabled.
        /// </summary>
        [Parameter]
        public bool CanExecute { get; set; }

        [CascadingParameter]
        public ISytenexCommandDropDown? SytenexCommandDropDown { get; set; }

        protected override Task OnInitializedAsync()
        {
            // Registration happens once, on first initialization. It causes the parent to
            // re-render and recompute its Disabled state.
            SytenexCommandDropDown?.RegisterCommandItem(this);
            return base.OnInitializedAsync();
        }

        private async Task OnClick()
        {
            // Execute is invoked without a null check, so it has to be supplied for any entry that
            // can be clicked.
            await Execute!();
        }

        public void Dispose()
        {
            // Removes this entry from the parent's list so a disposed item no longer counts toward
            // the dropdown's enabled state.
            SytenexCommandDropDown?.UnregisterCommandItem(this);
        }
    }
}
