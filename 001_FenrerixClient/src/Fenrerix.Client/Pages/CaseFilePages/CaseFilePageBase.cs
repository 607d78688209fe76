/*
 * Loads the case file named by the route, with its status messages and notifications, and passes
 * them up to the layout. Notifications are grouped by page name and sent up through the cascaded
 * setter delegates. OnInitializedAsync, case file change events and a changed CaseFileNumber all
 * reload through GetAndUpdateCaseFile. Dispose removes the change subscription that initialization
 * adds. Derived pages supply PageName, which selects their status messages and the notifications
 * marked as read, and may override the two virtual hooks that run around reloads caused by
 * parameter changes.
 */
using System.Reflection;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;
using NotificationInfo = Fenrerix.Shared.NotificationInfo;
namespace Fenrerix.Client.Pages.CaseFilePages;

[Authorize(Policy = "ProfileComplete")]
[Layout(typeof(CaseFileLayout))]
public abstract class CaseFilePageBase : ComponentBase, IDisposable
{
    /// <summary>
    /// Default no-op delegates let GetAndUpdateCaseFile call the setters even when no ancestor
    /// cascades a value.
    /// </summary>
    [CascadingParameter] public Action<CaseFileModel> CaseFileSetter { get; set; } = cf => { };
    [CascadingParameter] public Action<bool> CaseFileLoadedSetter { get; set; } = cf => { };
    [CascadingParameter] public Action<IDictionary<string, IList<NotificationInfo>>> CaseFileNotificationsSetter { get; set; } = cf => { };

    [Inject] private INotificationService NotificationService { get; set; } = default!;

    [Inject] private IInstructionsService InstructionsService { get; set; } = default!;

    [Inject] private NavigationManager NavigationManager { get; set; } = default!;

    [Inject] private IClientStatusMessageService ClientStatusMessageService { get; set; } = default!;

    [Inject] private ICaseFileService CaseFileService { get; set; } = default!;
    protected abstract string PageName { get; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    }
    [Parameter] public string? CaseFileNumber { get; set; }

    [Parameter] public string? CaseCardId { get; set; }


    [CascadingParameter(Name = nameof(CaseFileLoaded))] public bool CaseFileLoaded { get; set; }

    [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; } = null!;
    [CascadingParameter] public IModalService? ModalService { get; set; }

    protected CaseFileModel? CaseFile { get; set; }
    protected IList<ClientStatusMessage> AllStatusMessages = new List<ClientStatusMessage>();
    protected IList<NotificationInfo> AllCaseNotifications = new List<NotificationInfo>();

    protected IDictionary<string, IList<NotificationInfo>> PageNotificationsDict { get; set; } = new Dictionary<string, IList<NotificationInfo>>();

    public CaseCardLocator CaseCardLocator { get; set; } = new CaseCardLocator();


    protected Domain.Core.CaseFileRole? CaseFileUserRole { get; private set; }


    protected IEnumerable<ClientStatusMessage> PageStatusMessages =>
        AllStatusMessages.Where(IsPageStatusMessage);

    /// <summary>
    /// Messages without a card type never belong to a page; the others match when their type is
    /// among the types CaseCardTypeResolver returns for PageName.
    /// </summary>
    private bool IsPageStatusMessage(ClientStatusMessage statusMessage)
    {
        if (statusMessage.CaseCardType == null)
        {
            return false;
        }

        var types = CaseCardTypeResolver.ForPage(PageName);
        return types.Contains(statusMessage.CaseCardType!.Value);
    }

