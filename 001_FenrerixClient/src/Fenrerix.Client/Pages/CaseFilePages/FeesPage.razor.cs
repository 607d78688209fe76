/*
 * Renders the fee section of a case file: a header with role-specific "Tilføj..." dropdowns, the
 * existing fee request and approval cards, and one add-command component per card kind. Each of
 * the eight DelegateCommand fields links a dropdown item, which executes it, to the
 * SytenexNewCaseCardCommand component that receives it, so a dropdown choice reaches the component
 * typed for that model and form. Whether each item is enabled is recomputed from CaseFile on every
 * render by the CanExecute methods. The three public Add...For... methods take a parent card id,
 * open an EditModal pre-linked to it, and post the model through an injected CRUD API unless the
 * modal is cancelled.
 */
using Fenrerix.Client.CaseCards;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;
using Blazored.Modal.Services;
using Blazored.Modal;
using System.Linq;
using Fenrerix.Shared;
using System.Collections.Generic;
using Fenrerix.Client.Shared.CaseFile;

namespace Fenrerix.Client.Pages.CaseFilePages;

/// <summary>
/// These page-level roles only decide who may open the page; inside it, CaseFileAuthorizeView
/// further narrows which dropdown a user sees by case-file role.
/// </summary>
[Authorize(Roles = "Supervisor,CaseWorker,CentralAssessor")]
[Layout(typeof(CaseFileLayout))]
[Route("/sager/{CaseFileNumber}/godtgoerelser/")]
[Route("/sager/{CaseFileNumber}/godtgoerelser/{CaseCardId}")]
public class FeesPage : CaseFilePageBase
{
    /// <summary>
    /// Used as the key into PageNotificationsDict in OnParametersSetAsync; it matches the route
    /// segment.
    /// </summary>
    protected override string PageName { get; } = "godtgoerelser";

    /// <summary>
    /// Each command instance is shared by two components: the dropdown item built in
    /// AddDropdownItem calls its Execute, and the matching SytenexNewCaseCardCommand rendered at
    /// the end of BuildRenderTree receives it as its Command parameter.
    /// </summary>
    public DelegateCommand AddFeeLocalAssessorCommand = new();
    public DelegateCommand AddFeeCaseFileCommand = new();
    public DelegateCommand AddFeeReviewCommand = new();
    public DelegateCommand AddFeeCaseFileApprovalCommand = new();
    public DelegateCommand AddFeeLocalAssessorApprovalCommand = new();
    public DelegateCommand AddFeeReviewApprovalCommand = new();
    public DelegateCommand AddFeeSiteSurveyCommand = new();
    public DelegateCommand AddFeeSiteSurveyApprovalCommand = new();

    /// <summary>
    /// Only these three card kinds get a CRUD API here, one for each public Add...For... method
    /// that posts its own model.
    /// </summary>
    [Inject]
    private ICaseCardCrudApi<FeeReviewApprovalCaseCardModel> FeeReviewApprovalCaseCardCrudApi { get; set; } = null!;

    [Inject]
    private ICaseCardCrudApi<FeeLocalAssessorApprovalCaseCardModel> FeeLocalAssessorApprovalCaseCardCrudApi { get; set; } = null!;

    [Inject]
    private ICaseCardCrudApi<FeeReviewCaseCardModel> FeeReviewCaseCardCrudApi { get; set; } = null!;

    [Inject]
    private IModalService ModalService { get; set; } = null!;

    /// <summary>
    /// Starts as an empty list so the cascaded notification value is never null;
    /// OnParametersSetAsync swaps in the page's own list when the dictionary has one.
    /// </summary>
    private IList<NotificationInfo> _pageNotifications = new List<NotificationInfo>();

