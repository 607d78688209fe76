/*
 * Shows the decision case cards of a case file and offers commands to add new ones. The decision
 * cards are a supervisory approval, caseworker assessment approvals and a case completion.
 * Supervisors get an add menu, with storm surge and flood passed as loss event types to the
 * authorize view. Caseworkers get a separate menu whose items are enabled by checks over the case
 * file. Each menu item calls Execute on one of three DelegateCommand fields; the same command
 * objects are handed to SytenexNewCaseCardCommand components rendered at the end of the tree, each
 * with its dialog title. The locator, case file and page notifications are cascaded to the display
 * cards. A separate public method opens an edit modal for an approval tied to one damage
 * assessment and saves the result through the CRUD API.
 */
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using CaseFileModel = Fenrerix.Models.CaseFileModel;

namespace Fenrerix.Client.Pages.CaseFilePages;
[Layout(typeof(CaseFileLayout))]
[Route("/sager/{CaseFileNumber}/afgoerelser/")]
[Route("/sager/{CaseFileNumber}/afgoerelser/{CaseCardId}")]
public class DecisionsPage : CaseFilePageBase
{
    [Inject] private ICaseCardCrudApi<DamageAssessmentCaseCardModel> DamageAssessmentCrudApi { get; set; } = default!;
    /// <summary>
    /// Client used to save caseworker assessment approval cards created by the modal flow below.
    /// </summary>
    [Inject] private ICaseCardCrudApi<CaseWorkerAssessmentApprovalCaseCardModel> CaseCardCrudApi { get; set; } = default!;

    /// <summary>
    /// Key into PageNotificationsDict; also the route segment of this page.
    /// </summary>
    protected override string PageName { get; } = "afgoerelser";
    /// <summary>
    /// Each command is shared: a dropdown item calls Execute, and the matching
    /// SytenexNewCaseCardCommand near the end of the render tree receives the same instance as its
    /// Command.
    /// </summary>
    public DelegateCommand AddSupervisoryApprovalCommand = new();
    public DelegateCommand AddCaseCompletionCommand = new();
    public DelegateCommand AddCaseWorkerAssessmentApprovalCommand = new();
    private IList<NotificationInfo> _pageNotifications = new List<NotificationInfo>();

    protected override async Task OnParametersSetAsync()
    {
        // Runs before the base call; when the dictionary has no entry for this page, the last list
        // assigned (initially empty) stays in place.
        if (PageNotificationsDict.TryGetValue(PageName, out var pageNotifications)) _pageNotifications = pageNotifications;
        await base.OnParametersSetAsync();
    }

    /// <summary>
    /// Builds a new approval model bound to the given damage assessment and opens it in a generic
    /// edit modal in add mode. It saves only if the user does not cancel.
    /// </summary>
    public async Task AddCaseWorkerAssessmentApprovalCaseCardForDamageAssessment(Guid damageAssessmentCaseCardId)
    {
        var model = new CaseWorkerAssessmentApprovalCaseCardModel
        {
            DamageAssessmentCaseCardId = damageAssessmentCaseCardId
        };
        var options = new Blazored.Modal.ModalOptions();
        var parameters = new Blazored.Modal.ModalParameters();
        // Keys must match the parameter names of the EditModal component, because ModalParameters
        // are passed by name.
        parameters.Add("Model", model);
        parameters.Add("Title", "Tilføj godkendelse");
        parameters.Add("EditMode", Fenrerix.Client.Shared.FormMode.AddNew);
        parameters.Add("CaseFile", CaseFile);

        var resultTask = ModalService.Show<EditModal<CaseWorkerAssessmentApprovalCaseCardModel,
            CaseWorkerAssessmentApprovalCaseCardForm>>("", parameters, options).Result;
        var result = await resultTask;

        // On cancel nothing is sent to the server and the model is dropped.
        if (result.Cancelled)
        {
            return;
        }

        // The object saved is the same model instance passed to the modal, not result.Data, so the
        // form's edits must be applied to that instance.
        await CaseCardCrudApi.AddAsync(CaseFile.CaseFileId, model);
    }

