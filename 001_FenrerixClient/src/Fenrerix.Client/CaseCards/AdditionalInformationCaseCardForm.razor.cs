/*
 * Prepares the additional-information form: after base setup, a card being added gets a fresh
 * identifier, then the current user's profile is loaded into User.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public partial class AdditionalInformationCaseCardForm : CaseCardForm<AdditionalInformationCaseCardModel>
{
    [Inject]
    private IUserService UserService { get; set; }

    public UserModel User { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        if (this.EditMode == Shared.FormMode.AddNew)
        {
            // Only new cards get an identifier here; a card being edited keeps its own.
            Model.CaseCardId = Guid.NewGuid();
        }

        User = await UserService.GetUserProfileAsync();
    }
}
