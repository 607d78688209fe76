/*
 * Renders the hearing tab of a case file, showing a header with role-gated "add" dropdowns, status
 * messages, and each hearing case card followed by its matching response card. Each dropdown item
 * calls Execute on one of the two DelegateCommand fields. The same command instances are passed to
 * the SytenexNewCaseCardCommand components rendered at the end of BuildRenderTree. The enabled
 * state of each item is computed from CaseFile on every render. OnParametersSetAsync picks this
 * page's notifications by PageName, and they are cascaded to the cards together with CaseFile and
 * CaseCardLocator. The two public methods open an EditModal with a model already linked to its
 * parent card, and save through the matching injected CRUD API only when the dialog was not
 * cancelled.
 */
using System.Security.Claims;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;
using BlazorHistory.Settings;

namespace  Fenrerix.Client.Pages.CaseFilePages
{
    /// <summary>
    /// Both routes render this page; the second also carries a CaseCardId segment after the case
    /// file number.
    /// </summary>
    [Route("/sager/{CaseFileNumber}/partshoering/")]
    [Route("/sager/{CaseFileNumber}/partshoering/{CaseCardId}")]
    [Layout(typeof(CaseFileLayout))]
    public class HearingsPage : CaseFilePageBase
    {
        /// <summary>
        /// Key used in OnParametersSetAsync to look up this page's notifications in
        /// PageNotificationsDict.
        /// </summary>
        protected override string PageName { get; } = "partshoering";

        /// <summary>
        /// The dropdown items and the SytenexNewCaseCardCommand component near the end of
        /// BuildRenderTree share this instance, which is what connects the item to its dialog.
        /// </summary>
        public DelegateCommand AddInjuredPartyAssessmentHearingCommand = new();
        public DelegateCommand AddInjuredPartyAssessmentHearingApprovalCommand = new();

        /// <summary>
        /// Starts as an empty list so the cascaded value is not null before OnParametersSetAsync
        /// finds an entry for this page.
        /// </summary>
        private IList<NotificationInfo> _pageNotifications = new List<NotificationInfo>();

        /// <summary>
        /// Sequence numbers are fixed literals tied to source position, as Blazor's diffing
        /// requires. The header and the command components appear only once CaseFile is set, but
        /// the cascading wrapper around the cards is always emitted.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (CaseFile != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "d-flex flex-row justify-content-between");
                builder.AddMarkupContent(2, "<h4>Partshøring</h4>");

                // Caseworkers get both actions, and the injured-party block further down offers
                // only the response action.
                builder.OpenComponent<CaseFileAuthorizeView>(3);
                builder.AddComponentParameter(4, "CaseFileRoles", CaseFileRole.Caseworker);
                builder.AddAttribute(5, "ChildContent", new RenderFragment(authorized =>
                {
                    authorized.OpenComponent<SytenexDropdownButton>(6);
                    authorized.AddComponentParameter(7, "Text", "Tilføj...");
                    authorized.AddAttribute(8, "ChildContent", new RenderFragment(items =>
                    {
                        items.OpenComponent<SytenexCommandDropdownItem>(9);
                        items.AddComponentParameter(10, "Execute", new Func<Task>(AddInjuredPartyAssessmentHearingCommand.Execute));
                        // CanExecute receives a bool evaluated during this render, not a delegate,
                        // so it reflects CaseFile as it was at the last render.
                        items.AddComponentParameter(11, "CanExecute", InjuredPartyAssessmentHearingCanExecute());
                        items.AddAttribute(12, "ChildContent", new RenderFragment(text => text.AddMarkupContent(13, "Partshøring af skadesopgørelse")));
                        items.CloseComponent();

                        items.OpenComponent<SytenexCommandDropdownItem>(15);
                        items.AddComponentParameter(16, "Execute", new Func<Task>(AddInjuredPartyAssessmentHearingApprovalCommand.Execute));
                        items.AddComponentParameter(17, "CanExecute", InjuredPartyAssessmentHearingApprovalCanExecute());
                        items.AddAttribute(18, "ChildContent", new RenderFragment(text => text.AddMarkupContent(19, "Svar på partshøring")));
                        items.CloseComponent();
                    }));
                    authorized.CloseComponent();
                }));
                builder.CloseComponent();

