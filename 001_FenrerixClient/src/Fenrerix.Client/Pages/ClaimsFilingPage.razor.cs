/*
 * Runs a claim-filing wizard at "/anmeld" behind the ProfileComplete policy, then shows a receipt
 * once a case file has been created. OnInitializedAsync pre-fills the loss event from the
 * "haendelse" query id, the injured party from the user profile and the filing date from the
 * clock, and seeds one empty damaged object. BuildRenderTree builds the wizard by hand: each step
 * gets its case-card model, and the damaged-object step renders one EditForm per list entry.
 * AttemptSubmit validates the damaged-object contexts, sends all five case cards in one call, and
 * stores the returned case file number, which switches rendering to the receipt. A NavigationLock
 * asks before leaving an unfinished filing.
 */
using Blazored.SessionStorage;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;

using Fenrerix.Client.CaseCards;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.Wizard;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;

namespace Fenrerix.Client.Pages;

[Layout(typeof(ContentLayout))]
[Route("/anmeld")]
[Authorize(Policy = "ProfileComplete")]
public class ClaimsFilingPage : ComponentBase
{
    [Inject]
    private IJSRuntime JsRuntime { get; set; } = null!;

    [Inject]
    private ILossEventService LossEventService { get; set; } = null!;

    [Inject]
    private IUserService UserService { get; set; } = null!;

    [Inject]
    private ICaseFileService CaseFileService { get; set; } = null!;

    /// <summary>
    /// Bound from the "haendelse" query string key. When present, the loss event step is read-only
    /// and pre-filled; when absent, the user fills in the loss event form.
    /// </summary>
    [Parameter, SupplyParameterFromQuery(Name = "haendelse")]
    public Guid? LossEventId { get; set; }

    [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; } = null!;

    /// <summary>
    /// IsDeclared is set by FillLossEventModel and chooses between the read-only summary and the
    /// editable form in RenderLossEventStep.
    /// </summary>
    private LossEventCaseCardModel LossEvent { get; set; } = new LossEventCaseCardModel();
    
    /// <summary>
    /// Stays null unless a loss event id came in the query string; it feeds the read-only display
    /// and the postal code check.
    /// </summary>
    private LossEventInfo? LossEventInfo { get; set; }

    private InjuredPartyCaseCardModel InjuredParty { get; set; } = new InjuredPartyCaseCardModel();

    private LeadInsuranceCaseCardModel LeadInsurance { get; set; } = new LeadInsuranceCaseCardModel();

    private DamageLocationCaseCardModel DamageLocation { get; set; } = new DamageLocationCaseCardModel();

    /// <summary>
    /// Each damaged object is paired with one EditContext created when the object is added, so
    /// AttemptSubmit validates the same contexts the forms use. The other steps instead get a new
    /// EditContext on every render.
    /// </summary>
    private IList<(DamagedObjectCaseCardModel, EditContext)> DamagedObjects { get; set; } = new List<(DamagedObjectCaseCardModel, EditContext)>();

    /// <summary>
    /// Null until a submit returns a number; once set, the page renders the receipt and external
    /// navigation is no longer confirmed.
    /// </summary>
    private string? CaseFileNumber { get; set; }

    /// <summary>
    /// Assigned in FillInjuredPartyModel; RenderDamagedObjectsStep reads its UserId.
    /// </summary>
    private UserModel User { get; set; } = null!;

    /// <summary>
    /// Becomes true once the user agrees to leave; from then on the NavigationLock is left out of
    /// the render tree.
    /// </summary>
    private bool NavigationConfirmed = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Fenrerix | Anmeld")));
        builder.CloseComponent();

        // A case file number means the filing is done, so the receipt replaces the wizard and gets
        // the lead insurance company id.
        if (CaseFileNumber != null)
        {
            builder.OpenComponent<SytenexWizardReceipt>(3);
            builder.AddComponentParameter(4, "CaseFileNumber", CaseFileNumber);
            builder.AddComponentParameter(5, "InsuranceCompanyId", LeadInsurance.InsuranceCompanyId);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<SytenexWizard>(6);
            builder.AddComponentParameter(7, "Id", "ClaimsWizard");
            builder.AddComponentParameter(8, "OnSubmit", EventCallback.Factory.Create(this, AttemptSubmit));
            builder.AddAttribute(9, "ChildContent", (RenderFragment)RenderWizardSteps);
            builder.CloseComponent();
        }