    private async Task HandleCaseFileChanged(CaseFileChangeNotification notification)
    {
        await GetAndUpdateCaseFile();
        StateHasChanged();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // Dispose passes the same method group to unsubscribe, so both calls refer to this
        // handler.
        CaseFileService.AddCaseFileChangedSubscriber(HandleCaseFileChanged);

        await GetAndUpdateCaseFile();

        // Authentication is checked only after the case file has loaded; an unauthenticated user
        // is sent to "loggetud" under BaseUri, and the rest of the method still runs.
        var isAuthenticated = (await AuthenticationStateTask).User.Identity?.IsAuthenticated ?? false;
        if (!isAuthenticated)
        {
            NavigationManager.NavigateTo(NavigationManager.BaseUri + "loggetud");
        }

        await InstructionsService.LoadCaseCardInstructions();

        // Reading PageNotificationsDict[PageName] throws KeyNotFoundException unless PageName is
        // one of the keys built by ResetPageNotificationsDictionary; the two excluded names skip
        // this block entirely.
        if (PageName != "NOT_USED" && PageName != "beskeder")
        {
            // notifications that are not connected to a case card (e.g. invitations)
            var nonCaseCardNotifications = PageNotificationsDict[PageName].Where(x => x.EntityId == null);
            foreach (var notification in nonCaseCardNotifications)
            {
                await NotificationService.MarkAsRead(notification.NotificationId);
            }

            // mark notifications referring to unknown case cards as read
            var unknownCaseCardNotifications = PageNotificationsDict[PageName].Where(
                    notificationInfo => notificationInfo.EntityId != null && CaseFile!.CaseCardsModels().All(
                        caseCardModel => caseCardModel.CaseCardId != notificationInfo.EntityId));

            // Covers notifications whose EntityId equals no CaseCardId among the loaded
            // CaseCardsModels.
            foreach (var notification in unknownCaseCardNotifications)
            {
                await NotificationService.MarkAsRead(notification.NotificationId);
            }
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
        if (CaseFile != null)
        {
            // Reloads only when a case file is already loaded and the route now carries a
            // different number. The derived hooks clear old data before the fetch and reload it
            // after the new case file is set.
            if (CaseFileNumber != CaseFile?.CaseFileNumber)
            {
                RemoveCaseFileRelatedData();
                await GetAndUpdateCaseFile();
                StateHasChanged();
                await LoadCaseFileRelatedData();
            }
        }
    }

    protected bool SingleCaseCardCanExecute(CaseCardType type, bool canExecuteWhileCaseClosed = false)
    {
        // True only when the case file has no card of this type yet and the case is open, or
        // canExecuteWhileCaseClosed allows a closed case.
        return CaseFile!.CaseCardsModels().All(x => x.CaseCardType != type) && (canExecuteWhileCaseClosed || !CaseFile!.CaseClosed);
    }

    protected bool ScrollToElement(Guid caseCardId)
    {
        // Guid.ToString() yields the lowercase hyphenated form, so a route value in another case
        // or format never matches.
        return CaseCardId == caseCardId.ToString();
    }

    public void Dispose()
    {
        CaseFileService.RemoveCaseFileChangedSubscriber(HandleCaseFileChanged);
    }


    private async Task GetAndUpdateCaseFile()
    {
        // The loaded flag stays false while fetching and is set true only after CaseFileSetter has
        // run. CaseFile is used without a null check.
        CaseFileLoadedSetter(false);
        CaseFile = await CaseFileService.GetCaseFileByCaseNumber(CaseFileNumber);
        CaseFileUserRole = CaseFile.CaseFileRole;

        AllStatusMessages = await ClientStatusMessageService.GetStatusMessages(CaseFile.CaseFileId);
        AllCaseNotifications = await NotificationService.GetCaseFileNotifications(CaseFile.CaseFileId);

        ResetPageNotificationsDictionary();
        foreach (var notificationInfo in AllCaseNotifications)
        {
            // An empty page result falls back to "overblik". Any other page name that the reset
            // did not create makes the indexer throw.
            string page = NotificationTypeResolver.GetPage(notificationInfo.NotificationType);
            if (page == "")
            {
                page = "overblik";
            }

            PageNotificationsDict[page].Add(notificationInfo);
        }

        CaseFileSetter(CaseFile);
        CaseFileLoadedSetter(true);
        SetCaseFileNotifications();
    }

    protected void SetCaseFileNotifications()
    {
        CaseFileNotificationsSetter(PageNotificationsDict);
    }

    private void ResetPageNotificationsDictionary()
    {
        PageNotificationsDict.Clear();
        // Collects the public const string fields of CaseFilePageNames, skipping names that end in
        // "_DK_LOC". Each value becomes a key with an empty list, so every load regroups from
        // scratch.
        var properties = typeof(CaseFilePageNames).GetFields(BindingFlags.Static | BindingFlags.Public)
            .Where(fi => fi is { IsLiteral: true, IsInitOnly: false } && fi.FieldType == typeof(string))
            .Where(fi => !fi.Name.EndsWith("_DK_LOC"));
        foreach (var property in properties)
        {
            var page = (string)property.GetRawConstantValue()!;
            PageNotificationsDict[page] = new List<NotificationInfo>();
        }
    }

    /// <summary>
    /// Hook called before a parameter-driven reload; overrides should clear their own per-case
    /// data.
    /// </summary>
    protected virtual void RemoveCaseFileRelatedData()
    {
        CaseFileUserRole = null;
    }

    /// <summary>
    /// Hook awaited after a parameter-driven reload and its StateHasChanged. It does nothing by
    /// default.
    /// </summary>
    protected virtual Task LoadCaseFileRelatedData()
    {
        return Task.CompletedTask;
    }
}
