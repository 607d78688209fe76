/*
 * Modal, built in code, for editing a user's company roles. On initialization it snapshots the
 * user's role list and fetches the roles the current user may grant. Each company then shows its
 * roles as badges, removable only when grantable, plus a select of the grantable roles the user
 * lacks there. Adding and removing change User.UserCompanyRoles in place. Save sends the whole
 * user to IUserService and closes with Ok; Cancel and the header close button restore the
 * snapshot.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.Badges;
using Fenrerix.Models;

namespace Fenrerix.Client.Pages.AdminPages
{
    /// <summary>
    /// Grants and revokes a user's roles in the companies the user belongs to. Opened from UserList, which
    /// reloads its page unless the modal was cancelled. Only roles the current user may grant can be added or removed.
    /// </summary>
    public class UserEditModal : ComponentBase
    {
        /// <summary>
        /// Cascaded by Blazored.Modal. It closes the modal with Ok after a save, or cancels it.
        /// </summary>
        [CascadingParameter] public BlazoredModalInstance ModalInstance { get; set; }

        [Parameter] public UserModel User { get; set; }

        /// <summary>
        /// All roles, by role name.
        /// </summary>
        [Parameter] public IDictionary<string, RoleModel> AllRoles { get; set; } = new Dictionary<string, RoleModel>();

        [Inject] private IRoleService _roleService { get; set; }
        [Inject] private IUserService _userService { get; set; }

        /// <summary>
        /// A separate list holding the same role entries as at initialization. Cancel puts it back,
        /// and Companies uses it to keep emptied companies listed.
        /// </summary>
        private List<UserCompanyRoleModel> _originalRoles = new();
        /// <summary>
        /// Empty until the fetch in OnInitializedAsync completes. Until then every role renders as
        /// a plain badge and no role select is shown.
        /// </summary>
        private IList<RoleModel> _grantableRoles = new List<RoleModel>();
        /// <summary>
        /// Holds each company's pending select choice, keyed by CompanyId. A missing or empty entry
        /// means nothing is chosen, which disables that company's add button.
        /// </summary>
        private readonly Dictionary<Guid, string> _chosenRoleNames = new();
        /// <summary>
        /// Set when the last save threw. It shows the error line under the buttons until the next
        /// save attempt clears it.
        /// </summary>
        private bool _isInErrorState;

        // The companies stay listed even when all their roles are removed, so roles can be added back.
        private IEnumerable<CompanyModel> Companies => _originalRoles
            .Concat(User.UserCompanyRoles)
            .DistinctBy(x => x.CompanyId)
            .Select(x => x.Company ?? new CompanyModel(x.CompanyId, null, null));

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Renders nothing until the User parameter is set.
            if (User is null)
            {
                return;
            }

            builder.OpenComponent<SytenexModalBase>(0);
            builder.AddComponentParameter(1, "HeaderTitle", "Redigér");
            // Falls back to the word "bruger" when the user has no name.
            builder.AddComponentParameter(2, "HeaderTitleBold", string.IsNullOrEmpty(User.Name) ? "bruger" : User.Name);
            // The header close also runs Cancel, so closing that way restores the original roles
            // too.
            builder.AddComponentParameter(3, "Close", EventCallback.Factory.Create(this, Cancel));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(modalContent =>
            {
                modalContent.OpenElement(5, "div");
                modalContent.AddAttribute(6, "class", "modal-body d-flex flex-column gap-3");

                modalContent.OpenElement(7, "div");
                modalContent.AddAttribute(8, "class", "row");
                AddDisplayField(modalContent, 9, "col-6", "Navn", User.Name);
                AddDisplayField(modalContent, 10, "col-6", "E-mail", User.Email);
                modalContent.CloseElement();

                if (User.Cvr != null)
                {
                    modalContent.OpenElement(11, "div");
                    modalContent.AddAttribute(12, "class", "row");
                    AddDisplayField(modalContent, 13, "col-6", "CVR-nummer", User.Cvr);
                    modalContent.CloseElement();
                }

                // Companies is re-evaluated each time it is used. With no roles, original or
                // added, only this notice appears.
                if (!Companies.Any())
                {
                    modalContent.AddMarkupContent(14, "<p class=\"text-muted fst-italic mb-0\">Brugeren har ingen roller i et selskab.</p>");
                }

                foreach (var company in Companies)
                {
                    // Each company gets its own region, so BuildCompanyRoles can number its frames
                    // from 0 without clashing with this builder's sequence numbers.
                    modalContent.OpenRegion(15);
                    BuildCompanyRoles(modalContent, company);
                    modalContent.CloseRegion();
                }

                modalContent.CloseElement();

                modalContent.OpenElement(40, "div");
                modalContent.AddAttribute(41, "class", "modal-footer d-flex flex-column align-items-end");
                modalContent.OpenElement(42, "div");
                modalContent.OpenElement(43, "button");
                modalContent.AddAttribute(44, "type", "button");
                modalContent.AddAttribute(45, "class", "btn btn-primary");
                modalContent.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                modalContent.AddContent(47, "Gem");
                modalContent.CloseElement();
                modalContent.OpenElement(48, "button");
                modalContent.AddAttribute(49, "type", "button");
                modalContent.AddAttribute(50, "class", "btn btn-secondary ms-2");
                modalContent.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                modalContent.AddContent(52, "Annuller");
                modalContent.CloseElement();
                modalContent.CloseElement();
                // The error sits in the footer under the buttons. A failed save leaves the modal
                // open with its edits and this message.
                if (_isInErrorState)
                {
                    modalContent.AddMarkupContent(53, "<div class=\"text-danger\">Brugerens roller kunne ikke gemmes.</div>");
                }
                modalContent.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders one company's block. roles holds the user's current roles in that company, and
        /// options holds every grantable role the user does not hold there. For example, grantable
        /// A, B and C with held roles A and X give options B and C; A shows as a removable badge
        /// and X as a plain one.
        /// </summary>
        private void BuildCompanyRoles(RenderTreeBuilder builder, CompanyModel company)
        {
            var roles = User.UserCompanyRoles.Where(x => x.CompanyId == company.CompanyId).ToList();
            var options = _grantableRoles.Where(x => roles.All(r => r.RoleName != x.RoleName)).ToList();
            _chosenRoleNames.TryGetValue(company.CompanyId, out var chosenRoleName);

            builder.OpenElement(0, "div");
            // Keys the block by company, so Blazor matches each company's block and its select
            // across re-renders even if the company list shifts.
            builder.SetKey(company.CompanyId);
            builder.OpenElement(1, "label");
            builder.AddAttribute(2, "class", "form-label");
            builder.AddContent(3, company.Name ?? company.CvrNumber);
            builder.CloseElement();

            builder.OpenComponent<BadgeContainer>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(badges =>
            {
                foreach (var role in roles)
                {
                    if (IsGrantable(role.RoleName))
                    {
                        badges.OpenComponent<ButtonBadge>(6);
                        badges.AddComponentParameter(7, "BadgeText", RoleDisplayName(role));
                        badges.AddComponentParameter(8, "AriaLabel", "Fjern rolle");
                        // The lambda captures this role entry. RemoveRole takes it out of
                        // User.UserCompanyRoles, and the next render drops the badge and offers
                        // the role in the select again.
                        badges.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveRole(role)));
                        badges.AddComponentParameter(10, "Icon", "fa-regular fa-trash-can");
                        badges.CloseComponent();
                    }
                    else
                    {
                        badges.OpenComponent<TextBadge>(11);
                        badges.AddComponentParameter(12, "BadgeText", RoleDisplayName(role));
                        badges.CloseComponent();
                    }
                }
            }));
            builder.CloseComponent();

            // No select is shown when there is nothing left to add, including before the grantable
            // roles have loaded.
            if (options.Any())
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "d-flex mt-2");
                builder.OpenElement(15, "select");
                builder.AddAttribute(16, "class", "form-select");
                builder.AddAttribute(17, "aria-label", "Vælg en rolle");
                // An empty value selects the disabled placeholder option. After a role is added
                // and its choice removed, the select therefore resets.
                builder.AddAttribute(18, "value", chosenRoleName ?? "");
                // Only records the choice; nothing is added until the button is pressed.
                builder.AddAttribute(19, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _chosenRoleNames[company.CompanyId] = e.Value?.ToString()));
                builder.AddMarkupContent(20, "<option disabled value=\"\">Vælg en rolle</option>");
                foreach (var option in options)
                {
                    builder.OpenElement(21, "option");
                    builder.AddAttribute(22, "value", option.RoleName);
                    builder.AddContent(23, option.DisplayName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "type", "button");
                builder.AddAttribute(26, "class", "btn btn-primary ms-3 text-nowrap");
                // Disabled while no role is chosen for this company, and AddRole checks this
                // again.
                builder.AddAttribute(27, "disabled", string.IsNullOrEmpty(chosenRoleName));
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddRole(company)));
                builder.AddMarkupContent(29, "<i class=\"fa-regular fa-plus\"></i> Tilføj");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Wraps the field in a region opened at the caller's sequence number. Its fixed inner
        /// numbers 0 to 4 then stay distinct when it is called for several fields.
        /// </summary>
        private static void AddDisplayField(RenderTreeBuilder builder, int sequence, string cssClass, string label, string value)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<SytenexDisplayField>(0);
            builder.AddComponentParameter(1, "class", cssClass);
            builder.AddComponentParameter(2, "Label", label);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(field => field.AddContent(4, value)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // Taken before the await, so it holds the roles as they were when the modal opened.
            _originalRoles = User.UserCompanyRoles.ToList();
            _grantableRoles = await _roleService.GetRolesGrantableByCurrentUser();
        }

        private bool IsGrantable(string roleName) => _grantableRoles.Any(x => x.RoleName == roleName);

        /// <summary>
        /// Uses the entry's own Role first, then the AllRoles entry for its name, then the raw role
        /// name.
        /// </summary>
        private string RoleDisplayName(UserCompanyRoleModel role) =>
            role.Role?.DisplayName
            ?? (role.RoleName != null && AllRoles.TryGetValue(role.RoleName, out var r) ? r.DisplayName : role.RoleName);

        private void AddRole(CompanyModel company)
        {
            // Returns without any change when nothing is chosen for this company.
            if (!_chosenRoleNames.TryGetValue(company.CompanyId, out var roleName) || string.IsNullOrEmpty(roleName))
            {
                return;
            }

            User.UserCompanyRoles.Add(new UserCompanyRoleModel
            {
                UserId = User.UserId,
                RoleName = roleName,
                Role = AllRoles.TryGetValue(roleName, out var role) ? role : _grantableRoles.First(x => x.RoleName == roleName),
                CompanyId = company.CompanyId,
                Company = company
            });
            // Clearing the choice resets this company's select to its placeholder.
            _chosenRoleNames.Remove(company.CompanyId);
        }

        private void RemoveRole(UserCompanyRoleModel role)
        {
            // The company stays listed through Companies even if this was its last role.
            User.UserCompanyRoles.Remove(role);
        }

        private async Task Save()
        {
            _isInErrorState = false;
            try
            {
                // Sends User as edited, with its full role list, in one call.
                await _userService.UpdateUserWithRolesAsync(User);
            }
            catch (Exception)
            {
                // Any exception is caught. The edits stay in User and the modal stays open for
                // another try or a Cancel.
                _isInErrorState = true;
                return;
            }

            // Closes only after a successful update, with Ok so the caller can tell it apart from
            // a cancel.
            await ModalInstance.CloseAsync(ModalResult.Ok());
        }

        private async Task Cancel()
        {
            // The user object is the row shown in UserList: put its roles back as they were.
            User.UserCompanyRoles = _originalRoles;
            await ModalInstance.CancelAsync();
        }
    }
}
