/*
 * Renders a button that delegates its click to an ICommand. The button is enabled only while
 * neither Disabled is set nor the command refuses to run. CanExecute is read only when parameters
 * are set, so its result is fixed between parameter updates.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fenrerix.Client.Commands;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared
{
    public class SytenexCommandButton : ComponentBase
    {
        /// <summary>
        /// Cached result of Command.CanExecute(). It is false when Command is null, which keeps the
        /// button disabled.
        /// </summary>
        private bool _canExecute;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "button");
            __builder.AddAttribute(1, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));
            // Extra attributes are added after onclick and before disabled, so they are merged
            // into the same button element.
            __builder.AddMultipleAttributes(2, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(ExtraAttributes));
            __builder.AddAttribute(3, "disabled", Disabled || !_canExecute);
            __builder.AddContent(4, ChildContent);
            __builder.CloseElement();
        }

        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object>? ExtraAttributes { get; set; }

        [Parameter, EditorRequired]
        public ICommand Command { get; set; }

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        /// <summary>
        /// Whether the button is disabled.
        /// </summary>
        [Parameter]
        public bool Disabled { get; set; }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            // The null check runs first, so a missing Command gives a disabled button instead of a
            // call on null.
            _canExecute = Command is not null && Command.CanExecute();
        }

        private async Task OnClick()
        {
            // Runs only on a click, and the button is disabled whenever _canExecute is false.
            await Command.Execute();
        }
    }
}
