/*
 * Admin page that lists operation announcements in a table built in code. On initialization it
 * loads the list through IOperationAnnouncementService and shows a loading text while the list is
 * null. The "Ny driftsmeddelelse" button and each row's eye button both open
 * OperationAnnouncementModal through the cascaded modal service. When that modal closes, whatever
 * its result, the list is reloaded from the service.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Fenrerix.Client.Services;
using Fenrerix.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Fenrerix.Client.Pages.AdminPages;

/// <summary>
/// Access needs both the SystemAdministrator role and the ProfileComplete policy. The matching
/// AdminMenu row is also limited to SystemAdministrator.
/// </summary>
[Route("/admin/driftsmeddelelser")]
[Layout(typeof(AdminLayout))]
[Authorize(Roles = "SystemAdministrator", Policy = "ProfileComplete")]
public class OperationAnnouncementListPage : ComponentBase
{
    /// <summary>
    /// Stays null until the first load completes. Render treats null as loading, and an empty list
    /// as a table with no rows.
    /// </summary>
    private IList<OperationAnnouncementModel>? OperationAnnouncements;

    [CascadingParameter]
    public IModalService Modal { get; set; } = default!;

    [Inject]
    private IOperationAnnouncementService OperationAnnouncementService { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Fenrerix | Driftsmeddelelser")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "d-flex flex-column gap-1 bg-white p-2");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "d-flex flex-row justify-content-between align-items-baseline border-bottom border-2 pb-2 mb-4");
        builder.AddMarkupContent(7, "<h1>Driftsmeddelelser</h1>");
        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "class", "btn btn-primary");
        // Passes a fresh, empty model with ModalAction.Create. The page keeps no reference to it,
        // so anything the modal does with it reaches the list only through the reload.
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => ShowOperationAnnouncement(new OperationAnnouncementModel(), ModalAction.Create)));
        builder.AddContent(11, "Ny driftsmeddelelse");
        builder.CloseElement();
        builder.CloseElement();

        if (OperationAnnouncements == null)
        {
            builder.AddMarkupContent(12, "<p><em>Henter driftsmeddelelser...</em></p>");
        }
        else
        {
            builder.OpenElement(13, "table");
            builder.AddAttribute(14, "class", "table border-top align-middle");
            builder.AddMarkupContent(15, "<thead><tr><th class=\"fw-normal\">Titel</th><th class=\"fw-normal\">Meddelelse</th><th class=\"fw-normal\">Aktiv fra</th><th class=\"fw-normal\">Aktiv til</th><th class=\"fw-normal text-center\">Vis</th></tr></thead>");
            builder.OpenElement(16, "tbody");
            foreach (var announcement in OperationAnnouncements)
            {
                builder.OpenElement(17, "tr");
                builder.OpenElement(18, "td");
                builder.AddAttribute(19, "class", "fw-bold");
                builder.AddContent(20, announcement.Title);
                builder.CloseElement();
                builder.OpenElement(21, "td");
                builder.AddContent(22, announcement.Message);
                builder.CloseElement();
                builder.OpenElement(23, "td");
                // The cell is empty when the date is null. Otherwise the date is converted to
                // local time and formatted with "g", the current culture's short date plus short
                // time.
                builder.AddContent(24, announcement.ActiveFrom?.ToLocalTime().ToString("g"));
                builder.CloseElement();
                builder.OpenElement(25, "td");
                builder.AddContent(26, announcement.ActiveTo?.ToLocalTime().ToString("g"));
                builder.CloseElement();
                builder.OpenElement(27, "td");
                builder.AddAttribute(28, "class", "text-center");
                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "type", "button");
                builder.AddAttribute(31, "class", "btn");
                builder.AddAttribute(32, "aria-label", "Vis driftsmeddelelse");
                // The lambda captures this iteration's announcement, so each button opens its own
                // row. It passes the instance held in the list, with ModalAction.Modify.
                builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => ShowOperationAnnouncement(announcement, ModalAction.Modify)));
                builder.AddMarkupContent(34, "<i class=\"fa-regular fa-eye\"></i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        await RefreshState();
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Replaces the whole list with a fresh copy from the service and asks for a render straight
    /// away, so the table updates as soon as the data arrives.
    /// </summary>
    private async Task RefreshState()
    {
        OperationAnnouncements = (await OperationAnnouncementService.GetAsync()).ToList();
        StateHasChanged();
    }

    private async Task ShowOperationAnnouncement(OperationAnnouncementModel announcement, ModalAction action)
    {
        ModalParameters parameters = new();
        parameters.Add("OperationAnnouncement", announcement);
        parameters.Add("ModalAction", action);

        // Awaiting Result waits until the modal closes, and the empty string is the modal title.
        // The reload that follows runs after both save and cancel.
        await Modal.Show<OperationAnnouncementModal>("", parameters, new ModalOptions()).Result;
        await RefreshState();
    }
}