                // This is the same response action as the caseworker menu's second item and reuses
                // the same command instance.
                builder.OpenComponent<CaseFileAuthorizeView>(21);
                builder.AddComponentParameter(22, "CaseFileRoles", CaseFileRole.InjuredParty);
                builder.AddAttribute(23, "ChildContent", new RenderFragment(authorized =>
                {
                    authorized.OpenComponent<SytenexDropdownButton>(24);
                    authorized.AddComponentParameter(25, "Text", "Tilføj...");
                    authorized.AddAttribute(26, "ChildContent", new RenderFragment(items =>
                    {
                        items.OpenComponent<SytenexCommandDropdownItem>(27);
                        items.AddComponentParameter(28, "Execute", new Func<Task>(AddInjuredPartyAssessmentHearingApprovalCommand.Execute));
                        items.AddComponentParameter(29, "CanExecute", InjuredPartyAssessmentHearingApprovalCanExecute());
                        items.AddAttribute(30, "ChildContent", new RenderFragment(text => text.AddMarkupContent(31, "Svar på partshøring")));
                        items.CloseComponent();
                    }));
                    authorized.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenComponent<SytenexStatusMessageGroup>(32);
                builder.AddComponentParameter(33, "Messages", PageStatusMessages);
                builder.AddComponentParameter(34, "Page", this);
                builder.CloseComponent();
            }

            // IsFixed tells Blazor not to track changes to these cascaded values, so descendants
            // get the value without subscribing to updates.
            builder.OpenComponent<CascadingValue<CaseCardLocator>>(35);
            builder.AddComponentParameter(36, "Value", CaseCardLocator);
            builder.AddComponentParameter(37, "IsFixed", true);
            builder.AddAttribute(38, "ChildContent", new RenderFragment(locatorContent =>
            {
                locatorContent.OpenComponent<CascadingValue<CaseFileModel>>(39);
                locatorContent.AddComponentParameter(40, "Value", CaseFile);
                locatorContent.AddComponentParameter(41, "IsFixed", true);
                locatorContent.AddAttribute(42, "ChildContent", new RenderFragment(caseFileContent =>
                {
                    caseFileContent.OpenComponent<CascadingValue<IList<NotificationInfo>>>(43);
                    caseFileContent.AddComponentParameter(44, "Value", _pageNotifications);
                    caseFileContent.AddComponentParameter(45, "IsFixed", true);
                    // The cards are built as a fragment inside all three cascading values, so each
                    // display card can receive the locator, the case file and the notifications.
                    caseFileContent.AddAttribute(46, "ChildContent", new RenderFragment(BuildCaseCards));
                    caseFileContent.CloseComponent();
                }));
                locatorContent.CloseComponent();
            }));
            builder.CloseComponent();

            // The command components need CaseFile, so they are emitted only after it is set.
            if (CaseFile != null)
            {
                builder.OpenComponent<SytenexNewCaseCardCommand<InjuredPartyAssessmentHearingCaseCardModel, InjuredPartyAssessmentHearingCaseCardForm>>(56);
                builder.AddComponentParameter(57, "Command", AddInjuredPartyAssessmentHearingCommand);
                builder.AddComponentParameter(58, "DialogTitle", "Tilføj partshøring af skadesopgørelse");
                builder.CloseComponent();

                builder.OpenComponent<SytenexNewCaseCardCommand<InjuredPartyAssessmentHearingApprovalCaseCardModel, InjuredPartyAssessmentHearingApprovalCaseCardForm>>(60);
                builder.AddComponentParameter(61, "Command", AddInjuredPartyAssessmentHearingApprovalCommand);
                builder.AddComponentParameter(62, "DialogTitle", "Tilføj svar på partshøring");
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Hearings appear in the order of InjuredPartyAssessmentHearingCaseCards. Each response is
        /// placed directly under the hearing it refers to rather than in a list of its own.
        /// </summary>
        private void BuildCaseCards(RenderTreeBuilder builder)
        {
            if (CaseFile == null)
                return;

            // The CaseFileLoaded check keeps the empty-state message from showing while the case
            // file is still loading.
            if (CaseFile.InjuredPartyAssessmentHearingCaseCards.IsNullOrEmpty() && CaseFileLoaded)
            {
                builder.OpenComponent<SytenexInfoMessage>(47);
                builder.AddAttribute(48, "ChildContent", new RenderFragment(text =>
                    text.AddMarkupContent(49, "Her bliver partshøringen vist, når en skadesopgørelse kommer i partshøring.")));
                builder.CloseComponent();
            }
            else
            {
                foreach (var card in CaseFile.InjuredPartyAssessmentHearingCaseCards)
                {
                    builder.OpenComponent<InjuredPartyAssessmentHearingDisplayCard>(50);
                    builder.AddComponentParameter(51, "CaseCard", card);
                    builder.AddComponentParameter(52, "ScrollToElement", ScrollToElement(card.CaseCardId));
                    // Keying on the card object lets Blazor keep each display component matched to
                    // its card when cards are added or reordered.
                    builder.SetKey(card);
                    builder.CloseComponent();

                    // A response is linked through InjuredPartyAssessmentHearingCaseCardId, and
                    // approval is used only when TrySingle returns true.
                    if (CaseFile.InjuredPartyAssessmentHearingApprovalCaseCards
                            .TrySingle(x => x.InjuredPartyAssessmentHearingCaseCardId == card.CaseCardId, out var approval))
                    {
                        builder.OpenComponent<InjuredPartyAssessmentHearingApprovalDisplayCard>(53);
                        builder.AddComponentParameter(54, "CaseCard", approval);
                        // The response card is given the hearing's CaseCardId rather than its own,
                        // so both cards use the hearing's id for scrolling.
                        builder.AddComponentParameter(55, "ScrollToElement", ScrollToElement(card.CaseCardId));
                        builder.SetKey(approval);
                        builder.CloseComponent();
                    }
                }
            }
        }

        /// <summary>
        /// If PageNotificationsDict has no entry for PageName, the previous list is kept. The
        /// lookup runs before the base call.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (PageNotificationsDict.TryGetValue(PageName, out var notifications))
                _pageNotifications = notifications;

            await base.OnParametersSetAsync();
        }

        /// <summary>
        /// Creates a hearing already linked to the given damage assessment and shows it in an
        /// add-mode EditModal. The model is sent to CaseCardCrudApi only after the dialog closes
        /// without being cancelled.
        /// </summary>
        public async Task AddInjuredPartyAssessmentHearingCaseCardForDamageAssessment(Guid damageAssessmentCaseCardId)
        {

            var model = new InjuredPartyAssessmentHearingCaseCardModel { DamageAssessmentCaseCardId = damageAssessmentCaseCardId };

            var options = new ModalOptions();
            var parameters = new ModalParameters();
            parameters.Add(nameof(EditModal<InjuredPartyAssessmentHearingCaseCardModel, InjuredPartyAssessmentHearingCaseCardForm>.Model), model);
            parameters.Add(nameof(EditModal<InjuredPartyAssessmentHearingCaseCardModel, InjuredPartyAssessmentHearingCaseCardForm>.Title), "Tilføj partshøring af skadesopgørelse");
            parameters.Add(nameof(EditModal<InjuredPartyAssessmentHearingCaseCardModel, InjuredPartyAssessmentHearingCaseCardForm>.EditMode), FormMode.AddNew);
            parameters.Add(nameof(EditModal<InjuredPartyAssessmentHearingCaseCardModel, InjuredPartyAssessmentHearingCaseCardForm>.CaseFile), CaseFile);
            // The empty first argument leaves the modal's own title unset, since the visible title
            // is passed through the Title parameter. Awaiting Result waits until the dialog
            // closes.
            var result = await ModalService.Show<EditModal<InjuredPartyAssessmentHearingCaseCardModel, InjuredPartyAssessmentHearingCaseCardForm>>(string.Empty, parameters, options).Result;

            // Nothing is saved when the user cancels.
            if (result.Cancelled)
                return;

            await CaseCardCrudApi.AddAsync(CaseFile.CaseFileId, model);
        }

        /// <summary>
        /// Works like the hearing method, but the response carries both the hearing id and the
        /// given title and is saved through ApprovalCaseCardCrudApi.
        /// </summary>
        public async Task AddInjuredPartyAssessmentHearingApprovalCaseCardForHearing(Guid HearingCaseCardId, string title)
        {
            var model = new InjuredPartyAssessmentHearingApprovalCaseCardModel
            {
                InjuredPartyAssessmentHearingCaseCardId = HearingCaseCardId,
                Title = title
            };

            var options = new ModalOptions();
            var parameters = new ModalParameters();
            parameters.Add(nameof(EditModal<InjuredPartyAssessmentHearingApprovalCaseCardModel, InjuredPartyAssessmentHearingApprovalCaseCardForm>.Model), model);
            parameters.Add(nameof(EditModal<InjuredPartyAssessmentHearingApprovalCaseCardModel, InjuredPartyAssessmentHearingApprovalCaseCardForm>.Title), "Tilføj svar på partshøring");
            parameters.Add(nameof(EditModal<InjuredPartyAssessmentHearingApprovalCaseCardModel, InjuredPartyAssessmentHearingApprovalCaseCardForm>.EditMode), FormMode.AddNew);
            parameters.Add(nameof(EditModal<InjuredPartyAssessmentHearingApprovalCaseCardModel, InjuredPartyAssessmentHearingApprovalCaseCardForm>.CaseFile), CaseFile);
            var result = await ModalService.Show<EditModal<InjuredPartyAssessmentHearingApprovalCaseCardModel, InjuredPartyAssessmentHearingApprovalCaseCardForm>>(string.Empty, parameters, options).Result;

            if (result.Cancelled)
                return;

            await ApprovalCaseCardCrudApi.AddAsync(CaseFile.CaseFileId, model);
        }

        #region Command Execution checks

        /// <summary>
        /// True only while the case is open and at least one damage assessment with IsCompleted
        /// true has no hearing referring to it. For example, completed assessments A (with a
        /// hearing) and B (without one) give true, while A alone gives false.
        /// </summary>
        protected bool InjuredPartyAssessmentHearingCanExecute() =>
                CaseFile.DamageAssessmentCaseCards
                    .Where(x => x.IsCompleted == true)
                    .Any(x => CaseFile.InjuredPartyAssessmentHearingCaseCards
                        .All(y => y.DamageAssessmentCaseCardId != x.CaseCardId))
                && !CaseFile.CaseClosed;

        /// <summary>
        /// True only while the case is open and some hearing has no response pointing at it.
        /// Hearings H1 (answered) and H2 (unanswered) give true, and an empty hearing list gives
        /// false because Any finds nothing.
        /// </summary>
        protected bool InjuredPartyAssessmentHearingApprovalCanExecute() =>
                CaseFile.InjuredPartyAssessmentHearingCaseCards
                .Any(x => CaseFile.InjuredPartyAssessmentHearingApprovalCaseCards
                    .All(y => y.InjuredPartyAssessmentHearingCaseCardId != x.CaseCardId))
                && !CaseFile.CaseClosed;

        #endregion

        /// <summary>
        /// Each property is supplied by dependency injection and typed by the card model it stores.
        /// </summary>
        [Inject]
        private ICaseCardCrudApi<InjuredPartyAssessmentHearingApprovalCaseCardModel> ApprovalCaseCardCrudApi { get; set; }

        [Inject]
        private ICaseCardCrudApi<InjuredPartyAssessmentHearingCaseCardModel> CaseCardCrudApi { get; set; }
    }
}