    /// <summary>
    /// True when at least one completed damage assessment has no approval card pointing at it and
    /// the case is still open. For example, with completed assessments A and B and an approval only
    /// for A, B qualifies and the result is true; once B is approved as well it becomes false.
    /// </summary>
    protected bool CaseWorkerAssessmentCanExecute()
    {
        return CaseFile.DamageAssessmentCaseCards.Where(x => x.IsCompleted == true)
                .Any(x =>
                    CaseFile.CaseWorkerAssessmentApprovalCaseCards.All(y => y.DamageAssessmentCaseCardId != x.CaseCardId))
               && CaseFile.CaseClosed == false;
    }

    /// <summary>
    /// The page counts as empty only when no supervisory approval, no case completion and no
    /// caseworker approval exist; this drives the info message below.
    /// </summary>
    private bool PageIsEmpty()
    {
        return CaseFile.SupervisoryApprovalCaseCard == null && 
               CaseFile.CaseCompletionCaseCard == null && 
               CaseFile.CaseWorkerAssessmentApprovalCaseCards.IsNullOrEmpty();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (CaseFile != null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "d-flex flex-row justify-content-between");
            __builder.AddMarkupContent(2, "<h4>Afgørelser</h4>\r\n\r\n        ");
            __builder.OpenComponent<CaseFileAuthorizeView>(3);
            // The supervisor menu's visibility is decided by CaseFileAuthorizeView from this role
            // and the storm-surge/flood list passed with it.
            __builder.AddComponentParameter(4, "CaseFileRoles", (CaseFileRole?)CaseFileRole.SuperVisor);
            __builder.AddComponentParameter(5, "LossEventTypes",
                (IList<LossEventType>)new List<LossEventType> { LossEventType.StormSurge, LossEventType.Flood });
            __builder.AddAttribute(6, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<SytenexDropdownButton>(7);
                __builder2.AddComponentParameter(8, "Text", "Tilføj...");
                __builder2.AddAttribute(9, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<SytenexCommandDropdownItem>(10);
                    __builder3.AddComponentParameter(11, "Execute", new Func<Task>(AddSupervisoryApprovalCommand.Execute));
                    // Enabled state comes from the base's SingleCaseCardCanExecute for the
                    // supervisory-approval type.
                    __builder3.AddComponentParameter(12, "CanExecute",
                        SingleCaseCardCanExecute(CaseCardType.SupervisoryApproval, false));
                    __builder3.AddAttribute(13, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.AddContent(14, "Sekretariatsgodkendelse");
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(15, "\r\n        ");
            __builder.OpenComponent<CaseFileAuthorizeView>(16);
            __builder.AddComponentParameter(17, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Caseworker);
            __builder.AddAttribute(18, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<SytenexDropdownButton>(19);
                __builder2.AddComponentParameter(20, "Text", "Tilføj...");
                __builder2.AddAttribute(21, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<SytenexCommandDropdownItem>(22);
                    __builder3.AddComponentParameter(23, "Execute", new Func<Task>(AddCaseWorkerAssessmentApprovalCommand.Execute));
                    // Evaluated during rendering, so the enabled state is recomputed on every
                    // render of the page.
                    __builder3.AddComponentParameter(24, "CanExecute", CaseWorkerAssessmentCanExecute());
                    __builder3.AddAttribute(25, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.AddMarkupContent(26, "Godkendelse af skadesopgørelse");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(27, "\r\n                ");
                    __builder3.OpenComponent<SytenexCommandDropdownItem>(28);
                    __builder3.AddComponentParameter(29, "Execute", new Func<Task>(AddCaseCompletionCommand.Execute));
                    __builder3.AddComponentParameter(30, "CanExecute",
                        SingleCaseCardCanExecute(CaseCardType.CaseCompletion, false));
                    __builder3.AddAttribute(31, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.AddContent(32, "Sagsafslutning");
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.OpenComponent<SytenexStatusMessageGroup>(33);
            // The page itself is passed along with the messages, typed as the base page class.
            __builder.AddComponentParameter(34, "Messages", (IEnumerable<ClientStatusMessage>)PageStatusMessages);
            __builder.AddComponentParameter(35, "Page", (CaseFilePageBase)this);
            __builder.CloseComponent();
        }

        // These cascading values wrap the card area whether or not CaseFile is loaded, so the null
        // check is repeated inside.
        __builder.OpenComponent<CascadingValue<CaseCardLocator>>(36);
        __builder.AddComponentParameter(37, "Value", CaseCardLocator);
        __builder.AddComponentParameter(38, "IsFixed", true);
        __builder.AddComponentParameter(39, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<CascadingValue<CaseFileModel>>(40);
            __builder2.AddComponentParameter(41, "Value", CaseFile);
            __builder2.AddComponentParameter(42, "IsFixed", true);
            __builder2.AddComponentParameter(43, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<CascadingValue<IList<NotificationInfo>>>(44);
                __builder3.AddComponentParameter(45, "Value", _pageNotifications);
                __builder3.AddComponentParameter(46, "IsFixed", true);
                __builder3.AddComponentParameter(47, "ChildContent", (RenderFragment)(__builder4 =>
                {
                    if (CaseFile != null)
                    {
                        // The hint waits for CaseFileLoaded so it does not appear while the case
                        // file is still being fetched.
                        if (PageIsEmpty() && CaseFileLoaded)
                        {
                            __builder4.OpenComponent<SytenexInfoMessage>(48);
                            __builder4.AddAttribute(49, "ChildContent", (RenderFragment)(__builder5 =>
                            {
                                __builder5.AddMarkupContent(50, "Her bliver afgørelserne vist, når der truffet afgørelse i sagen.");
                            }));
                            __builder4.CloseComponent();
                        }
                        else
                        {
                            // Cards render in a fixed order: supervisory approval first, then
                            // every caseworker approval, then case completion.
                            if (CaseFile.SupervisoryApprovalCaseCard != null)
                            {
                                __builder4.OpenComponent<SupervisoryApprovalDisplayCard>(51);
                                __builder4.AddComponentParameter(52, "CaseCard", CaseFile.SupervisoryApprovalCaseCard);
                                // Each display card receives the base's ScrollToElement result for
                                // its own card id.
                                __builder4.AddComponentParameter(53, "ScrollToElement",
                                    ScrollToElement(CaseFile.SupervisoryApprovalCaseCard.CaseCardId));
                                __builder4.CloseComponent();
                            }
                            foreach (var card in CaseFile.CaseWorkerAssessmentApprovalCaseCards)
                            {
                                __builder4.OpenComponent<CaseWorkerAssessmentApprovalDisplayCard>(54);
                                __builder4.AddComponentParameter(55, "CaseCard", card);
                                __builder4.AddComponentParameter(56, "ScrollToElement", ScrollToElement(card.CaseCardId));
                                // Keying by the card object keeps display card instances matched
                                // to their cards when the collection changes.
                                __builder4.SetKey(card);
                                __builder4.CloseComponent();
                            }
                            if (CaseFile.CaseCompletionCaseCard != null)
                            {
                                __builder4.OpenComponent<CaseCompletionDisplayCard>(57);
                                __builder4.AddComponentParameter(58, "CaseCard", CaseFile.CaseCompletionCaseCard);
                                __builder4.AddComponentParameter(59, "ScrollToElement",
                                    ScrollToElement(CaseFile.CaseCompletionCaseCard.CaseCardId));
                                __builder4.CloseComponent();
                            }
                        }
                    }
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();

        if (CaseFile != null)
        {
            // These dialog hosts are rendered only when CaseFile is set; each one receives one of
            // the command fields and the title of its add dialog.
            __builder.OpenComponent<SytenexNewCaseCardCommand<SupervisoryApprovalCaseCardModel, SupervisoryApprovalCaseCardForm>>(60);
            __builder.AddComponentParameter(61, "Command", AddSupervisoryApprovalCommand);
            __builder.AddComponentParameter(62, "DialogTitle", "Tilføj sekretariatsgodkendelse");
            __builder.CloseComponent();
            __builder.AddMarkupContent(63, "\r\n    ");
            __builder.OpenComponent<SytenexNewCaseCardCommand<CaseCompletionCaseCardModel, CaseCompletionCaseCardForm>>(64);
            __builder.AddComponentParameter(65, "Command", AddCaseCompletionCommand);
            __builder.AddComponentParameter(66, "DialogTitle", "Tilføj sagsafslutning");
            __builder.CloseComponent();
            __builder.AddMarkupContent(67, "\r\n    ");
            __builder.OpenComponent<SytenexNewCaseCardCommand<CaseWorkerAssessmentApprovalCaseCardModel, CaseWorkerAssessmentApprovalCaseCardForm>>(68);
            __builder.AddComponentParameter(69, "Command", AddCaseWorkerAssessmentApprovalCommand);
            __builder.AddComponentParameter(70, "DialogTitle", "Tilføj godkendelse");
            __builder.CloseComponent();
        }
    }
}
