/*
 * Builds the Blazor edit form for a damage location: an address lookup, then postal code, city,
 * municipality and country inputs, all bound to the inherited Model. On initialization it loads a
 * municipality dictionary keyed by code. When that dictionary is null or empty, the municipality
 * is shown as a read-only text field; otherwise it is a required select keyed by code. Picking an
 * address copies its fields into Model and looks up the municipality name from its code. It then
 * reports the changed fields to the wizard's EditContext if one is cascaded, and otherwise to the
 * cascading EditModal. Every input gets RemoveAccessAddressId as its extra value-changed callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.IdentityModel.Tokens;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using System.Linq.Expressions;

namespace Fenrerix.Client.CaseCards
{
    public class DamageLocationCaseCardForm : CaseCardForm<DamageLocationCaseCardModel>
    {
        /// <summary>
        /// Maps municipality code to municipality name: TryGetValue looks names up by code, and the
        /// select uses Key as its value and shows Value. It stays null until the fetch in
        /// OnInitializedAsync completes, so every reader checks for null.
        /// </summary>
        protected IDictionary<string, string>? DanishMunicipalities;

        /// <summary>
        /// Used only by UpdateAddress, and only when WizardEditContext is null.
        /// </summary>
        [CascadingParameter]
        public EditModal<DamageLocationCaseCardModel, DamageLocationCaseCardForm> EditModal { get; set; }

        /// <summary>
        /// Whether this named cascade is present decides how UpdateAddress reports field changes.
        /// </summary>
        [CascadingParameter(Name = "WizardEditContext")]
        public EditContext? WizardEditContext { get; set; }

        [Inject]
        private IDataforsyningenClient DataforsyningenClient { get; set; }

        /// <summary>
        /// Passed on to the address input as OpenModalAsDefault.
        /// </summary>
        [Parameter]
        public bool OpenModalByDefault { get; set; } = true;

        [Parameter]
        public bool HideAlert {  get; set; }

        /// <summary>
        /// Municipalities are loaded before the base initialization runs. Blazor can render while
        /// this await is pending, and BuildRenderTree then takes the read-only municipality branch.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            DanishMunicipalities = await DataforsyningenClient.GetMunicipalitiesAsync();
            // Because the fallback uses ??=, a municipality name already on the model is kept, and
            // the placeholder text is written only when the name is null.
            if (DanishMunicipalities.IsNullOrEmpty())
            {
                // Municipality service did not work as intended
                Model.MunicipalityName ??= "Kommune ikke tilgængelig";
            }
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Wired to the select's OnChange, so it re-resolves the name from whatever
        /// MunicipalityCode the model holds at that moment.
        /// </summary>
        private void UpdateMunicipalityInfo()
        {
            TrySetModelMunicipality(Model?.MunicipalityCode);
        }

        /// <summary>
        /// Runs when the address input reports a chosen address. It overwrites all five address
        /// fields, even with null values from the picked address, before resolving the
        /// municipality.
        /// </summary>
        private async Task UpdateAddress(AddressModel addressModel)
        {
            Model.AccessAddressId = addressModel.AccessAddressId;
            Model.Address = addressModel.Address;
            Model.City = addressModel.City;
            Model.PostalCode = addressModel.PostalCode;
            Model.Country = addressModel.Country;            
            string? municipalityCode = addressModel.MunicipalityCode;
            TrySetModelMunicipality(municipalityCode);

            // if wizard, we need to notify a change using the WizardEditContext
            // else we can just notify the modal
            string[] updatedFieldsAfterAddressInput = ["Address", "City", "PostalCode", "Country", "MunicipalityCode", "MunicipalityName"];
            if (WizardEditContext is not null)
            {
                foreach (var updatedField in updatedFieldsAfterAddressInput)
                {
                    // Each field is notified separately, so the wizard's validation and
                    // field-state tracking see all six changes.
                    WizardEditContext.NotifyFieldChanged(WizardEditContext.Field(updatedField));
                }
            }
            else
            {
                this.EditModal.UpdateModal(updatedFieldsAfterAddressInput);
            }
        }

        /// <summary>
        /// Writes code and name together, or not at all. A blank code, a null dictionary, or a code
        /// missing from the dictionary leaves both previous values in place. For example, if the
        /// dictionary holds only key "A", then passing "B" changes nothing.
        /// </summary>
        private void TrySetModelMunicipality(string? municipalityCode)
        {
            if(municipalityCode.IsNullOrWhiteSpace() == false)
            {
                if (DanishMunicipalities?.TryGetValue(municipalityCode, out var municipalityName) == true)
                {
                    Model.MunicipalityCode = municipalityCode;
                    Model.MunicipalityName = municipalityName;
                }
            }
        }

        /// <summary>
        /// Clears the link to a picked address. Every input calls this on a value change, so
        /// manually edited data is no longer tied to that address id.
        /// </summary>
        private void RemoveAccessAddressId()
        {
            Model.AccessAddressId = null;
        }

        /// <summary>
        /// The sequence numbers are hard-coded and must stay unique and fixed per position, because
        /// Blazor's diffing matches frames by them. The two municipality branches use separate
        /// ranges (32–45 and 46–54), so switching branches replaces the component instead of
        /// reusing it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-body d-flex flex-column gap-3");

            builder.OpenComponent<SytenexAddressInput>(2);
            builder.AddComponentParameter(3, "Label", "Adresse");
            builder.AddComponentParameter(4, "AddressChosen", EventCallback.Factory.Create<AddressModel>(this, UpdateAddress));
            builder.AddComponentParameter(5, "ExtraValueChangedCallback", EventCallback.Factory.Create<string>(this, RemoveAccessAddressId));
            builder.AddComponentParameter(6, "OpenModalAsDefault", OpenModalByDefault);
            // A new AddressModel is built on every render, carrying only the current address text.
            builder.AddComponentParameter(7, "Model", new AddressModel { Address = Model?.Address });
            builder.AddComponentParameter(8, "Value", Model.Address);
            builder.AddComponentParameter(9, "ValueChanged", (EventCallback<string>?)EventCallback.Factory.Create<string>(this, value => Model.Address = value));
            builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<string>>)(() => Model.Address));
            builder.CloseComponent();
            builder.AddMarkupContent(11, "\r\n\r\n    ");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "row");

            builder.OpenComponent<SytenexInputText>(14);
            builder.AddComponentParameter(15, "class", "col-4");
            builder.AddComponentParameter(16, "Label", "Postnummer");
            builder.AddComponentParameter(17, "ExtraValueChangedCallback", EventCallback.Factory.Create<string>(this, RemoveAccessAddressId));
            builder.AddComponentParameter(18, "Value", Model.PostalCode);
            builder.AddComponentParameter(19, "ValueChanged", (EventCallback<string>?)EventCallback.Factory.Create<string>(this, value => Model.PostalCode = value));
            builder.AddComponentParameter(20, "ValueExpression", (Expression<Func<string>>)(() => Model.PostalCode));
            builder.CloseComponent();
            builder.AddMarkupContent(21, "\r\n        ");

            builder.OpenComponent<SytenexInputText>(22);
            builder.AddComponentParameter(23, "class", "col-8");
            builder.AddComponentParameter(24, "Label", "By");
            builder.AddComponentParameter(25, "ExtraValueChangedCallback", EventCallback.Factory.Create<string>(this, RemoveAccessAddressId));
            builder.AddComponentParameter(26, "Value", Model.City);
            builder.AddComponentParameter(27, "ValueChanged", (EventCallback<string>?)EventCallback.Factory.Create<string>(this, value => Model.City = value));
            builder.AddComponentParameter(28, "ValueExpression", (Expression<Func<string>>)(() => Model.City));
            builder.CloseComponent();

            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n    \r\n    ");

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "row");

            // The select is built only when municipalities loaded. Otherwise the read-only text
            // field below shows MunicipalityName, which may hold the placeholder set in
            // OnInitializedAsync.
            if (DanishMunicipalities != null && !DanishMunicipalities.IsNullOrEmpty())
            {
                builder.OpenComponent<SytenexInputSelect<KeyValuePair<string, string>, string>>(32);
                builder.AddComponentParameter(33, "class", "col-4");
                builder.AddComponentParameter(34, "IsRequired", true);
                // The select's bound value is the municipality code, matching
                // Model.MunicipalityCode.
                builder.AddComponentParameter(35, "ValueSelector", new Func<KeyValuePair<string, string>, string>(x => x.Key));
                builder.AddComponentParameter(36, "Label", "Kommune");
                // Options are sorted by municipality name, not by code.
                builder.AddComponentParameter(37, "AllOptions", (IEnumerable<KeyValuePair<string, string>>)DanishMunicipalities.OrderBy(x => x.Value));
                builder.AddComponentParameter(38, "ExtraValueChangedCallback", EventCallback.Factory.Create(this, RemoveAccessAddressId));
                builder.AddComponentParameter(39, "OnChange", EventCallback.Factory.Create(this, UpdateMunicipalityInfo));
                builder.AddComponentParameter(40, "IsReadOnly", false);
                builder.AddComponentParameter(41, "Value", Model.MunicipalityCode);
                builder.AddComponentParameter(42, "ValueChanged", (EventCallback<string>?)EventCallback.Factory.Create<string>(this, value => Model.MunicipalityCode = value));
                builder.AddComponentParameter(43, "ValueExpression", (Expression<Func<string>>)(() => Model.MunicipalityCode));
                // Each option shows the municipality name, while its value stays the code.
                builder.AddAttribute(44, "ItemTemplate", (RenderFragment<KeyValuePair<string, string>>)(municipalityKeyValuePair => itemBuilder =>
                {
                    itemBuilder.AddContent(45, municipalityKeyValuePair.Value);
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SytenexInputText>(46);
                builder.AddComponentParameter(47, "class", "col-4");
                builder.AddComponentParameter(48, "IsRequired", false);
                builder.AddComponentParameter(49, "Label", "Kommune");
                builder.AddComponentParameter(50, "ExtraValueChangedCallback", EventCallback.Factory.Create<string>(this, RemoveAccessAddressId));
                // Read-only here because, without the dictionary, no name could be checked against
                // a code.
                builder.AddComponentParameter(51, "IsReadOnly", true);
                builder.AddComponentParameter(52, "Value", Model.MunicipalityName);
                builder.AddComponentParameter(53, "ValueChanged", (EventCallback<string>?)EventCallback.Factory.Create<string>(this, value => Model.MunicipalityName = value));
                builder.AddComponentParameter(54, "ValueExpression", (Expression<Func<string>>)(() => Model.MunicipalityName));
                builder.CloseComponent();
            }

            builder.OpenComponent<SytenexInputText>(55);
            builder.AddComponentParameter(56, "class", "col-4");
            builder.AddComponentParameter(57, "Label", "Land");
            builder.AddComponentParameter(58, "ExtraValueChangedCallback", EventCallback.Factory.Create<string>(this, RemoveAccessAddressId));
            builder.AddComponentParameter(59, "Value", Model.Country);
            builder.AddComponentParameter(60, "ValueChanged", (EventCallback<string>?)EventCallback.Factory.Create<string>(this, value => Model.Country = value));
            builder.AddComponentParameter(61, "ValueExpression", (Expression<Func<string>>)(() => Model.Country));
            builder.CloseComponent();

            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
