/*
 * Backs an admin modal that creates or edits an invitation and chooses the roles it grants.
 * Initialization loads grantable companies, invitation-grantable roles, all roles and
 * company-scoped role links, then builds the role options from the invitation's company.
 * UpdateRoleOptions rebuilds those options only when the invitation's company differs from the
 * cached one. Adding and removing roles change Invitation.Roles in place, while submit, delete and
 * resend go through the invitation service.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.Badges;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Shared;

namespace Fenrerix.Client.Pages.AdminPages;

[Layout(typeof(AdminLayout))]
public partial class InvitationModal
{
    [Parameter]
    public InvitationModel Invitation { get; set; } = null!;

    [Inject]
    private IInvitationService InvitationService { get; set; } = null!;

    [Inject]
    private ICompanyService CompanyService { get; set; } = null!;

    [Inject]
    private IRoleService RoleService { get; set; } = null!;

    [CascadingParameter] public BlazoredModalInstance ModalInstance { get; set; } = null!;

    [Parameter]
    public ModalAction ModalAction { get; set; }

    /// <summary>
    /// Reading this label throws for any action other than Create or Modify.
    /// </summary>
    private string ModalActionName => ModalAction switch
    {
        ModalAction.Create => "Opret ny",
        ModalAction.Modify => "Redigér",
        _ => throw new ArgumentOutOfRangeException()
    };

    // Used to store all grantable roles in the fresh invitation
    private List<RoleModel> _rolesGrantableByInvitation = [];

    // Used to store all existing roles
    private List<RoleModel> _allRoles = [];

    private List<CompanyScopedRole> _companyScopedRoles = [];

    private List<CompanyInfo>? _companies;

    /// <summary>
    /// Holds the company the current _roleOptions were built for, so UpdateRoleOptions can skip
    /// unchanged selections.
    /// </summary>
    private Guid? _companyId;

    /// <summary>
    /// Stays empty until a company is set, and keeps its last contents if the company is later
    /// cleared, because it is only assigned when _companyId is non-null.
    /// </summary>
    private List<RoleModel> _roleOptions = [];
    public RoleModel ChosenRole = new();

    protected override async Task OnInitializedAsync()
    {
        _companyId = Invitation.CompanyId;

        // Companies are fetched only if not already loaded.
        if (_companies is null)
        {
            _companies = (await CompanyService.GetAllGrantableAsInfo()).ToList();
        }

        var rolesGrantableByInvitation = await RoleService.GetRolesGrantableInInvitation();
        _rolesGrantableByInvitation = rolesGrantableByInvitation.ToList();

        var roles = await RoleService.GetRolesAsync();
        _allRoles = roles.ToList();

        // Get data for companies and their specific roles
        var companyScopedRoles = await RoleService.GetCompanyScopedRoles();
        _companyScopedRoles = companyScopedRoles.ToList();

        // If a company is already selected, show that company specific roles
        if (_companyId != null)
            _roleOptions = _companyScopedRoles.Any(x => x.CompanyId == _companyId)
                ? _allRoles.Where(x => _companyScopedRoles.Any(csr => x.RoleName == csr.RoleName && csr.CompanyId == _companyId)).ToList()
                : _rolesGrantableByInvitation;

        await base.OnInitializedAsync();

    }

    protected async Task UpdateRoleOptions()
    {
        // With companies A and B where only A has scoped roles, picking A offers the roles whose
        // name is scoped to A, while picking B falls back to the invitation-grantable list itself,
        // not a copy.
        if (Invitation.CompanyId != _companyId)
        {
            _companyId = Invitation.CompanyId;
            if (_companyId != null)
                _roleOptions = _companyScopedRoles.Any(x => x.CompanyId == _companyId)
                    ? _allRoles.Where(x => _companyScopedRoles.Any(csr => x.RoleName == csr.RoleName && csr.CompanyId == _companyId)).ToList()
                    : _rolesGrantableByInvitation;
        }
    }

    private void AddRole()
    {
        // An empty name means nothing was picked. Single throws unless exactly one role in
        // _allRoles has that name.
        if (!string.IsNullOrEmpty(ChosenRole.RoleName))
        {
            Invitation.Roles.Add(_allRoles.Single(x => x.RoleName == ChosenRole.RoleName));
        }
        ChosenRole = new RoleModel();
    }

    private void RemoveRole(RoleModel role)
    {
        Invitation.Roles.Remove(role);
        ChosenRole = new RoleModel();
    }

    private void Close()
    {
        ModalInstance.CloseAsync(ModalResult.Cancel());
    }

    private async Task HandleValidSubmit()
    {
        // For Modify no service call is made; the edits stay on the Invitation object passed in.
        if (ModalAction == ModalAction.Create)
        {
            await InvitationService.CreateInvitation(Invitation);
        }

        Close();
    }

    private async Task DeleteAsync()
    {
        await InvitationService.RemoveInvitation(Invitation.InvitationId);
        Close();
    }

    private async Task ResendInvitation()
    {
        await InvitationService.ResendInvitation(Invitation.InvitationId);
        // Only the local status is updated after the resend; nothing is reloaded.
        Invitation.EmailInvitationStatus = EmailInvitationStatusType.Sent;
    }
}
