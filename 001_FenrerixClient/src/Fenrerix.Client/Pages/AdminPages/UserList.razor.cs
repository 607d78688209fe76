/*
 * An admin page that lists users in a paged, searchable table, with filtering by role and a choice
 * of sort order, and opens a modal to edit a user. Search state comes from the query string (side,
 * term, rolle, sorter, faldende) and is bound to parameters. Each time parameters are set, a
 * request URI is built from them and the users plus pagination are fetched. The search bar, role
 * filter, reset control, sort selector and pager all share one callback. That callback re-reads
 * the browser URL, copies its values into the same parameters and searches again. A confirmed edit
 * in the modal reloads the current page of results.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.Badges;
using Fenrerix.Client.Shared.Search;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Shared;
using System.Collections.Specialized;
using System.Web;

namespace Fenrerix.Client.Pages.AdminPages
{
    /// <summary>
    /// Access requires one of the two listed roles and must also satisfy the ProfileComplete
    /// policy.
    /// </summary>
    [Authorize(Roles = "SystemAdministrator,LocalAdministrator", Policy = "ProfileComplete")]
    [Layout(typeof(AdminLayout))]
    [Route("/admin/brugere")]
    public class UserList : ComponentBase
    {
        /// <summary>
        /// Every element this component emits, including the raw markup strings, gets this value as
        /// a bare attribute, so style rules scoped to that attribute match them.
        /// </summary>
        private const string CssScope = "b-2dngwfdrfj";

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private IRoleService _roleService { get; set; }

        [Inject]
        private IUserService _userService { get; set; }

        /// <summary>
        /// Comes from an ancestor cascading value; ShowEditModal uses it to open the editor.
        /// </summary>
        [CascadingParameter]
        public IModalService Modal { get; set; }

        /// <summary>
        /// These five properties are filled from the query-string keys named in the attributes and
        /// are null when a key is absent. UpdateSearch reassigns them from the same keys.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "side")]
        public int? PageNumber { get; set; }
        [Parameter]
        [SupplyParameterFromQuery(Name = "term")]
        public string? SearchTerm { get; set; }
        [Parameter]
        [SupplyParameterFromQuery(Name = "rolle")]
        public string[]? SelectedRoles { get; set; }
        [Parameter]
        [SupplyParameterFromQuery(Name = "sorter")]
        public string? OrderBy { get; set; }
        [Parameter]
        [SupplyParameterFromQuery(Name = "faldende")]
        public bool? OrderDesc { get; set; }

        /// <summary>
        /// Stays null until the first search completes, and BuildRenderTree shows a progress bar
        /// while it is null.
        /// </summary>
        private IList<UserModel> Users;
        /// <summary>
        /// Starts empty so the role filter and the edit modal's dictionary have something to
        /// enumerate before the roles arrive.
        /// </summary>
        private IList<RoleModel> AllRoles = new List<RoleModel>();
        private bool UserEditModalOpen;
        private PaginationModel _pagination;

        /// <summary>
        /// A new list is built on every access. OrderBy is matched against each option's Value, the
        /// string form of the enum member; DefaultOrderDesc sets newest-first for last login and
        /// A–Z for name.
        /// </summary>
        public List<OrderByOption> OrderByOptions
        {
            get
            {
                return new List<OrderByOption>
                {
                    new OrderByOption
                    {
                        Text = "Navn",
                        Value = EnumHelper.GetValueName(UserOrderByEnum.Name),
                        DefaultOrderDesc = false
                    },
                    new OrderByOption
                    {
                        Text = "Sidste login",
                        Value = EnumHelper.GetValueName(UserOrderByEnum.LastLogin),
                        DefaultOrderDesc = true
                    }
                };
            }
        }

        /// <summary>
        /// Sequence numbers are fixed constants so the renderer can diff frames. Inside the row and
        /// company loops the same numbers repeat for every item, and without keys, rows are matched
        /// by position between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Fenrerix | Brugere")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex flex-column gap-1 bg-white p-2");
            builder.AddAttribute(5, CssScope);
            builder.AddMarkupContent(6, $"<div class=\"align-items-baseline border-bottom border-2 pb-2 mb-4\" {CssScope}><h1 {CssScope}>Brugere</h1></div>");

            if (Users == null)
            {
                builder.OpenElement(7, "p");
                builder.AddAttribute(8, CssScope);
                builder.OpenComponent<ProgressBar>(9);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // One callback created with this component as receiver is shared by every search
                // control, so the component re-renders after UpdateSearch finishes.
                var updateSearch = EventCallback.Factory.Create(this, new Func<Task>(UpdateSearch));

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "d-flex flex-column gap-2");
                builder.AddAttribute(12, CssScope);

                builder.OpenComponent<SearchBar>(13);
                builder.AddComponentParameter(14, "Placeholder", "Søg efter bruger");
                builder.AddComponentParameter(15, "SearchTerm", SearchTerm);
                builder.AddComponentParameter(16, "UpdateSearch", updateSearch);
                builder.CloseComponent();

                builder.OpenComponent<SearchFilter<RoleModel>>(17);
                builder.AddComponentParameter(18, "Label", "Filtrér på roller");
                builder.AddComponentParameter(19, "LabelText", "roller");
                builder.AddComponentParameter(20, "AllOptions", AllRoles);
                // A missing rolle parameter becomes an empty list, so the filter never receives
                // null.
                builder.AddComponentParameter(21, "SelectedOptions", (IList<string>)(SelectedRoles?.ToList() ?? new List<string>()));
                builder.AddComponentParameter(22, "KeySelector", new Func<RoleModel, string>(x => x.RoleName));
                builder.AddComponentParameter(23, "TextSelector", new Func<RoleModel, string>(x => x.DisplayName));
                builder.AddComponentParameter(24, "QueryParameter", "rolle");
                builder.AddComponentParameter(25, "DefaultCollapsed", true);
                builder.AddComponentParameter(26, "UpdateSearch", updateSearch);
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "table-responsive");
                builder.AddAttribute(29, CssScope);

                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "d-flex flex-row justify-content-between align-items-baseline");
                builder.AddAttribute(32, CssScope);
                builder.OpenComponent<SearchReset>(33);
                builder.AddComponentParameter(34, "UpdateSearch", updateSearch);
                builder.CloseComponent();
                builder.OpenComponent<OrderBySelector>(35);
                // Gives null when OrderBy is null or matches no option's Value.
                builder.AddComponentParameter(36, "SelectedOrderByOption", OrderByOptions.Find(x => x.Value == OrderBy));
                builder.AddComponentParameter(37, "SelectedOrderDesc", OrderDesc);
                builder.AddComponentParameter(38, "OrderByOptions", OrderByOptions);
                builder.AddComponentParameter(39, "UpdateSearch", updateSearch);
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(40, "table");
                builder.AddAttribute(41, "class", "table border-top align-middle");
                builder.AddAttribute(42, CssScope);
                builder.AddMarkupContent(43,
                    $"<thead {CssScope}><tr {CssScope}>" +
                    $"<th class=\"fw-normal\" {CssScope}>Bruger</th>" +
                    $"<th class=\"fw-normal\" {CssScope}>Brugers CPR/CVR</th>" +
                    $"<th class=\"fw-normal\" {CssScope}>Roller i selskab</th>" +
                    $"<th class=\"fw-normal\" {CssScope}>Sidste login</th>" +
                    $"<th class=\"fw-normal text-center\" {CssScope}>Redigér</th>" +
                    "</tr></thead>");

                builder.OpenElement(44, "tbody");
                builder.AddAttribute(45, CssScope);
                // Each user becomes one row: identity, CPR or CVR, roles grouped by company, last
                // login, and an edit button.
                foreach (var user in Users)
                {
                    builder.OpenElement(46, "tr");
                    builder.AddAttribute(47, CssScope);

                    builder.OpenElement(48, "td");
                    builder.AddAttribute(49, CssScope);
                    builder.OpenElement(50, "div");
                    builder.AddAttribute(51, CssScope);
                    builder.OpenElement(52, "p");
                    builder.AddAttribute(53, "class", "fw-bold mb-0");
                    builder.AddAttribute(54, CssScope);
                    builder.AddContent(55, user.Name);
                    builder.CloseElement();
                    builder.OpenElement(56, "p");
                    builder.AddAttribute(57, "class", "mb-0");
                    builder.AddAttribute(58, CssScope);
                    builder.AddContent(59, user.Email);
                    builder.CloseElement();
                    builder.OpenElement(60, "p");
                    builder.AddAttribute(61, "class", "text-muted fst-italic small mb-0");
                    builder.AddAttribute(62, CssScope);
                    builder.AddContent(63, user.UserKey);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(64, "td");
                    builder.AddAttribute(65, CssScope);
                    // Cpr takes precedence. Only when it is null is the value labelled CVR, and if
                    // Cvr is also null just the label appears.
                    if (user.Cpr != null)
                    {
                        builder.AddContent(66, "CPR: ");
                        builder.AddContent(67, user.Cpr);
                    }
                    else
                    {
                        builder.AddContent(68, "CVR: ");
                        builder.AddContent(69, user.Cvr);
                    }
                    builder.CloseElement();

                    builder.OpenElement(70, "td");
                    builder.AddAttribute(71, CssScope);
                    if (user.UserCompanyRoles.Any())
                    {
                        // DistinctBy keeps the first role entry for each CompanyId and takes its
                        // Company, so each company heads its badge group once.
                        foreach (var company in user.UserCompanyRoles.DistinctBy(x => x.CompanyId).Select(x => x.Company))
                        {
                            builder.OpenElement(72, "p");
                            builder.AddAttribute(73, "class", "text-muted fst-italic mb-0");
                            builder.AddAttribute(74, CssScope);
                            builder.AddContent(75, company.Name);
                            builder.AddContent(76, ":");
                            builder.CloseElement();

                            builder.OpenComponent<BadgeContainer>(77);
                            builder.AddAttribute(78, "ChildContent", (RenderFragment)(badges =>
                            {
                                // The display name is cut at the first " - " and duplicates are
                                // dropped. For example, "Revisor - Læs" and "Revisor - Skriv" for
                                // the same company yield a single "Revisor" badge.
                                var roleNames = user.UserCompanyRoles
                                    .Where(x => x.CompanyId == company.CompanyId)
                                    .Select(x => x.Role.DisplayName.Split(" - ")[0])
                                    .Distinct()
                                    .ToList();

                                foreach (var roleName in roleNames)
                                {
                                    badges.OpenComponent<TextBadge>(79);
                                    badges.AddComponentParameter(80, "BadgeText", roleName);
                                    badges.CloseComponent();
                                }
                            }));
                            builder.CloseComponent();
                        }
                    }
                    builder.CloseElement();

                    builder.OpenElement(81, "td");
                    builder.AddAttribute(82, CssScope);
                    // With no LastLogin, both date and time render as nothing and only the line
                    // break remains.
                    builder.AddContent(83, user.LastLogin?.ToSytenexListDate());
                    builder.AddMarkupContent(84, $" <br {CssScope}> ");
                    builder.AddContent(85, user.LastLogin?.ToSytenexTime());
                    builder.CloseElement();

                    builder.OpenElement(86, "td");
                    builder.AddAttribute(87, "class", "text-center");
                    builder.AddAttribute(88, CssScope);
                    builder.OpenElement(89, "button");
                    builder.AddAttribute(90, "type", "button");
                    builder.AddAttribute(91, "class", "btn");
                    builder.AddAttribute(92, "aria-label", "Redigér bruger");
                    // The foreach variable is fresh on each iteration, so each button's lambda
                    // opens the modal for its own row's user.
                    builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowEditModal(user)));
                    builder.AddAttribute(94, CssScope);
                    builder.AddMarkupContent(95, $"<i class=\"fa-regular fa-pencil\" {CssScope}></i>");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenComponent<Pagination>(96);
                builder.AddComponentParameter(97, "PaginationModel", _pagination);
                builder.AddComponentParameter(98, "Spread", 2);
                builder.AddComponentParameter(99, "UpdateSearch", updateSearch);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Roles are loaded once per component instance, and the framework awaits this before it
        /// runs OnParametersSetAsync.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            AllRoles = await _roleService.GetRolesAsync();
        }

        /// <summary>
        /// Runs on first load, on every navigation that changes the bound query parameters, and
        /// when UpdateSearch calls it directly.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            (Users, _pagination) = await SearchUsers();
        }

        private async Task<(IList<UserModel>, PaginationModel)> SearchUsers()
        {
            // Maps the page's query names to the API's parameter names. For example,
            // side=3&term=anna becomes pageNumber 3 and searchTerm anna for api/Users.
            var queryString = QueryHelper.BuildRequestUri(
                "api/Users",
                new Dictionary<string, object>
                {
                    { "pageNumber", PageNumber },
                    { "searchTerm", SearchTerm },
                    { "Roles", SelectedRoles },
                    { "orderBy", OrderBy },
                    { "orderDesc", OrderDesc }
                });

            var userpage = await _userService.GetUsersAsync(queryString);
            return userpage;
        }

        public async Task UpdateSearch()
        {
            // The current browser URL is obtained through a JavaScript function rather than the
            // bound parameters, so values the controls just wrote to the address are picked up.
            // The string must be an absolute URI or the Uri constructor throws.
            var fixd = await JSRuntime.InvokeAsync<string>("getCurrentURL");
            var uri = new Uri(fixd);
            NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
            SearchTerm = query.GetValues("term")?[0];

            OrderBy = query.GetValues("sorter")?[0];
            // An absent faldende becomes false here, not null as with parameter binding. A value
            // other than "true" or "false" makes Convert.ToBoolean throw a FormatException.
            OrderDesc = query.GetValues("faldende")?[0] != null ? Convert.ToBoolean(query.GetValues("faldende")?[0]) : false;

            SelectedRoles = query.GetValues("rolle");

            // A non-numeric side value makes Convert.ToInt32 throw, and an absent one leaves the
            // page unset.
            PageNumber = query.GetValues("side")?[0] == null ? null : Convert.ToInt32(query.GetValues("side")?[0]);
            // Calls the lifecycle method directly to re-run the search with the values just
            // assigned.
            await OnParametersSetAsync();
        }

        private async Task ShowEditModal(UserModel user)
        {
            ModalOptions options = new();
            var parameters = new ModalParameters();
            parameters.Add("User", user);
            // Roles are passed keyed by RoleName; ToDictionary throws if two roles share a name.
            parameters.Add("AllRoles", AllRoles.ToDictionary(x => x.RoleName, x => x));
            var modal = await Modal.Show<UserEditModal>("", parameters, options).Result;

            // Only a confirmed edit triggers a reload, and it uses the same page, term, roles and
            // sort; a cancelled modal leaves the list as it was.
            if (!modal.Cancelled)
            {
                (Users, _pagination) = await SearchUsers();
            }

        }
    }
}
