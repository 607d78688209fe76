/*
 * Copies an address from an AddressModel into the injured-party form model, then notifies
 * whichever editing host is present about the four changed fields.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Fenrerix.Client.Shared;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public partial class InjuredPartyCaseCardForm : CaseCardForm<InjuredPartyCaseCardModel>
{
    [CascadingParameter]
    public EditModal<InjuredPartyCaseCardModel, InjuredPartyCaseCardForm> EditModal { get; set; }

    [CascadingParameter(Name = "WizardEditContext")]
    public EditContext WizardEditContext { get; set; }

    async Task UpdateAddress(AddressModel addressModel)
    {
        Model.Address = addressModel.Address;
        Model.City = addressModel.City;
        Model.PostalCode = addressModel.PostalCode;
        Model.Country = addressModel.Country;

        // The property names double as field identifiers for the change notifications below.
        var addressProperties = new[] { nameof(Model.Address), nameof(Model.City), nameof(Model.PostalCode), nameof(Model.Country) };

        // A cascaded wizard EditContext takes precedence; the EditModal is used only when no
        // wizard context is supplied.
        if (WizardEditContext is not null)
        {
            foreach (var property in addressProperties)
            {
                // Notifying each field separately lets validation and modified-state tracking
                // react to every address field.
                WizardEditContext.NotifyFieldChanged(WizardEditContext.Field(property));
            }
        }
        else
        {
            EditModal.UpdateModal(addressProperties);
        }
    }
}
