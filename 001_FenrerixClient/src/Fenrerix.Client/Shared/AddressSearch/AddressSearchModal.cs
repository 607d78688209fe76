/*
 * Shows an address-search dialog whose form holds a SytenexDawaAddressPicker bound to the given
 * AddressModel. When an address is picked, the picker's JavaScript calls the static
 * UpdateAddressModel. That call goes through the static UpdateModelFunc delegate, which
 * OnInitializedAsync points at this instance's UpdateModel. UpdateModel fills Model and enables
 * the submit button. Typing in the picker disables the button again through DisableSave. A valid
 * submit closes the modal with Ok(Model), and both close buttons close it with Cancel.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Fenrerix.Models;
using Fenrerix.Shared;

#pragma warning disable CS8618
namespace Fenrerix.Client.Shared.AddressSearch
{
    public class AddressSearchModal : ComponentBase
    {
        /// <summary>
        /// Static, so every modal shares one slot, and each OnInitializedAsync overwrites it.
        /// JavaScript calls therefore reach the most recently initialized instance. Until an
        /// instance initializes the delegate is null, and the null-forgiving invoke in
        /// UpdateAddressModel would throw.
        /// </summary>
        private static Func<ResultAddress, Task>? UpdateModelFunc;

        [Parameter]
        public AddressModel Model { get; set; }

        [Parameter]
        public string? Title { get; set; }

        [CascadingParameter]
        public BlazoredModalInstance ModalInstance { get; set; }

        /// <summary>
        /// Read at render time into the submit button's disabled attribute. It starts true and only
        /// UpdateModel sets it false.
        /// </summary>
        public bool SaveDisabled { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing at all is rendered while Model is null, so the form and picker only appear
            // once a model is supplied.
            if (Model != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "modal");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "modal-content address-content rounded-0 p-1 address-dialog modal-dialog");

                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "modal-header");
                builder.OpenElement(6, "h5");
                builder.AddAttribute(7, "class", "modal-title");
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "fw-bold");
                builder.AddContent(10, Title);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(11, "button");
                builder.AddAttribute(12, "type", "button");
                builder.AddAttribute(13, "class", "btn-close");
                // The header close button and the footer manual-entry button share
                // CloseModalAsync, so both return a Cancel result and never hand Model back.
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModalAsync));
                builder.AddAttribute(15, "aria-label", "Luk");
                builder.CloseElement();
                builder.CloseElement();

                // EditForm validates Model with the data-annotation attributes via the
                // DataAnnotationsValidator below, and calls HandleValidSubmit only when validation
                // passes.
                builder.OpenComponent<EditForm>(16);
                builder.AddComponentParameter(17, "Model", Model);
                builder.AddComponentParameter(18, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                builder.AddComponentParameter(19, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenComponent<DataAnnotationsValidator>(20);
                    formBuilder.CloseComponent();

                    formBuilder.OpenElement(21, "div");
                    formBuilder.AddAttribute(22, "class", "modal-body d-flex flex-column gap-3");
                    formBuilder.OpenComponent<SytenexDawaAddressPicker>(23);
                    // Raised by the picker on every keystroke, so text that was typed but not
                    // chosen from the suggestions cannot be submitted.
                    formBuilder.AddComponentParameter(24, "DisableSave", EventCallback.Factory.Create(this, DisableSave));
                    // Seeds the search box with the model's current address text. Because the
                    // picker never re-renders, later changes to Model.Address do not reach the
                    // box.
                    formBuilder.AddComponentParameter(25, "InitialString", Model.Address);
                    formBuilder.CloseComponent();
                    formBuilder.CloseElement();

                    formBuilder.OpenElement(26, "div");
                    formBuilder.AddAttribute(27, "class", "modal-footer");
                    formBuilder.OpenElement(28, "button");
                    formBuilder.AddAttribute(29, "type", "submit");
                    formBuilder.AddAttribute(30, "class", "btn btn-primary");
                    // A false bool makes Blazor leave the disabled attribute out entirely, which
                    // enables the button.
                    formBuilder.AddAttribute(31, "disabled", SaveDisabled);
                    formBuilder.AddContent(32, "Udfyld");
                    formBuilder.CloseElement();
                    formBuilder.OpenElement(33, "button");
                    formBuilder.AddAttribute(34, "type", "button");
                    formBuilder.AddAttribute(35, "class", "btn btn-secondary");
                    formBuilder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModalAsync));
                    formBuilder.AddContent(37, "Indtast manuelt");
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                }));
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        protected override Task OnInitializedAsync()
        {
            SaveDisabled = true;
            // Registers this instance as the target of the JavaScript callback; it must run before
            // the picker's script can deliver a selection.
            UpdateModelFunc = UpdateModel;
            return base.OnInitializedAsync();
        }

        /*
		 * This workaround is necessary due to a bug in the Blazor Framework:
		 * https://github.com/dotnet/aspnetcore/issues/49653
		 * https://github.com/dotnet/aspnetcore/issues/50457
		 * 
		 * This allows us to invoke non-static methods from Blazor, for updating the UI.
		 */
        [JSInvokable("UpdateAddressModel")]
        public static async Task UpdateAddressModel(ResultAddress selectedAddress)
        {
            await UpdateModelFunc!.Invoke(selectedAddress);
        }

        private async Task UpdateModel(ResultAddress selectedAddress)
        {
            // new Guid throws if the selected id is not a valid GUID string, and in that case
            // Model is left unchanged.
            Model.AccessAddressId = new Guid(selectedAddress.AccessAddressId);
            Model.Address = AddressFormatter.FormatAddress(selectedAddress.Road, selectedAddress.Number, selectedAddress.Floor, selectedAddress.Door, selectedAddress.SupplementalCity);
            // When the selection carries no municipality code, the model keeps whatever code it
            // already had instead of being blanked.
            if (!string.IsNullOrEmpty(selectedAddress.MunicipalityCode))
            {
                Model.MunicipalityCode = selectedAddress.MunicipalityCode;
            }

            Model.PostalCode = selectedAddress.Postal;
            Model.City = selectedAddress.City;
            // The country is fixed to a constant regardless of the selection.
            Model.Country = "Danmark";
            SaveDisabled = false;
            // The call arrives from JavaScript rather than from a Blazor event handler, so no
            // render happens on its own. This explicit render is what enables the submit button.
            StateHasChanged();
        }

        private async Task CloseModalAsync()
        {
            await ModalInstance.CloseAsync(ModalResult.Cancel());
        }
        private async Task HandleValidSubmit()
        {
            // Returns the same Model instance that was passed in, already changed in place by
            // UpdateModel.
            await ModalInstance.CloseAsync(ModalResult.Ok(Model));
        }

        private void DisableSave()
        {
            SaveDisabled = true;
        }
    }
}
#pragma warning restore CS8618
