/*
 * Renders a Bootstrap dropdown toggle and a menu whose contents receive this component as a
 * cascading ISytenexCommandDropDown. Child items register and unregister themselves through that
 * cascade. The toggle is disabled while no registered item can execute. Each registration change
 * calls StateHasChanged, so the toggle's disabled state is recomputed.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared
{
    public class SytenexDropdownButton : ComponentBase, ISytenexCommandDropDown
    {
        /// <summary>
        /// The list accepts duplicates, and Remove drops only the first match for an item.
        /// </summary>
        private List<ISytenexCommandItem> CommandItems { get; set; } = new List<ISytenexCommandItem>();

        /// <summary>
        /// All returns true on an empty list, so the toggle stays disabled until at least one
        /// executable item has registered.
        /// </summary>
        private bool Disabled => CommandItems.All(x => !x.CanExecute);

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "button");
            __builder.AddAttribute(1, "class", "btn btn-primary dropdown-toggle");
            __builder.AddAttribute(2, "type", "button");
            __builder.AddAttribute(3, "data-bs-toggle", "dropdown");
            __builder.AddAttribute(4, "aria-expanded", "false");
            __builder.AddAttribute(5, "disabled", Disabled);
            __builder.AddContent(6, Text);
            __builder.CloseElement();
            __builder.AddMarkupContent(7, "\r\n");
            __builder.OpenElement(8, "ul");
            __builder.AddAttribute(9, "class", "dropdown-menu dropdown-menu-end");
            // Cascading this instance to ChildContent is what lets each dropdown item find the
            // parent and register.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.CascadingValue<Fenrerix.Client.Shared.ISytenexCommandDropDown>>(10);
            __builder.AddComponentParameter(11, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Fenrerix.Client.Shared.ISytenexCommandDropDown>((ISytenexCommandDropDown)this));
            __builder.AddAttribute(12, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(13, ChildContent);
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        [Parameter]
        public string? Text { get; set; }

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        public void RegisterCommandItem(ISytenexCommandItem item)
        {
            CommandItems.Add(item);
            // Re-renders so Disabled is evaluated against the new list.
            StateHasChanged();
        }

        public void UnregisterCommandItem(ISytenexCommandItem item)
        {
            CommandItems.Remove(item);
            // Re-renders so that removing the last executable item disables the toggle.
            StateHasChanged();
        }
    }
}
