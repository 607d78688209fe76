/*
 * Shows a paged admin list of loss events, 30 per page, for system administrators and supervisors,
 * filtered and sorted by query-string values, with one modal for creating or editing an event.
 * OnInitializedAsync loads the event types this user may manage, for the type filter.
 * OnParametersSetAsync then fetches the current page. UpdateSearch re-reads the browser URL and
 * repeats that fetch. The modal's open flag, action and edited event are shared by the open, add
 * and close handlers, and every fetch through OnParametersSetAsync closes the modal.
 */
using System.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;

using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Client.Pages.AdminPages;

[Authorize(Roles = $"{nameof(BaseRole.SystemAdministrator)},{nameof(BaseRole.Supervisor)}", Policy = "ProfileComplete")]
[Layout(typeof(AdminLayout))]
[Route("/admin/haendelser")]
public partial class LossEventListPage
{
#pragma warning disable CS8618 // Non-nullable field must contain a non-null value when exiting constructor. Consider declaring it as nullable.
    [Inject]
    private IJSRuntime JSRuntime { get; set; }
    [Inject]
    private NavigationManager _navigationManager { get; set; }
    [Inject]
    private ILossEventService _lossEventService { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "side")]
    public int? PageNumber { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "term")]
    public string? SearchTerm { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "haendelseType")]
    public string[] LossEventTypes { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "postnr")]
    public string? ZipCode { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "sorter")]
    public string OrderBy { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "faldende")]
    public bool? OrderDesc { get; set; }
    
    private IList<LossEventModel> LossEvents;
    /// <summary>
    /// Starts empty so the type filter can render before OnInitializedAsync has filled it.
    /// </summary>
    private IList<EnumDescriptor<LossEventType>> _allLossEventTypes = new List<EnumDescriptor<LossEventType>>();
    private LossEventModel? _lossEventToEdit;

    private bool _editModalOpen = false;
    private ModalAction _modalAction;
    private PaginationModel _pagination;

    /// <summary>
    /// A new list is built on each read; DefaultOrderDesc gives each sort field its starting
    /// direction.
    /// </summary>
    public List<OrderByOption> OrderByOptions => new()
    {
        new OrderByOption() { Text = "Hændelsesdato", Value = LossEventOrderByEnum.EventDate.GetValueName(), DefaultOrderDesc = true},
        new OrderByOption() { Text = "Navn", Value = LossEventOrderByEnum.Title.GetValueName(), DefaultOrderDesc = false},
        new OrderByOption() { Text = "Anmeldelsesfrist", Value = LossEventOrderByEnum.ClaimsFilingDeadline.GetValueName(), DefaultOrderDesc = true},
    };

    protected override async Task OnInitializedAsync()
    {
        // Get the manageable loss event types from the service
        var manageableLossEventTypes = await _lossEventService.GetManageableLossEventTypes();
        
        // Materialised once so the Contains check below does not re-enumerate the service result
        // for each enum value.
        var forClaimsFilingTypes = manageableLossEventTypes.ToList();

        // Filter the allLossEventTypes based on the manageableLossEventTypes
        _allLossEventTypes = EnumHelper.GetEnumDescriptors<LossEventType>()
            .Where(x => forClaimsFilingTypes.Contains(x.Value))
            .ToList();

        // Call the base method to ensure any initialization it performs is preserved
        await base.OnInitializedAsync();
    }

#pragma warning restore CS8618 // Non-nullable field must contain a non-null value when exiting constructor. Consider declaring it as nullable.
    protected override async Task OnParametersSetAsync()
    {
        // With no "sorter" in the URL, the list falls back to newest event date first; OrderDesc
        // is overwritten even if "faldende" was given.
        if (OrderBy is null)
        {
            OrderBy = LossEventOrderByEnum.EventDate.GetValueName();
            OrderDesc = true;
        }

        (LossEvents, _pagination) = await _lossEventService.GetLossEventsAsync(SearchTerm, ZipCode, LossEventTypes,
            OrderBy, OrderDesc ?? false, 30, PageNumber ?? 1);

        // Any open modal is dropped, so a new search or page never leaves a stale editor showing.
        _editModalOpen = false;
        _lossEventToEdit = null;
    }

    public async Task UpdateSearch()
    {
        // Reads the address through a JavaScript function named getCurrentURL rather than
        // NavigationManager.
        var currentUri = new Uri(await JSRuntime.InvokeAsync<string>("getCurrentURL"));
        var queryString = HttpUtility.ParseQueryString(currentUri.Query);
        // GetValues returns null for an absent key, giving null here; with repeated keys only the
        // first value is used.
        SearchTerm = queryString.GetValues("term")?[0];
        OrderBy = queryString.GetValues("sorter")?[0];
        // An absent "faldende" means descending here; a value other than true or false makes
        // Convert.ToBoolean throw FormatException.
        OrderDesc = queryString.GetValues("faldende")?[0] != null ? Convert.ToBoolean(queryString.GetValues("faldende")?[0]) : true;
        ZipCode = queryString.GetValues("postnr")?[0];
        LossEventTypes = queryString.GetValues("haendelseType") ?? Array.Empty<string>();
        // An absent "side" stays null, which the fetch treats as page 1; non-numeric text makes
        // Convert.ToInt32 throw.
        PageNumber = queryString.GetValues("side")?[0] != null ? Convert.ToInt32(queryString.GetValues("side")?[0]) : null;

        // Called directly so the fetch reuses the same defaults and modal reset as a parameter
        // change.
        await OnParametersSetAsync();
    }
    
    /// <summary>
    /// Passes the listed instance itself to the modal, not a copy.
    /// </summary>
    private void OpenEditModal(LossEventModel lossEvent)
    {
        _lossEventToEdit = lossEvent;
        _modalAction = ModalAction.Modify;
        _editModalOpen = true;
    }

    private async Task OnAddLossEventClick()
    {
        // A new event starts with today's local date as both event date and claims filing
        // deadline.
        _lossEventToEdit = new LossEventModel()
        {
            EventDate = DateTimeOffset.Now.Date,
            ClaimsFilingDeadline = DateTimeOffset.Now.Date,
        };
        _modalAction = ModalAction.Create;
        _editModalOpen = true;
    }

    private async Task CloseEditModal(bool refresh)
    {
        _editModalOpen = false;

        // Refetches with the unchanged filters and page; without refresh the list on screen is
        // kept as is.
        if (refresh)
        {
            (LossEvents, _pagination) = await _lossEventService.GetLossEventsAsync(SearchTerm, ZipCode, LossEventTypes,
                OrderBy, OrderDesc ?? false, 30, PageNumber ?? 1);
        }
    }
}