        // ConfirmExternalNavigation is true only while no case file exists, so reloading or
        // leaving the site asks first only for an unfinished filing.
        if (!NavigationConfirmed)
        {
            builder.OpenComponent<NavigationLock>(92);
            builder.AddComponentParameter(93, "ConfirmExternalNavigation", CaseFileNumber == null);
            builder.AddComponentParameter(94, "OnBeforeInternalNavigation", EventCallback.Factory.Create<LocationChangingContext>(this, ConfirmInternalNavigation));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Adds six steps in this order: Info, LossEvent, InjuredParty, LeadInsurance, DamageLocation,
    /// DamagedObjects. Info and DamagedObjects get no Context. The damaged objects are validated by
    /// their own EditForms.
    /// </summary>
    private void RenderWizardSteps(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SytenexWizardStep>(10);
        builder.AddComponentParameter(11, "Step", CreateStepEnum.Info);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(stepBuilder =>
        {
            stepBuilder.OpenComponent<InfoWizardStep>(13);
            stepBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SytenexWizardStep>(15);
        builder.AddComponentParameter(16, "Context", new EditContext(LossEvent));
        builder.AddComponentParameter(17, "Step", CreateStepEnum.LossEvent);
        builder.AddAttribute(18, "ChildContent", (RenderFragment)RenderLossEventStep);
        builder.CloseComponent();

        builder.OpenComponent<SytenexWizardStep>(45);
        builder.AddComponentParameter(46, "Context", new EditContext(InjuredParty));
        builder.AddComponentParameter(47, "Step", CreateStepEnum.InjuredParty);
        builder.AddAttribute(48, "ChildContent", (RenderFragment)(stepBuilder =>
        {
            stepBuilder.OpenComponent<InjuredPartyCaseCardForm>(49);
            stepBuilder.AddComponentParameter(50, "Model", InjuredParty);
            stepBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SytenexWizardStep>(52);
        builder.AddComponentParameter(53, "Context", new EditContext(LeadInsurance));
        builder.AddComponentParameter(54, "Step", CreateStepEnum.LeadInsurance);
        builder.AddAttribute(55, "ChildContent", (RenderFragment)(stepBuilder =>
        {
            stepBuilder.OpenComponent<LeadInsuranceCaseCardForm>(56);
            stepBuilder.AddComponentParameter(57, "Model", LeadInsurance);
            // All companies can be chosen, and the filing date is read-only because
            // FillLeadInsuranceModel has already set it.
            stepBuilder.AddComponentParameter(58, "AllowAllCompanies", true);
            stepBuilder.AddComponentParameter(59, "IsClaimsFiledDateReadOnly", true);
            stepBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SytenexWizardStep>(61);
        builder.AddComponentParameter(62, "Context", new EditContext(DamageLocation));
        builder.AddComponentParameter(63, "Step", CreateStepEnum.DamageLocation);
        // The step gets this function together with a title and a warning text. The text says the
        // damage location's postal code does not match the event's postal codes and asks the user
        // to continue only if sure.
        builder.AddComponentParameter(64, "ConfirmNextValidatorFunc", new Func<bool>(DamageLocationPostalDoesNotMatchLossEvent));
        builder.AddComponentParameter(65, "ConfirmNextTitle", "Postnummer");
        builder.AddComponentParameter(66, "ConfirmNextText", "Postnummeret for skadestedet stemmer ikke overens med postnumrene for hændelsen. Fortsæt kun anmeldelsen, hvis du er sikker på, oplysningerne er korrekte og den rigtige hændelse er valgt.");
        builder.AddAttribute(67, "ChildContent", (RenderFragment)(stepBuilder =>
        {
            stepBuilder.OpenComponent<DamageLocationCaseCardForm>(68);
            stepBuilder.AddComponentParameter(69, "Model", DamageLocation);
            stepBuilder.AddComponentParameter(70, "OpenModalByDefault", false);
            stepBuilder.AddComponentParameter(71, "HideAlert", true);
            stepBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<SytenexWizardStep>(73);
        builder.AddComponentParameter(74, "Step", CreateStepEnum.DamagedObjects);
        builder.AddAttribute(75, "ChildContent", (RenderFragment)RenderDamagedObjectsStep);
        builder.CloseComponent();
    }

    /// <summary>
    /// For a declared event, shows the title, type, date and affected postal codes from
    /// LossEventInfo and returns early. Otherwise it renders the editable loss event form as a
    /// wizard step.
    /// </summary>
    private void RenderLossEventStep(RenderTreeBuilder builder)
    {
        if (LossEvent.IsDeclared)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "modal-body d-flex flex-column gap-3");
            builder.AddAttribute(21, "b-9rceqdzuqb");

            builder.OpenComponent<SytenexDisplayField>(22);
            builder.AddComponentParameter(23, "Label", "Hændelse");
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(fieldBuilder => fieldBuilder.AddContent(25, LossEventInfo?.Title)));
            builder.CloseComponent();

            builder.OpenComponent<SytenexDisplayField>(27);
            builder.AddComponentParameter(28, "Label", "Type");
            builder.AddAttribute(29, "ChildContent", (RenderFragment)RenderLossEventType);
            builder.CloseComponent();

            builder.OpenComponent<SytenexDisplayField>(32);
            builder.AddComponentParameter(33, "Label", "Hændelsesdato");
            builder.AddAttribute(34, "ChildContent", (RenderFragment)RenderEventDate);
            builder.CloseComponent();

            builder.OpenComponent<SytenexDisplayField>(37);
            builder.AddComponentParameter(38, "Label", "Berørte postnumre");
            // The null-forgiving access relies on IsDeclared being set only after LossEventInfo
            // has been assigned. Blank or whitespace zip codes are shown as "Alle".
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(fieldBuilder =>
                fieldBuilder.AddContent(40, StringExtensions.IsNullOrWhiteSpace(LossEventInfo!.AffectedZipCodes) ? "Alle" : LossEventInfo.AffectedZipCodes)));
            builder.CloseComponent();

            builder.CloseElement();
            return;
        }

        builder.OpenComponent<LossEventCaseCardForm>(41);
        builder.AddComponentParameter(42, "Model", LossEvent);
        builder.AddComponentParameter(43, "IsWizardStep", true);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the display name of the event type, or nothing when no info is loaded.
    /// </summary>
    private void RenderLossEventType(RenderTreeBuilder builder)
    {
        var info = LossEventInfo;
        builder.AddContent(30, info == null ? null : EnumHelper.GetDisplayName<LossEventType>(info.LossEventType));
    }

    /// <summary>
    /// Formats the event date with the shared date display helper, or renders nothing when no info
    /// is loaded.
    /// </summary>
    private void RenderEventDate(RenderTreeBuilder builder)
    {
        var info = LossEventInfo;
        builder.AddContent(35, info == null ? null : DisplayDateExtensions.ToSytenexDate(info.EventDate));
    }

    /// <summary>
    /// Each pass of the foreach gets its own i, so every remove callback captures its own position.
    /// For three objects, i = 0 gets IsFirst and i = 2 gets IsLast. The Count and Index values are
    /// recomputed on every render.
    /// </summary>
    private void RenderDamagedObjectsStep(RenderTreeBuilder builder)
    {
        foreach (var (damagedObject, i) in DamagedObjects.Select((value, index) => (value, index)))
        {
            builder.OpenComponent<EditForm>(76);
            builder.AddComponentParameter(77, "EditContext", damagedObject.Item2);
            builder.AddAttribute(78, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<DataAnnotationsValidator>(79);
                formBuilder.CloseComponent();

                formBuilder.OpenComponent<SytenexWizardDamagedObjectCaseCardForm>(81);
                formBuilder.AddComponentParameter(82, "UserId", User.UserId);
                formBuilder.AddComponentParameter(83, "LossEventType", LossEvent.LossEventType);
                formBuilder.AddComponentParameter(84, "Model", damagedObject.Item1);
                formBuilder.AddComponentParameter(85, "IsFirst", i == 0);
                formBuilder.AddComponentParameter(86, "IsLast", i == DamagedObjects.Count - 1);
                formBuilder.AddComponentParameter(87, "AddDamagedObject", EventCallback.Factory.Create(this, AddDamagedObject));
                formBuilder.AddComponentParameter(88, "RemoveDamagedObject", EventCallback.Factory.Create(this, () => RemoveDamagedObject(i)));
                formBuilder.AddComponentParameter(89, "EditContext", damagedObject.Item2);
                formBuilder.AddComponentParameter(90, "Count", DamagedObjects.Count);
                formBuilder.AddComponentParameter(91, "Index", i);
                formBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Returns true only when both the damage location's postal code and the event's affected zip
    /// codes are set and the code is not within that list. If either is missing, it returns false,
    /// so no warning appears.
    /// </summary>
    public bool DamageLocationPostalDoesNotMatchLossEvent()
    {
        if (DamageLocation.PostalCode == null) return false;
        if (LossEventInfo?.AffectedZipCodes == null) return false;
        return !DanishZipCodes.IsZipWithinZipCodeList(DamageLocation.PostalCode, LossEventInfo.AffectedZipCodes);
    }

    /// <summary>
    /// The order matters: FillInjuredPartyModel loads User, which the damaged-object forms need.
    /// The empty damaged object is added so the last step starts with one form.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await FillLossEventModel();
        await FillInjuredPartyModel();
        FillLeadInsuranceModel();
        AddEmptyDamagedObjectToList();

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Each new object gets a fresh CaseCardId and its own EditContext built on that same instance.
    /// </summary>
    private void AddEmptyDamagedObjectToList()
    {
        DamagedObjectCaseCardModel DamagedObjectCaseCardModel = new() { CaseCardId = Guid.NewGuid() };
        DamagedObjects.Add((DamagedObjectCaseCardModel, new EditContext(DamagedObjectCaseCardModel)));
    }

    private void FillLeadInsuranceModel()
    {
        // Uses the local clock's time with its offset.
        LeadInsurance.ClaimsFiledDate = DateTimeOffset.Now;
    }

    /// <summary>
    /// With an id, the event info is fetched and its type is copied into the model before
    /// IsDeclared is set to true. Without an id, the event stays undeclared and is entered by hand.
    /// </summary>
    private async Task FillLossEventModel()
    {
        if (LossEventId.HasValue)
        {
            var loss = await LossEventService.GetLossEventsInfoAsync(LossEventId.Value);
            LossEventInfo = loss;

            LossEvent.LossEventId = LossEventId;
            LossEvent.LossEventType = LossEventInfo.LossEventType;
            LossEvent.IsDeclared = true;
        }
        else
        {
            LossEvent.IsDeclared = false;
        }
    }

    /// <summary>
    /// Copies identity, contact and address fields from the profile into the injured party card. If
    /// no profile is returned, the card is left empty.
    /// </summary>
    private async Task FillInjuredPartyModel()
    {
        User = await UserService.GetUserProfileAsync();
        if (User != null)
        {
            InjuredParty.Cpr = User.Cpr;
            InjuredParty.Cvr = User.Cvr;
            InjuredParty.Name = User.Name;
            InjuredParty.Email = User.Email;
            InjuredParty.PhoneNumber = User.PhoneNumber;
            InjuredParty.Address = User.Address;
            InjuredParty.City = User.City;
            InjuredParty.PostalCode = User.PostalCode;
            InjuredParty.Country = User.Country;
        }
    }
    
    /// <summary>
    /// Does the same as AddEmptyDamagedObjectToList. It is wired as the AddDamagedObject callback
    /// of each damaged-object form.
    /// </summary>
    private void AddDamagedObject()
    {
        DamagedObjectCaseCardModel DamagedObjectCaseCardModel = new() { CaseCardId = Guid.NewGuid() };
        DamagedObjects.Add((DamagedObjectCaseCardModel, new EditContext(DamagedObjectCaseCardModel)));
    }

    /// <summary>
    /// The index comes from the render that created the callback. Later entries shift down by one,
    /// and the next render hands out new indexes.
    /// </summary>
    private void RemoveDamagedObject(int index)
    {
        DamagedObjects.RemoveAt(index);
    }

    /// <summary>
    /// Validates every damaged-object context without stopping at the first failure, so each form
    /// shows its own messages. Only when all of them pass are the cards sent. The earlier steps'
    /// contexts are not validated here.
    /// </summary>
    private async Task AttemptSubmit()
    {
        bool validated = true;

        foreach (var EditContext in DamagedObjects.Select(x => x.Item2).ToList())
        {
            var FormSubmitSucceeded = EditContext.Validate();

            if (!FormSubmitSucceeded)
            {
                validated = false;
            }
        }

        if(validated)
        {
            var result = await CaseFileService.CreateWizardCaseFileAsync(new CaseFileWizardModel()
            {
                LossEventCaseCard = LossEvent,
                LeadInsuranceCaseCard = LeadInsurance,
                InjuredPartyCaseCard = InjuredParty,
                DamageLocationCaseCard = DamageLocation,
                DamagedObjectCaseCards = DamagedObjects.Select(x => x.Item1).ToList()
            });

            // Storing the number makes the next render show the receipt. A null result leaves the
            // wizard on screen.
            CaseFileNumber = result;
        }
    }

    /// <summary>
    /// Asks through the browser's confirm dialog only while the filing is unfinished and not yet
    /// confirmed. Cancelling stops the navigation. Agreeing sets NavigationConfirmed, so later
    /// navigations pass without asking.
    /// </summary>
    private async Task ConfirmInternalNavigation(LocationChangingContext locationChanging)
    {
        if (CaseFileNumber == null && !NavigationConfirmed)
        {
            var proceed = await JsRuntime.InvokeAsync<bool>("confirm", "Din anmeldelse er endnu ikke færdiggjort og vil gå tabt, hvis du forlader siden. Ønsker du alligevel at forlade siden?");
            if (!proceed)
            {
                locationChanging.PreventNavigation();
            }

            NavigationConfirmed = proceed;
        }
    }
}