    /// <summary>
    /// Sequence numbers are hand-assigned and spaced by 10 because the helper methods use sequence
    /// through sequence+3; overlapping ranges would confuse Blazor's diffing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The header, dropdowns and status messages need CaseFile, since the CanExecute methods
        // dereference it without a null check.
        if (CaseFile != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-row justify-content-between");
            builder.AddMarkupContent(2, "<h4>Godtgørelser</h4>");

            // Caseworkers get the request entries; the administrator block below offers the
            // matching approval entries.
            builder.OpenComponent<CaseFileAuthorizeView>(3);
            builder.AddComponentParameter(4, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Caseworker);
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(authorized =>
            {
                authorized.OpenComponent<SytenexDropdownButton>(6);
                authorized.AddComponentParameter(7, "Text", "Tilføj...");
                authorized.AddComponentParameter(8, "ChildContent", (RenderFragment)(items =>
                {
                    AddDropdownItem(items, 10, AddFeeCaseFileCommand, FeeCaseFileCanExecute(), "Anmodning om godtgørelse for sagshåndtering");
                    // The local-assessor request is the only entry always enabled, so several such
                    // requests can be added, matching the list shown in BuildCaseCards.
                    AddDropdownItem(items, 20, AddFeeLocalAssessorCommand, true, "Anmodning om godtgørelse for taksation");
                    AddDropdownItem(items, 30, AddFeeReviewCommand, FeeReviewCanExecute(), "Anmodning om godtgørelse for tilsyn");
                    AddDropdownItem(items, 40, AddFeeSiteSurveyCommand, FeeSiteSurveyCanExecute(), "Anmodning om godtgørelse for skadestedsundersøgelse");
                }));
                authorized.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<CaseFileAuthorizeView>(50);
            builder.AddComponentParameter(51, "CaseFileRoles", (CaseFileRole?)CaseFileRole.Administrator);
            builder.AddComponentParameter(52, "ChildContent", (RenderFragment)(authorized =>
            {
                authorized.OpenComponent<SytenexDropdownButton>(53);
                authorized.AddComponentParameter(54, "Text", "Tilføj...");
                authorized.AddComponentParameter(55, "ChildContent", (RenderFragment)(items =>
                {
                    AddDropdownItem(items, 60, AddFeeCaseFileApprovalCommand, FeeCaseFileApprovalCanExecute(), "Godkendelse af godtgørelsesanmodning for sagshåndtering");
                    AddDropdownItem(items, 70, AddFeeLocalAssessorApprovalCommand, FeeLocalAssessorApprovalCanExecute(), "Godkendelse af godtgørelsesanmodning for taksation");
                    AddDropdownItem(items, 80, AddFeeReviewApprovalCommand, FeeReviewApprovalCanExecute(), "Godkendelse af godtgørelsesanmodning for tilsyn");
                    AddDropdownItem(items, 90, AddFeeSiteSurveyApprovalCommand, FeeSiteSurveyApprovalCanExecute(), "Godkendelse af godtgørelsesanmodning for skadestedsundersøgelse");
                }));
                authorized.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // The page passes itself so the message group can act on this case file page.
            builder.OpenComponent<SytenexStatusMessageGroup>(100);
            builder.AddComponentParameter(101, "Messages", PageStatusMessages);
            builder.AddComponentParameter(102, "Page", (CaseFilePageBase)this);
            builder.CloseComponent();
        }

        // The three cascades are rendered even while CaseFile is null; BuildCaseCards then returns
        // without output. IsFixed tells Blazor the values are not tracked for change
        // notifications.
        builder.OpenComponent<CascadingValue<CaseCardLocator>>(110);
        builder.AddComponentParameter(111, "Value", CaseCardLocator);
        builder.AddComponentParameter(112, "IsFixed", true);
        builder.AddComponentParameter(113, "ChildContent", (RenderFragment)(locatorContent =>
        {
            locatorContent.OpenComponent<CascadingValue<CaseFileModel>>(120);
            locatorContent.AddComponentParameter(121, "Value", CaseFile);
            locatorContent.AddComponentParameter(122, "IsFixed", true);
            locatorContent.AddComponentParameter(123, "ChildContent", (RenderFragment)(caseFileContent =>
            {
                caseFileContent.OpenComponent<CascadingValue<IList<NotificationInfo>>>(130);
                caseFileContent.AddComponentParameter(131, "Value", _pageNotifications);
                caseFileContent.AddComponentParameter(132, "IsFixed", true);
                caseFileContent.AddComponentParameter(133, "ChildContent", (RenderFragment)BuildCaseCards);
                caseFileContent.CloseComponent();
            }));
            locatorContent.CloseComponent();
        }));
        builder.CloseComponent();

        // One command component per card kind, each given the same DelegateCommand as its dropdown
        // item plus the dialog title.
        if (CaseFile != null)
        {
            AddNewCaseCardCommand<SytenexNewCaseCardCommand<FeeLocalAssessorCaseCardModel, FeeLocalAssessorCaseCardForm>>(builder, 200, AddFeeLocalAssessorCommand, "Tilføj anmodning om godtgørelse til taksator");
            AddNewCaseCardCommand<SytenexNewCaseCardCommand<FeeCaseFileCaseCardModel, FeeCaseFileCaseCardForm>>(builder, 210, AddFeeCaseFileCommand, "Tilføj anmodning om godtgørelse for sagshåndtering");
            AddNewCaseCardCommand<SytenexNewCaseCardCommand<FeeReviewCaseCardModel, FeeReviewCaseCardForm>>(builder, 220, AddFeeReviewCommand, "Tilføj anmodning om godtgørelse for tilsyn");
            AddNewCaseCardCommand<SytenexNewCaseCardCommand<FeeCaseFileApprovalCaseCardModel, FeeCaseFileApprovalCaseCardForm>>(builder, 230, AddFeeCaseFileApprovalCommand, "Tilføj godkendelse af godtgørelsesanmodning for sagshåndtering");
            AddNewCaseCardCommand<SytenexNewCaseCardCommand<FeeLocalAssessorApprovalCaseCardModel, FeeLocalAssessorApprovalCaseCardForm>>(builder, 240, AddFeeLocalAssessorApprovalCommand, "Tilføj godkendelse af godtgørelsesanmodning for taksation");
            AddNewCaseCardCommand<SytenexNewCaseCardCommand<FeeReviewApprovalCaseCardModel, FeeReviewApprovalCaseCardForm>>(builder, 250, AddFeeReviewApprovalCommand, "Tilføj godkendelse af godtgørelsesanmodning for tilsyn");
            AddNewCaseCardCommand<SytenexNewCaseCardCommand<FeeSiteSurveyCaseCardModel, FeeSiteSurveyCaseCardForm>>(builder, 260, AddFeeSiteSurveyCommand, "Tilføj anmodning om godtgørelse for skadestedsundersøgelse");
            AddNewCaseCardCommand<SytenexNewCaseCardCommand<FeeSiteSurveyApprovalCaseCardModel, FeeSiteSurveyApprovalCaseCardForm>>(builder, 270, AddFeeSiteSurveyApprovalCommand, "Tilføj godkendelse af godtgørelsesanmodning for skadestedsundersøgelse");
        }
    }

    private void BuildCaseCards(RenderTreeBuilder builder)
    {
        if (CaseFile == null)
        {
            return;
        }

        // The explanatory message appears only after loading has finished, so an unloaded case
        // file shows nothing rather than a misleading empty-state text.
        if (PageIsEmpty() && CaseFileLoaded)
        {
            builder.OpenComponent<SytenexInfoMessage>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(content =>
                content.AddContent(2, "Her bliver anmodninger og godkendelser af godtgørelser vist for fx sagsbehandling og taksation.")));
            builder.CloseComponent();
            return;
        }

        // An approval card is only rendered beneath its request, so an approval whose request is
        // absent is not shown.
        if (CaseFile.FeeCaseFileCaseCard != null)
        {
            AddDisplayCard<FeeCaseFileDisplayCard>(builder, 10, CaseFile.FeeCaseFileCaseCard, false);

            if (CaseFile.FeeCaseFileApprovalCaseCard != null)
            {
                AddDisplayCard<FeeCaseFileApprovalDisplayCard>(builder, 20, CaseFile.FeeCaseFileApprovalCaseCard, false);
            }
        }

        // Every card in the loop reuses sequence 30, so withKey is true and each component is
        // keyed by its model to keep Blazor from mixing up component instances when the list
        // changes.
        foreach (var card in CaseFile.FeeLocalAssessorCaseCards)
        {
            AddDisplayCard<FeeLocalAssessorDisplayCard>(builder, 30, card, true);

            // The approval, when TrySingle finds one linked by FeeLocalAssessorCaseCardId, is
            // placed directly after its request.
            if (CaseFile.FeeLocalAssessorApprovalCaseCards.TrySingle(x => x.FeeLocalAssessorCaseCardId == card.CaseCardId, out var approval))
            {
                AddDisplayCard<FeeLocalAssessorApprovalDisplayCard>(builder, 40, approval, true);
            }
        }

        foreach (var card in CaseFile.FeeReviewCaseCards)
        {
            AddDisplayCard<FeeReviewDisplayCard>(builder, 50, card, true);

            if (CaseFile.FeeReviewApprovalCaseCards.TrySingle(x => x.FeeReviewCaseCardId == card.CaseCardId, out var approval))
            {
                AddDisplayCard<FeeReviewApprovalDisplayCard>(builder, 60, approval, true);
            }
        }

        // Like the case-handling fee, the site-survey fee is a single card with at most one
        // approval rendered below it.
        if (CaseFile.FeeSiteSurveyCaseCard != null)
        {
            AddDisplayCard<FeeSiteSurveyDisplayCard>(builder, 70, CaseFile.FeeSiteSurveyCaseCard, false);

            if (CaseFile.FeeSiteSurveyApprovalCaseCard != null)
            {
                AddDisplayCard<FeeSiteSurveyApprovalDisplayCard>(builder, 80, CaseFile.FeeSiteSurveyApprovalCaseCard, false);
            }
        }
    }

    /// <summary>
    /// Occupies sequence through sequence+3. canExecute is a value computed at render time, so the
    /// item's enabled state only changes on the next render.
    /// </summary>
    private static void AddDropdownItem(RenderTreeBuilder builder, int sequence, DelegateCommand command, bool canExecute, string text)
    {
        builder.OpenComponent<SytenexCommandDropdownItem>(sequence);
        // command.Execute is wrapped as a parameterless Func<Task>, so the item awaits the command
        // instead of firing it and forgetting it.
        builder.AddComponentParameter(sequence + 1, "Execute", new Func<Task>(command.Execute));
        builder.AddComponentParameter(sequence + 2, "CanExecute", canExecute);
        builder.AddComponentParameter(sequence + 3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// withKey should be true only for cards rendered in a loop; singleton cards have a fixed
    /// sequence and need no key.
    /// </summary>
    private void AddDisplayCard<TCard>(RenderTreeBuilder builder, int sequence, CaseCardModel caseCard, bool withKey) where TCard : IComponent
    {
        builder.OpenComponent<TCard>(sequence);
        builder.AddComponentParameter(sequence + 1, "CaseCard", caseCard);
        // Each card gets the base class's ScrollToElement result for its own CaseCardId.
        builder.AddComponentParameter(sequence + 2, "ScrollToElement", ScrollToElement(caseCard.CaseCardId));
        if (withKey)
        {
            builder.SetKey(caseCard);
        }
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence+2; the generic TCommand fixes which model and form the
    /// command component edits.
    /// </summary>
    private static void AddNewCaseCardCommand<TCommand>(RenderTreeBuilder builder, int sequence, DelegateCommand command, string dialogTitle) where TCommand : IComponent
    {
        builder.OpenComponent<TCommand>(sequence);
        builder.AddComponentParameter(sequence + 1, "Command", command);
        builder.AddComponentParameter(sequence + 2, "DialogTitle", dialogTitle);
        builder.CloseComponent();
    }

    protected override Task OnParametersSetAsync()
    {
        // When no entry exists for this page, the previous list (initially empty) is kept rather
        // than replaced.
        if (PageNotificationsDict.TryGetValue(PageName, out var notifications))
        {
            _pageNotifications = notifications;
        }

        return base.OnParametersSetAsync();
    }

    /// <summary>
    /// Only request cards are checked: approvals are never displayed without their request, so a
    /// case file holding only approvals still counts as empty. Called only after CaseFile has been
    /// checked for null.
    /// </summary>
    private bool PageIsEmpty()
    {
        return CaseFile.FeeCaseFileCaseCard == null &&
            CaseFile.FeeSiteSurveyCaseCard == null &&
            CaseFile.FeeLocalAssessorCaseCards.IsNullOrEmpty() &&
            CaseFile.FeeReviewCaseCards.IsNullOrEmpty();
    }

    /// <summary>
    /// Creates a fee review request already linked to the given review card. The modal and the API
    /// call share the same model instance, so whatever the modal leaves in that object is what gets
    /// posted; modalResult is read only for cancellation.
    /// </summary>
    public async Task AddFeeReviewForReview(Guid reviewCaseCardId)
    {
        var model = new FeeReviewCaseCardModel
        {
            ReviewCaseCardId = reviewCaseCardId
        };

        var modalOptions = new ModalOptions();
        var parameters = new ModalParameters();
        // nameof ties the parameter keys to EditModal's property names, so a rename there does not
        // silently break the parameter binding.
        parameters.Add(nameof(EditModal<FeeReviewCaseCardModel, FeeReviewCaseCardForm>.Model), model);
        parameters.Add(nameof(EditModal<FeeReviewCaseCardModel, FeeReviewCaseCardForm>.Title), "Tilføj anmodning om godtgørelse for tilsyn");
        parameters.Add(nameof(EditModal<FeeReviewCaseCardModel, FeeReviewCaseCardForm>.EditMode), FormMode.AddNew);
        parameters.Add(nameof(EditModal<FeeReviewCaseCardModel, FeeReviewCaseCardForm>.CaseFile), CaseFile);

        var modal = ModalService.Show<EditModal<FeeReviewCaseCardModel, FeeReviewCaseCardForm>>("", parameters, modalOptions);
        var modalResult = await modal.Result;

        // A cancelled dialog posts nothing; the model object is simply dropped.
        if (modalResult.Cancelled)
        {
            return;
        }

        await FeeReviewCaseCardCrudApi.AddAsync(CaseFile.CaseFileId, model);
    }

    /// <summary>
    /// Same flow as AddFeeReviewForReview, but the approval is pre-linked to a local-assessor fee
    /// request through FeeLocalAssessorCaseCardId.
    /// </summary>
    public async Task AddFeeLocalAssessorApprovalForFeeLocalAssessor(Guid feeLocalAssessorCaseCardId)
    {
        var model = new FeeLocalAssessorApprovalCaseCardModel
        {
            FeeLocalAssessorCaseCardId = feeLocalAssessorCaseCardId
        };

        var modalOptions = new ModalOptions();
        var parameters = new ModalParameters();
        parameters.Add(nameof(EditModal<FeeLocalAssessorApprovalCaseCardModel, FeeLocalAssessorApprovalCaseCardForm>.Model), model);
        parameters.Add(nameof(EditModal<FeeLocalAssessorApprovalCaseCardModel, FeeLocalAssessorApprovalCaseCardForm>.Title), "Tilføj godkendelse af godtgørelsesanmodning for taksation");
        parameters.Add(nameof(EditModal<FeeLocalAssessorApprovalCaseCardModel, FeeLocalAssessorApprovalCaseCardForm>.EditMode), FormMode.AddNew);
        parameters.Add(nameof(EditModal<FeeLocalAssessorApprovalCaseCardModel, FeeLocalAssessorApprovalCaseCardForm>.CaseFile), CaseFile);

        var modal = ModalService.Show<EditModal<FeeLocalAssessorApprovalCaseCardModel, FeeLocalAssessorApprovalCaseCardForm>>("", parameters, modalOptions);
        var modalResult = await modal.Result;

        if (modalResult.Cancelled)
        {
            return;
        }

        await FeeLocalAssessorApprovalCaseCardCrudApi.AddAsync(CaseFile.CaseFileId, model);
    }

    /// <summary>
    /// Same flow again, pre-linking an approval to a fee review request through
    /// FeeReviewCaseCardId.
    /// </summary>
    public async Task AddFeeReviewApprovalForFeeReview(Guid feeReviewCaseCardId)
    {
        var model = new FeeReviewApprovalCaseCardModel
        {
            FeeReviewCaseCardId = feeReviewCaseCardId
        };

        var modalOptions = new ModalOptions();
        var parameters = new ModalParameters();
        parameters.Add(nameof(EditModal<FeeReviewApprovalCaseCardModel, FeeReviewApprovalCaseCardForm>.Model), model);
        parameters.Add(nameof(EditModal<FeeReviewApprovalCaseCardModel, FeeReviewApprovalCaseCardForm>.Title), "Tilføj godkendelse af godtgørelsesanmodning for tilsyn");
        parameters.Add(nameof(EditModal<FeeReviewApprovalCaseCardModel, FeeReviewApprovalCaseCardForm>.EditMode), FormMode.AddNew);
        parameters.Add(nameof(EditModal<FeeReviewApprovalCaseCardModel, FeeReviewApprovalCaseCardForm>.CaseFile), CaseFile);

        var modal = ModalService.Show<EditModal<FeeReviewApprovalCaseCardModel, FeeReviewApprovalCaseCardForm>>("", parameters, modalOptions);
        var modalResult = await modal.Result;

        if (modalResult.Cancelled)
        {
            return;
        }

        await FeeReviewApprovalCaseCardCrudApi.AddAsync(CaseFile.CaseFileId, model);
    }

    /// <summary>
    /// Enabled only for a closed case, combined with the base class's SingleCaseCardCanExecute
    /// check for the FeeCaseFile type.
    /// </summary>
    protected bool FeeCaseFileCanExecute()
    {
        return CaseFile.CaseClosed
            && SingleCaseCardCanExecute(CaseCardType.FeeCaseFile, true);
    }

    /// <summary>
    /// True when at least one review card has no fee review request pointing at it. Example:
    /// reviews A and B, with a fee request only for A, gives true because B is uncovered; with no
    /// review cards it is false.
    /// </summary>
    protected bool FeeReviewCanExecute()
    {
        return CaseFile.ReviewCaseCards.Any(x =>
            !CaseFile.FeeReviewCaseCards.Any(y => y.ReviewCaseCardId == x.CaseCardId));
    }

    /// <summary>
    /// A site-survey fee request requires an existing site-survey card, plus the base single-card
    /// check.
    /// </summary>
    protected bool FeeSiteSurveyCanExecute()
    {
        return CaseFile.SiteSurveyCaseCard != null && SingleCaseCardCanExecute(CaseCardType.FeeSiteSurvey, true);
    }

    protected bool FeeCaseFileApprovalCanExecute()
    {
        // An approval needs its request to exist first, plus the base single-card check for the
        // approval type.
        return CaseFile.FeeCaseFileCaseCard != null && SingleCaseCardCanExecute(CaseCardType.FeeCaseFileApproval, true);
    }

    protected bool FeeLocalAssessorApprovalCanExecute()
    {
        // True if any local-assessor fee request still lacks an approval referencing its
        // CaseCardId; with no requests it is false.
        return CaseFile.FeeLocalAssessorCaseCards.Any(x => 
            !CaseFile.FeeLocalAssessorApprovalCaseCards.Any(y => y.FeeLocalAssessorCaseCardId == x.CaseCardId));
    }

    protected bool FeeReviewApprovalCanExecute()
    {
        // Same rule for fee reviews: enabled while at least one fee review request has no linked
        // approval.
        return CaseFile.FeeReviewCaseCards.Any(x => 
            !CaseFile.FeeReviewApprovalCaseCards.Any(y => y.FeeReviewCaseCardId == x.CaseCardId));
    }

    protected bool FeeSiteSurveyApprovalCanExecute()
    {
        // Requires the site-survey fee request to exist, plus the base single-card check for its
        // approval type.
        return CaseFile.FeeSiteSurveyCaseCard != null && SingleCaseCardCanExecute(CaseCardType.FeeSiteSurveyApproval, true);
    }
}
