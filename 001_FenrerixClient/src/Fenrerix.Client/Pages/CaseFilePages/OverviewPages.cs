/*
 * Two case-file pages each take their own notification list from the shared PageNotificationsDict,
 * keyed by PageName, whenever parameters are set. The participants page also holds add commands
 * for each participant kind and decides when a local assessor may be added and whether any
 * participant cards exist.
 */
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.Commands;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;

namespace Fenrerix.Client.Pages.CaseFilePages;

public partial class ParticipantsPage : CaseFilePageBase
{
    public DelegateCommand AddInjuredPartyCommand = new();
    public DelegateCommand AddCaseworkerCommand = new();
    public DelegateCommand AddLocalAssessorCommand = new();
    public DelegateCommand AddCreditorCommand = new();
    public DelegateCommand AddRepresentativeCommand = new();

    protected override string PageName { get; } = "parter";
    private IList<NotificationInfo> _pageNotifications = new List<NotificationInfo>();

    protected override Task OnParametersSetAsync()
    {
        // When the key is absent, the list already held stays, which at first is empty.
        if (PageNotificationsDict.TryGetValue(PageName, out var notifications))
        {
            _pageNotifications = notifications;
        }
        return base.OnParametersSetAsync();
    }

    /// <summary>
    /// A caseworker card must exist and the case must be open, so a closed case with a caseworker
    /// gives false.
    /// </summary>
    protected bool LocalAssessorCanExecute() =>
        CaseFile.CaseworkerCaseCard != null && !CaseFile.CaseClosed;

    /// <summary>
    /// True only when both single cards are null and all three card collections are null or empty.
    /// </summary>
    private bool PageIsEmpty()
    {
        return
            CaseFile.InjuredPartyCaseCard == null &&
            CaseFile.CaseworkerCaseCard == null &&
            CaseFile.LocalAssessorCaseCards.IsNullOrEmpty() &&
            CaseFile.CreditorCaseCards.IsNullOrEmpty() &&
            CaseFile.RepresentativeCaseCards.IsNullOrEmpty();
    }
}

public partial class ReimbursementsPage : CaseFilePageBase
{
    protected override string PageName { get; } = "udbetalinger";
    private IList<NotificationInfo> _pageNotifications = new List<NotificationInfo>();

    protected override Task OnParametersSetAsync()
    {
        // A missing key leaves the current list unchanged.
        if (PageNotificationsDict.TryGetValue(PageName, out var notifications))
        {
            _pageNotifications = notifications;
        }
        return base.OnParametersSetAsync();
    }
}
