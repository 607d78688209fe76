/*
 * Renders the assessment view of one case file and wires its "add" commands to dialogs.
 * BuildRenderTree draws a header with role-gated dropdowns whose items run DelegateCommand
 * instances, then the case cards inside three fixed cascading values, then
 * SytenexNewCaseCardCommand components that receive those same command instances. Which
 * event-report dialog component is rendered depends on the case file's loss event type, so one
 * AddEventReportCommand serves flood, storm surge, drought or terror. Each item's enabled state is
 * recomputed on every render from the cards currently on the case file. OnParametersSetAsync picks
 * this page's notifications before rendering cascades them, and
 * AddDamageAssessmentForDamagedObject opens the edit modal directly and saves through the injected
 * API.
 */
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.CaseCards.Reports;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Models.CaseCards.Reports;
using Fenrerix.Shared;
namespace Fenrerix.Client.Pages.CaseFilePages;

/// <summary>
/// Two routes let the page open with or without a trailing case card id; each rendered card is
/// given ScrollToElement evaluated with its own CaseCardId.
/// </summary>
[Route("/sager/{CaseFileNumber}/taksation/")]
[Route("/sager/{CaseFileNumber}/taksation/{CaseCardId}")]
[Layout(typeof(CaseFileLayout))]
public class AssessmentPage : CaseFilePageBase
{
    /// <summary>
    /// Each command is created once per page instance, and that same object is passed to a dropdown
    /// item's Execute and to a dialog component's Command parameter, so both sides refer to one
    /// command.
    /// </summary>
    public DelegateCommand AddInspectionAppointmentCommand = new DelegateCommand();
    public DelegateCommand AddSiteSurveyCommand = new DelegateCommand();
    public DelegateCommand AddDamageAssessmentCommand = new DelegateCommand();
    public DelegateCommand AddEventReportCommand = new DelegateCommand();
    /// <summary>
    /// Used only by AddDamageAssessmentForDamagedObject; the null! initializer only silences
    /// nullability, because injection fills the property after construction.
    /// </summary>
    [Inject] ICaseCardCrudApi<DamageAssessmentCaseCardModel> CaseCardCrudApi { get; set; } = null!;
    /// <summary>
    /// Starts as an empty list so the cascaded notifications value is never null, and is replaced
    /// by OnParametersSetAsync only when the shared dictionary has an entry for PageName.
    /// </summary>
    IList<NotificationInfo> _pageNotifications = new List<NotificationInfo>();
    /// <summary>
    /// Serves as the key into PageNotificationsDict when this page's notifications are looked up.
    /// </summary>
    protected override string PageName => "taksation";

