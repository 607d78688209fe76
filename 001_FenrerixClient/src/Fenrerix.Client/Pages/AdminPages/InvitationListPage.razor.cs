/*
 * Lists invitations for administrators, paged, searched and sorted by the side, term, sorter and
 * faldende query values bound to its parameters. Whenever parameters are set, Search packs them
 * into a request URI for api/Invitations, and the invitation service returns records and
 * pagination together, which fill the fields the page renders. UpdateSearch rereads those values
 * from the browser's current URL through JavaScript and reruns the same path. Adding or editing
 * opens a modal, and the list is fetched again once it closes.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.Badges;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Shared;
using System.Web;

namespace Fenrerix.Client.Pages.AdminPages;

[Authorize(Roles = "SystemAdministrator,LocalAdministrator", Policy = "ProfileComplete")]
[Layout(typeof(AdminLayout))]
[Route("/admin/invitationer")]
public partial class InvitationListPage : ComponentBase
{
    [CascadingParameter] public IModalService Modal { get; set; }
    
    [Parameter]
    [SupplyParameterFromQuery(Name = "side")]
    public int? PageNumber { get; set; }
    
    [Parameter]
    [SupplyParameterFromQuery(Name = "term")]
    public string SearchTerm { get; set; }
    
    [Parameter]
    [SupplyParameterFromQuery(Name = "sorter")]
    public string OrderBy { get; set; }
    
    [Parameter]
    [SupplyParameterFromQuery(Name = "faldende")]
    public bool? OrderDesc { get; set; }

    /// <summary>
    /// Built anew on each read; each Value holds the enum name of a sort column.
    /// </summary>
    public List<OrderByOption> OrderByOptions => new()
    {
        new OrderByOption
        {
            Text = "Navn",
            Value = EnumHelper.GetValueName(Fenrerix.Shared.InvitationOrderByEnum.UserName),
            DefaultOrderDesc = false
        },
        new OrderByOption
        {
            Text = "Forsikringsselskab",
            Value = EnumHelper.GetValueName(Fenrerix.Shared.InvitationOrderByEnum.CompanyName),
            DefaultOrderDesc = false
        }
    };
    
    private IList<InvitationModel> Invitations;
    private PaginationModel _pagination;
    
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }
    [Inject] private IInvitationService InvitationService { get; set; }
    
    /// <summary>
    /// Runs again whenever the query-bound parameters change, so a new query refetches the list.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        (Invitations, _pagination) = await Search();
    }

    private async Task<(IList<InvitationModel> records, PaginationModel pagination)> Search()
    {
        var baseUrl = "api/Invitations";
        var pagination = new Dictionary<string, object>()
        {
            ["pageNumber"] = PageNumber,
            ["searchTerm"] = SearchTerm,
            ["orderBy"] = OrderBy,
            ["orderDesc"] = OrderDesc
        };
        
        var requestUri = QueryHelper.BuildRequestUri(baseUrl, pagination);
        return await InvitationService.GetAsync(requestUri);
    }

    public async Task UpdateSearch()
    {
        // The URL comes through JavaScript, so getCurrentURL must be defined on the page.
        var uri = new Uri(await JSRuntime.InvokeAsync<string>("getCurrentURL"));

        var query = HttpUtility.ParseQueryString(uri.Query);

        // GetValues yields null for an absent key, giving null here; only the first of repeated
        // values is used.
        SearchTerm = query.GetValues("term")?[0];
        OrderBy = query.GetValues("sorter")?[0];
        // A missing faldende means descending. A missing side gives 0, not null, because default
        // here takes the int type. Text that is not a boolean or an integer makes Convert throw.
        OrderDesc = query.GetValues("faldende")?[0] != null ? Convert.ToBoolean(query.GetValues("faldende")?[0]) : true;
        PageNumber = query.GetValues("side")?[0] != null ? Convert.ToInt32(query.GetValues("side")?[0]) : default;

        await OnParametersSetAsync();
    }

    private async Task AddNew()
    {
        var invitation = new InvitationModel { Roles = new List<RoleModel>() };
        await ShowEditModal(invitation, ModalAction.Create);
    }

    private async Task ShowEditModal(InvitationModel invitation, ModalAction action = ModalAction.Modify)
    {
        var options = new ModalOptions();
        var parameters = new ModalParameters();
        parameters.Add("Invitation", invitation);
        parameters.Add("ModalAction", action);
        // Awaiting Result holds the refresh until the modal closes, whatever its outcome.
        var modal = await Modal.Show<InvitationModal>(string.Empty, parameters, options).Result;

        (Invitations, _pagination) = await Search();
    }
}
