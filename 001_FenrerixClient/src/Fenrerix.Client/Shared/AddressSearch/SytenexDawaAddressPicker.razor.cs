/*
 * Renders a labelled search box, then loads a JavaScript module that attaches autocomplete to it.
 * The module is passed the name of the static .NET method to call when an address is chosen, and
 * the box is then focused. ShouldRender always returns false, so only the first render reaches the
 * DOM and later parameter changes are not shown. Each input event is forwarded to the parent
 * through DisableSave.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

#pragma warning disable CS8618
namespace Fenrerix.Client.Shared.AddressSearch
{
    public class SytenexDawaAddressPicker : ComponentBase
    {
        /// <summary>
        /// Holds the imported module; it is assigned in OnAfterRenderAsync.
        /// </summary>
        private IJSObjectReference? Module { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        private ElementReference inputRef;

        [Parameter]
        public string Label { get; set; } = "Indtast adresse";

        [Parameter]
        public string? InitialString { get; set; }

        /// <summary>
        /// The default must match the JSInvokable name on AddressSearchModal.UpdateAddressModel for
        /// a selection to reach the modal.
        /// </summary>
        [Parameter]
        public string InvokableMethodName { get; set; } = "UpdateAddressModel";

        [Parameter]
        public EventCallback DisableSave { get; set; }

        [Parameter]
        public bool IsRequired { get; set; }

        [Parameter]
        public Expression<Func<string>>? ValueExpression { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "autocomplete-container");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", IsRequired ? "form-label form-label-required" : "form-label");
            // The label's for attribute must equal the input's fixed id so that clicking the label
            // focuses the box.
            builder.AddAttribute(4, "for", "dawa-autocomplete-input");
            builder.AddContent(5, Label);
            builder.CloseElement();

            builder.OpenElement(6, "input");
            builder.AddAttribute(7, "class", "form-control");
            builder.AddAttribute(8, "type", "search");
            builder.AddAttribute(9, "id", "dawa-autocomplete-input");
            builder.AddAttribute(10, "aria-label", "adressesøgning");
            // Sets only the initial value; after the first render the script and the user own the
            // box's contents.
            builder.AddAttribute(11, "value", InitialString);
            builder.AddAttribute(12, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
            // Captured so OnAfterRenderAsync can focus the box.
            builder.AddElementReferenceCapture(13, element => inputRef = element);
            builder.CloseElement();

            // A validation message is rendered only when the parent supplies an expression to
            // validate.
            if (ValueExpression != null)
            {
                builder.OpenComponent<ValidationMessage<string>>(14);
                builder.AddComponentParameter(15, "For", ValueExpression);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// firstRender is not checked, but because ShouldRender returns false only the first render
        /// reaches this method, so the module is imported and attached once.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Import the JavaScript module
            Module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./Shared/AddressSearch/SytenexDawaAddressPicker.razor.js");
            // The method name is passed so the script knows which static .NET method to invoke
            // with the chosen address.
            await Module.InvokeVoidAsync("addressAutocomplete", InvokableMethodName);
            await inputRef.FocusAsync();
            await base.OnAfterRenderAsync(firstRender);
        }

        /*
         * The auto-complete widget is added and manged directly by live JavaScript code.
         * This does however mean, that Blazor will not monitor the rendered HTML for changes,
         * hence we can safely skip re-rendering that component.
         * 
         * This is a trick used to increase performance, by circumventing the Diffing engine.
         */
        protected override bool ShouldRender()
        {
            return false;
        }

        private async Task OnInput()
        {
            // Invoking the callback also re-renders the receiving parent, so its submit button
            // becomes disabled immediately. A callback the parent never set does nothing.
            await DisableSave.InvokeAsync();
        }
    }
}
#pragma warning restore CS8618