    /// <summary>
    /// Sequence numbers are hand-assigned and must stay unique and tied to their source position so
    /// render diffs line up; 42 to 53 are the cascading wrappers, 54 to 79 are taken by
    /// RenderCaseCards, and 80 to 102 by the dialog components.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The header and status messages need a loaded case file, but the cascading wrappers and
        // the two unconditional dialog components below are rendered even when CaseFile is null.
        if (CaseFile != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-row justify-content-between");
            builder.AddMarkupContent(2, "<h4>Taksation</h4>\r\n\r\n        ");

            // The first dropdown, with the inspection appointment, damage assessment and event
            // report items, is handed to CaseFileAuthorizeView with the LocalAssessor role as its
            // parameter.
            builder.OpenComponent<CaseFileAuthorizeView>(3);
            builder.AddComponentParameter(4, "CaseFileRoles", (CaseFileRole?)CaseFileRole.LocalAssessor);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(authorizedContent =>
            {
                authorizedContent.OpenComponent<SytenexDropdownButton>(6);
                authorizedContent.AddComponentParameter(7, "Text", "Tilføj...");
                authorizedContent.AddAttribute(8, "ChildContent", (RenderFragment)(dropdownContent =>
                {
                    dropdownContent.OpenComponent<SytenexCommandDropdownItem>(9);
                    dropdownContent.AddComponentParameter(10, "Execute", (Func<Task>)AddInspectionAppointmentCommand.Execute);
                    // Enabled state comes from the base class helper for the InspectionAppointment
                    // card type and is evaluated on this render, not when the item is clicked.
                    dropdownContent.AddComponentParameter(11, "CanExecute", SingleCaseCardCanExecute(CaseCardType.InspectionAppointment, false));
                    dropdownContent.AddAttribute(12, "ChildContent", (RenderFragment)(itemContent => itemContent.AddContent(13, "Aftale om besigtigelse")));
                    dropdownContent.CloseComponent();
                    dropdownContent.AddMarkupContent(14, "\r\n                ");

                    dropdownContent.OpenComponent<SytenexCommandDropdownItem>(15);
                    dropdownContent.AddComponentParameter(16, "Execute", (Func<Task>)AddDamageAssessmentCommand.Execute);
                    // Enabled while fewer damage assessments exist than damaged objects on an open
                    // case, as computed in DamageAssessmentCanExecute.
                    dropdownContent.AddComponentParameter(17, "CanExecute", DamageAssessmentCanExecute());
                    dropdownContent.AddAttribute(18, "ChildContent", (RenderFragment)(itemContent => itemContent.AddMarkupContent(19, "Skadesopgørelse")));
                    dropdownContent.CloseComponent();
                    dropdownContent.AddMarkupContent(20, "\r\n                ");

                    dropdownContent.OpenComponent<SytenexCommandDropdownItem>(21);
                    dropdownContent.AddComponentParameter(22, "Execute", (Func<Task>)AddEventReportCommand.Execute);
                    // Enabled only while the case file has no event report of any of the four
                    // kinds and is not closed.
                    dropdownContent.AddComponentParameter(23, "CanExecute", EventReportCanExecute());
                    dropdownContent.AddAttribute(24, "ChildContent", (RenderFragment)(itemContent => itemContent.AddMarkupContent(25, "Hændelsesrapport")));
                    dropdownContent.CloseComponent();
                }));
                authorizedContent.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(26, "\r\n        ");

            // The second dropdown, holding only the site survey item, is given the Caseworker role
            // and a loss event type list containing only Drought.
            builder.OpenComponent<CaseFileAuthorizeView>(27);
            builder.AddComponentParameter(28, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Caseworker);
            builder.AddComponentParameter(29, "LossEventTypes", (IList<LossEventType>)new List<LossEventType> { LossEventType.Drought });
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(authorizedContent =>
            {
                authorizedContent.OpenComponent<SytenexDropdownButton>(31);
                authorizedContent.AddComponentParameter(32, "Text", "Tilføj...");
                authorizedContent.AddAttribute(33, "ChildContent", (RenderFragment)(dropdownContent =>
                {
                    dropdownContent.OpenComponent<SytenexCommandDropdownItem>(34);
                    dropdownContent.AddComponentParameter(35, "Execute", (Func<Task>)AddSiteSurveyCommand.Execute);
                    dropdownContent.AddComponentParameter(36, "CanExecute", SingleCaseCardCanExecute(CaseCardType.SiteSurvey, false));
                    dropdownContent.AddAttribute(37, "ChildContent", (RenderFragment)(itemContent => itemContent.AddMarkupContent(38, "Aftale med skadestedsundersøger")));
                    dropdownContent.CloseComponent();
                }));
                authorizedContent.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // The status message group receives the page itself as well as its messages.
            builder.OpenComponent<SytenexStatusMessageGroup>(39);
            builder.AddComponentParameter(40, "Messages", PageStatusMessages);
            builder.AddComponentParameter(41, "Page", (CaseFilePageBase)this);
            builder.CloseComponent();
        }

        // Three nested fixed cascading values give descendants the case card locator, the case
        // file and this page's notification list; IsFixed means descendants do not subscribe to
        // later changes of these values.
        builder.OpenComponent<CascadingValue<CaseCardLocator>>(42);
        builder.AddComponentParameter(43, "Value", CaseCardLocator);
        builder.AddComponentParameter(44, "IsFixed", true);
        builder.AddComponentParameter(45, "ChildContent", (RenderFragment)(locatorContent =>
        {
            locatorContent.OpenComponent<CascadingValue<CaseFileModel>>(46);
            locatorContent.AddComponentParameter(47, "Value", CaseFile);
            locatorContent.AddComponentParameter(48, "IsFixed", true);
            locatorContent.AddComponentParameter(49, "ChildContent", (RenderFragment)(caseFileContent =>
            {
                caseFileContent.OpenComponent<CascadingValue<IList<NotificationInfo>>>(50);
                caseFileContent.AddComponentParameter(51, "Value", _pageNotifications);
                caseFileContent.AddComponentParameter(52, "IsFixed", true);
                // RenderCaseCards is passed as the innermost child content, so it reads CaseFile
                // at the moment this fragment renders.
                caseFileContent.AddComponentParameter(53, "ChildContent", (RenderFragment)RenderCaseCards);
                caseFileContent.CloseComponent();
            }));
            locatorContent.CloseComponent();
        }));
        builder.CloseComponent();

        if (CaseFile != null)
        {
            // These checks all compare the same property against different values, so at most one
            // event-report dialog is rendered; for any other loss event type no component receives
            // AddEventReportCommand.
            if (CaseFile.LossEventType == LossEventType.Flood)
            {
                builder.OpenComponent<SytenexNewCaseCardCommand<FloodEventReportCaseCardModel, WaterEventReportCaseCardForm>>(80);
                builder.AddComponentParameter(81, "Command", AddEventReportCommand);
                builder.AddComponentParameter(82, "DialogTitle", "Tilføj hændelsesrapport for oversvømmelse (vandløb eller sø)");
                builder.CloseComponent();
            }
            if (CaseFile.LossEventType == LossEventType.StormSurge)
            {
                builder.OpenComponent<SytenexNewCaseCardCommand<StormSurgeEventReportCaseCardModel, WaterEventReportCaseCardForm>>(83);
                builder.AddComponentParameter(84, "Command", AddEventReportCommand);
                builder.AddComponentParameter(85, "DialogTitle", "Tilføj hændelsesrapport for stormflod");
                builder.CloseComponent();
            }
            // Drought also renders the site survey dialog, the one bound to the command behind the
            // Caseworker drought dropdown item.
            if (CaseFile.LossEventType == LossEventType.Drought)
            {
                builder.OpenComponent<SytenexNewCaseCardCommand<DroughtEventReportCaseCardModel, DroughtEventReportCaseCardForm>>(86);
                builder.AddComponentParameter(87, "Command", AddEventReportCommand);
                builder.AddComponentParameter(88, "DialogTitle", "Tilføj hændelsesrapport for tørke");
                builder.CloseComponent();
                builder.AddMarkupContent(89, "\r\n        ");
                builder.OpenComponent<SytenexNewCaseCardCommand<SiteSurveyCaseCardModel, SiteSurveyCaseCardForm>>(90);
                builder.AddComponentParameter(91, "Command", AddSiteSurveyCommand);
                builder.AddComponentParameter(92, "DialogTitle", "Tilføj aftale med skadestedsundersøger");
                builder.CloseComponent();
            }
            if (CaseFile.LossEventType == LossEventType.Terror)
            {
                builder.OpenComponent<SytenexNewCaseCardCommand<TerrorEventReportCaseCardModel, TerrorEventReportCaseCardForm>>(93);
                builder.AddComponentParameter(94, "Command", AddEventReportCommand);
                builder.AddComponentParameter(95, "DialogTitle", "Tilføj hændelsesrapport for terror");
                builder.CloseComponent();
            }
        }

        // The inspection appointment and damage assessment dialogs are rendered for every case
        // file regardless of loss event type.
        builder.OpenComponent<SytenexNewCaseCardCommand<InspectionAppointmentCaseCardModel, InspectionAppointmentCaseCardForm>>(96);
        builder.AddComponentParameter(97, "Command", AddInspectionAppointmentCommand);
        builder.AddComponentParameter(98, "DialogTitle", "Tilføj aftale om besigtigelse");
        builder.CloseComponent();
        builder.AddMarkupContent(99, "\r\n");
        builder.OpenComponent<SytenexNewCaseCardCommand<DamageAssessmentCaseCardModel, DamageAssessmentCaseCardForm>>(100);
        builder.AddComponentParameter(101, "Command", AddDamageAssessmentCommand);
        builder.AddComponentParameter(102, "DialogTitle", "Tilføj skadesopgørelse");
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws the page body: an info message when nothing exists yet, otherwise the single-instance
    /// cards in a fixed order followed by one card per damage assessment.
    /// </summary>
    void RenderCaseCards(RenderTreeBuilder builder)
    {
        if (CaseFile == null)
        {
            return;
        }

        // The empty-page message waits for CaseFileLoaded, so while loading with no cards this
        // falls through and renders no cards instead of the message.
        if (PageIsEmpty() && CaseFileLoaded)
        {
            builder.OpenComponent<SytenexInfoMessage>(54);
            builder.AddAttribute(55, "ChildContent", (RenderFragment)(messageContent =>
                messageContent.AddMarkupContent(56, "Her bliver taksationen vist, når den er foretaget af taksator.")));
            builder.CloseComponent();
            return;
        }

        // Each single-instance card is drawn only when present, in the order inspection
        // appointment, site survey, storm surge, flood, drought, terror.
        if (CaseFile.InspectionAppointmentCaseCard != null)
        {
            builder.OpenComponent<InspectionAppointmentDisplayCard>(57);
            builder.AddComponentParameter(58, "CaseCard", CaseFile.InspectionAppointmentCaseCard);
            builder.AddComponentParameter(59, "ScrollToElement", ScrollToElement(CaseFile.InspectionAppointmentCaseCard.CaseCardId));
            builder.CloseComponent();
        }
        if (CaseFile.SiteSurveyCaseCard != null)
        {
            builder.OpenComponent<SiteSurveyDisplayCard>(60);
            builder.AddComponentParameter(61, "CaseCard", CaseFile.SiteSurveyCaseCard);
            builder.AddComponentParameter(62, "ScrollToElement", ScrollToElement(CaseFile.SiteSurveyCaseCard.CaseCardId));
            builder.CloseComponent();
        }
        if (CaseFile.StormSurgeEventReportCaseCard != null)
        {
            builder.OpenComponent<WaterEventReportDisplayCard<StormSurgeEventReportCaseCardModel>>(63);
            builder.AddComponentParameter(64, "TitleString", "Stormflod (fjord eller hav)");
            builder.AddComponentParameter(65, "CaseCard", CaseFile.StormSurgeEventReportCaseCard);
            builder.AddComponentParameter(66, "ScrollToElement", ScrollToElement(CaseFile.StormSurgeEventReportCaseCard.CaseCardId));
            builder.CloseComponent();
        }
        if (CaseFile.FloodEventReportCaseCard != null)
        {
            builder.OpenComponent<WaterEventReportDisplayCard<FloodEventReportCaseCardModel>>(67);
            builder.AddComponentParameter(68, "TitleString", "Oversvømmelse (vandløb eller sø)");
            builder.AddComponentParameter(69, "CaseCard", CaseFile.FloodEventReportCaseCard);
            builder.AddComponentParameter(70, "ScrollToElement", ScrollToElement(CaseFile.FloodEventReportCaseCard.CaseCardId));
            builder.CloseComponent();
        }
        if (CaseFile.DroughtEventReportCaseCard != null)
        {
            builder.OpenComponent<DroughtEventReportDisplayCard>(71);
            builder.AddComponentParameter(72, "CaseCard", CaseFile.DroughtEventReportCaseCard);
            builder.AddComponentParameter(73, "ScrollToElement", ScrollToElement(CaseFile.DroughtEventReportCaseCard.CaseCardId));
            builder.CloseComponent();
        }
        if (CaseFile.TerrorEventReportCaseCard != null)
        {
            builder.OpenComponent<TerrorEventReportDisplayCard>(74);
            builder.AddComponentParameter(75, "CaseCard", CaseFile.TerrorEventReportCaseCard);
            builder.AddComponentParameter(76, "ScrollToElement", ScrollToElement(CaseFile.TerrorEventReportCaseCard.CaseCardId));
            builder.CloseComponent();
        }
        foreach (var caseCard in CaseFile.DamageAssessmentCaseCards)
        {
            builder.OpenComponent<DamageAssessmentDisplayCard>(77);
            builder.AddComponentParameter(78, "CaseCard", caseCard);
            builder.AddComponentParameter(79, "ScrollToElement", ScrollToElement(caseCard.CaseCardId));
            // Keying each display card by its model instance lets the framework keep a card
            // component tied to the same assessment when assessments are added, removed or
            // reordered, instead of reusing components by position.
            builder.SetKey(caseCard);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Example: with 3 damaged objects and 2 damage assessments on an open case this returns true;
    /// once a third assessment exists, 3 &lt; 3 fails and adding is disabled.
    /// </summary>
    protected bool DamageAssessmentCanExecute()
    {
        return CaseFile != null
            && CaseFile.DamageAssessmentCaseCards.Count < CaseFile.DamagedObjectCaseCards.Count
            && !CaseFile.CaseClosed;
    }

    protected bool EventReportCanExecute()
    {

        // True only with a case file, no event report of any kind and an open case, so a case file
        // carries at most one event report through this page's command.
        return CaseFile != null
            && CaseFile.StormSurgeEventReportCaseCard == null
            && CaseFile.FloodEventReportCaseCard == null
            && CaseFile.DroughtEventReportCaseCard == null
            && CaseFile.TerrorEventReportCaseCard == null
            && !CaseFile.CaseClosed;
    }
    
    /// <summary>
    /// When the dictionary has no entry for PageName the previous list reference is kept, which at
    /// first load is the empty list from the field initializer; the base call then runs as usual.
    /// </summary>
    protected override Task OnParametersSetAsync()
    {
        if(PageNotificationsDict.TryGetValue(PageName, out var notifications))
        {
            _pageNotifications = notifications;
        }

        return base.OnParametersSetAsync();
    }

    /// <summary>
    /// Opens the damage assessment edit modal for a given damaged object and saves the result. The
    /// new model is pre-linked to that object, and modal parameters are keyed by nameof the
    /// EditModal properties so they stay in step with renames. The same newCaseCard instance shown
    /// in the modal is the one sent to AddAsync; the modal's result data is not read. A cancelled
    /// result returns without saving, and CaseFile! assumes a loaded case file when the modal is
    /// confirmed.
    /// </summary>
    public async Task AddDamageAssessmentForDamagedObject(Guid damagedObjectCaseCardId)
    {
        var newCaseCard = new DamageAssessmentCaseCardModel() 
        { 
            DamagedObjectCaseCardId = damagedObjectCaseCardId 
        };
        var modalOptions = new ModalOptions();
        var modalParameters = new ModalParameters();
        modalParameters.Add(nameof(EditModal<DamageAssessmentCaseCardModel, DamageAssessmentCaseCardForm>.Model), newCaseCard);
        modalParameters.Add(nameof(EditModal<DamageAssessmentCaseCardModel, DamageAssessmentCaseCardForm>.Title), "Tilføj skadesopgørelse");
        modalParameters.Add(nameof(EditModal<DamageAssessmentCaseCardModel, DamageAssessmentCaseCardForm>.EditMode), FormMode.AddNew);
        modalParameters.Add(nameof(CaseFile), CaseFile);
        var modalReference = ModalService.Show<EditModal<DamageAssessmentCaseCardModel, DamageAssessmentCaseCardForm>>("", modalParameters, modalOptions);
        var modalResult = await modalReference.Result;
        if (modalResult.Cancelled)
        {
            return;
        }
        await CaseCardCrudApi.AddAsync(CaseFile!.CaseFileId, newCaseCard);
    }

    /// <summary>
    /// Dereferences CaseFile without a check; its only caller here, RenderCaseCards, returns early
    /// when CaseFile is null.
    /// </summary>
    bool PageIsEmpty() => CaseFile.InspectionAppointmentCaseCard == null
                            && CaseFile.SiteSurveyCaseCard == null
                            && CaseFile.StormSurgeEventReportCaseCard == null
                            && CaseFile.FloodEventReportCaseCard == null
                            && CaseFile.DroughtEventReportCaseCard == null
                            && CaseFile.TerrorEventReportCaseCard == null
                            && CaseFile.DamageAssessmentCaseCards.IsNullOrEmpty();
}
