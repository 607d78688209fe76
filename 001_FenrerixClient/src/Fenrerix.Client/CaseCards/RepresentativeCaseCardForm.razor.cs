/*
 * Backs a form for a representative case card. On initialisation it looks up the display name of
 * the linked user, if there is one. It can also ask the representative service to resend the email
 * invitation, after which the model's invitation status is marked as sent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Models.CaseCards;
using Fenrerix.Client.Services;
using Fenrerix.Domain.Core;
using Fenrerix.Client.Shared;

namespace Fenrerix.Client.CaseCards;

public partial class RepresentativeCaseCardForm : CaseCardForm<RepresentativeCaseCardModel>
{
    private string? _userName { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // Without a user id no lookup is made and the name stays null.
        if (Model.UserId != null)
        {
            var userInfo = await _userService.GetUserInfoAsync(Model.UserId.Value);
            _userName = userInfo?.Name;
        }

        await base.OnInitializedAsync();
    }

    [Inject]
    private IUserService _userService { get; set; } = null!;

    [Inject]
    private IRepresentativeService RepresentativeService { get; set; } = null!;

    private async Task ResendInvitation()
    {
        await RepresentativeService.ResendInvitation(CaseFile.CaseFileId, Model.CaseCardId);
        // Set only after the resend call finishes, so an exception leaves the status unchanged.
        Model.EmailInvitationStatus = EmailInvitationStatusType.Sent;
    }
}
