/*
 * Renders the case file list page and keeps its filters, sorting and paging in step with the
 * browser URL. After the user and the filter option lists are loaded at start-up, each parameter
 * set and each child `UpdateSearch` callback goes through `UpdateSearch`. `UpdateSearch` reads the
 * real URL through JavaScript, parses its query string into the filter properties, fetches both
 * the matching page of case files and the per-loss-event counts, and then re-renders. The last
 * query string is stored in `SearchParametersService`, so coming back to the page writes it into
 * the browser history before searching again. The render tree is built by hand from helper
 * methods, each of which uses its own range of sequence numbers.
 */
using System.Collections.Specialized;
using System.Reflection;
using System.Security.Claims;
using System.Web;
using Blazored.Modal;
using Blazored.Modal.Services;
using BlazorHistory;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.Search;
using Fenrerix.Client.Shared.Search.Chips;
using Fenrerix.Client.Shared.Search.LiveSearchBar;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using Fenrerix.Shared;

namespace Fenrerix.Client.Pages;

/// <summary>
/// The page is reachable only for users who satisfy the "ProfileComplete" policy, and it is served
/// at /sager inside `ContentLayout`.
/// </summary>
[Authorize(Policy = "ProfileComplete")]
[Layout(typeof(ContentLayout))]
[Route("/sager")]
public class CaseFileListPage : ComponentBase
{
    /// <summary>
    /// Scope attribute added to every element this component emits, so the component's isolated
    /// stylesheet rules match them; inline markup strings carry the same attribute name literally.
    /// </summary>
    private const string CssScope = "b-2en7jm2408";

    [Inject]
    private SearchParametersService SearchParametersService { get; set; }
    [Inject]
    private IJSRuntime JSRuntime { get; set; }
    [Inject] 
    private IBlazorHistoryService BlazorHistoryService { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private ILossEventTypeDamageTypeService LossEventTypeDamageTypeService { get; set; }
    [Inject]
    private IInsuranceCompanyService InsuranceCompanyService { get; set; }
    [Inject]
    private ILossEventService LossEventService { get; set; }

    /// <summary>
    /// Used by `NewCaseFileClicked` and `HandleExport` to open the case creation and export dialogs
    /// and to await their results.
    /// </summary>
    [Inject]
    public IModalService ModalService { get; set; }

    [Inject]
    private ICaseFileService CaseFileService { get; set; }

    /// <summary>
    /// The query-bound properties below give the initial values, but `UpdateSearch` overwrites all
    /// of them from the parsed URL, and from then on those values are what the search uses.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "haendelseType")] 
    public string[] LossEventTypes { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "haendelse")] 
    public string[] LossEvents { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "term")] 
    public string[] SearchTerms { get; set; }

    [Parameter] 
    [SupplyParameterFromQuery(Name = "sorter")]
    public string OrderBy { get; set; }

    /// <summary>
    /// Absent from the URL means descending: `UpdateSearch` sets this to true when "faldende" is
    /// missing.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "faldende")]
    public bool? OrderDesc { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "mineSager")]
    public string[] MyCases { get; set; }

    /// <summary>
    /// Only sent to the search when `_deadlineOptionSelected` is true, that is, when
    /// "mineSagerFrist" is present in the query.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "mineSagerFrist")]
    public int? MyCasesDeadline { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "udestaaende")]
    public string[] StatusMessages { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "skadetype")]
    public string[] DamageTypes { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "forsikring")]
    public string[] InsuranceCompanies { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "flow")] 
    public string[] SelectFlows { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "sagsbehandler")]
    public string[] Caseworkers { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "taksator")]
    public string[] LocalAssessors { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "sagsstatus")] 
    public string[] CaseStatuses { get; set; }

    /// <summary>
    /// Null when "side" is absent; the service receives it unchanged as the page to fetch.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "side")]
    public int? PageNumber { get; set; }

    /// <summary>
    /// Builds a new callback on each read, with this component as receiver, so when a child invokes
    /// it `UpdateSearch` runs and this page re-renders afterwards.
    /// </summary>
    private EventCallback UpdateSearchCallback => EventCallback.Factory.Create(this, UpdateSearch);

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can match frames between
    /// renders; the helper methods own disjoint ranges (40–48, 56–162, 164–283, 284–287), and gaps
    /// such as 39→49 and 55→163 leave room for them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sets the browser tab title through the framework `PageTitle` component.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Fenrerix | Sager")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "p-2");
        // Adds the isolation scope as a valueless attribute, the same as every element below.
        builder.AddAttribute(6, CssScope);
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "card d-flex flex-column gap-3 bg-white p-2 pb-4");
        builder.AddAttribute(9, CssScope);

        // Header with the button for creating a new case file
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "d-flex flex-row justify-content-between align-items-baseline border-bottom border-2 pb-2 bg-white mx-2");
        builder.AddAttribute(12, CssScope);
        builder.AddMarkupContent(13, "<h4 b-2en7jm2408>Sager</h4>\r\n\r\n            ");
        // The create button is only rendered for users in the CaseWorker role.
        builder.OpenComponent<AuthorizeView>(14);
        builder.AddComponentParameter(15, "Roles", $"{BaseRole.CaseWorker}");
        builder.AddAttribute(16, "ChildContent", (RenderFragment<AuthenticationState>)(context => button =>
        {
            button.OpenElement(17, "button");
            button.AddAttribute(18, "type", "button");
            button.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewCaseFileClicked));
            button.AddAttribute(20, "class", "btn btn-primary");
            button.AddAttribute(21, CssScope);
            button.AddContent(22, "Opret ny sag");
            button.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // `_caseFiles` stays null until the first `UpdateSearch` completes, so a progress bar is
        // shown while loading; every later branch can therefore rely on `_caseFiles` and
        // `_pagination` being set.
        if (_caseFiles == null)
        {
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, "class", "d-flex flex-column mx-2");
            builder.AddAttribute(25, CssScope);
            builder.OpenComponent<ProgressBar>(26);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (!_hasAccessToAnyCaseFile)
        {
            // A user with no access at all gets a message instead of the search UI; administrators
            // are told their roles grant no access, and everyone else is told how to get attached
            // to a case.
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "mx-2");
            builder.AddAttribute(29, CssScope);
            // `UserHasRole` accepts a comma-separated list and is true if any one of the roles
            // matches.
            if (UserHasRole("LocalAdministrator, SystemAdministrator"))
            {
                builder.OpenComponent<SytenexInfoMessage>(30);
                builder.AddAttribute(31, "ChildContent", (RenderFragment)(message =>
                    message.AddMarkupContent(32, "Dine nuværende roller giver dig ikke adgang til sager.")));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SytenexInfoMessage>(33);
                builder.AddAttribute(34, "ChildContent", (RenderFragment)(message =>
                {
                    message.AddMarkupContent(35, "<span b-2en7jm2408>Du er ikke tilknyttet nogen sager. Du kan oprette en ny sag fra forsiden.</span>\r\n                        ");
                    message.AddMarkupContent(36, "<span b-2en7jm2408>Du kan kontakte dit forsikringsselskab for hjælp, hvis du mener, du burde være tilknyttet én eller flere sager.</span>");
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        else
        {
            // The live search bar and the filter column are only rendered for
            // `SearchAndFilterRoles`; other users see only the result column.
            builder.OpenComponent<AuthorizeView>(37);
            builder.AddComponentParameter(38, "Roles", SearchAndFilterRoles);
            builder.AddAttribute(39, "ChildContent", (RenderFragment<AuthenticationState>)(context => BuildLiveSearchBar));
            builder.CloseComponent();
            builder.AddMarkupContent(49, "\r\n            ");

            builder.OpenElement(50, "div");
            // When the filter column is hidden, the extra class centres the lone result column;
            // for filter users the concatenation with null leaves the class string unchanged.
            builder.AddAttribute(51, "class", "row flex-lg-row flex-column gap-3 gap-lg-0 px-2" + (UserHasRole(SearchAndFilterRoles) ? null : " justify-content-center"));
            builder.AddAttribute(52, CssScope);

            builder.OpenComponent<AuthorizeView>(53);
            builder.AddComponentParameter(54, "Roles", SearchAndFilterRoles);
            builder.AddAttribute(55, "ChildContent", (RenderFragment<AuthenticationState>)(context => BuildFilterColumn));
            builder.CloseComponent();
            builder.AddMarkupContent(163, "\r\n\r\n                ");

            // Rendered inline rather than through a role check, so every user who reaches this
            // branch sees the results.
            BuildResultColumn(builder);

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequences 40–48, which `BuildRenderTree` leaves free between 39 and 49; the three
    /// providers inside supply the entries for free text, caseworker and local assessor searches.
    /// </summary>
    private void BuildLiveSearchBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Fenrerix.Client.Shared.Search.LiveSearchBar.LiveSearchBar>(40);
        builder.AddComponentParameter(41, "CurrentUri", _currentUri);
        builder.AddComponentParameter(42, "UpdateSearch", UpdateSearchCallback);
        builder.AddAttribute(43, "ChildContent", (RenderFragment)(providers =>
        {
            providers.OpenComponent<FreeTextSearchBarEntryProvider>(44);
            providers.CloseComponent();
            providers.AddMarkupContent(45, "\r\n                    ");
            providers.OpenComponent<CaseworkerSearchBarEntryProvider>(46);
            providers.CloseComponent();
            providers.AddMarkupContent(47, "\r\n                    ");
            providers.OpenComponent<LocalAssessorSearchBarEntryProvider>(48);
            providers.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequences 56–162. It reads the query-derived arrays directly, which are non-null here
    /// because the column is only built after `UpdateSearch` has assigned them.
    /// </summary>
    private void BuildFilterColumn(RenderTreeBuilder builder)
    {
        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "d-flex flex-column col-lg-4");
        builder.AddAttribute(58, CssScope);

        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "d-flex flex-row justify-content-between");
        builder.AddAttribute(61, CssScope);
        builder.OpenComponent<SearchReset>(62);
        builder.AddComponentParameter(63, "UpdateSearch", UpdateSearchCallback);
        builder.CloseComponent();
        builder.AddMarkupContent(64, "\r\n                            ");
        builder.OpenElement(65, "div");
        builder.AddAttribute(66, CssScope);
        // The export link appears only when the current search has at least one hit;
        // `HandleExport` reads `_pagination.TotalCount`.
        if (_pagination != null && _pagination.TotalCount > 0)
        {
            builder.OpenElement(67, "button");
            builder.AddAttribute(68, "class", "btn btn-link px-0");
            builder.AddAttribute(69, "type", "button");
            builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleExport));
            builder.AddAttribute(71, CssScope);
            builder.AddMarkupContent(72, "Eksportér søgeresultat");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(73, "\r\n                        ");

        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "d-flex flex-column border-top gap-3 pt-2");
        builder.AddAttribute(76, CssScope);

        // Only caseworkers get the "Sagsbehandler" option, because `OnInitializedAsync` removes it
        // from `_allMyCaseFilters` for everyone else.
        builder.OpenComponent<MyCasesFilter<EnumDescriptor<MyCasesFilter>>>(77);
        builder.AddComponentParameter(78, "IconClass", "fa-regular fa-user-tag");
        builder.AddComponentParameter(79, "Label", "Mine sager");
        builder.AddComponentParameter(80, "LabelText", "mine sager");
        builder.AddComponentParameter(81, "SelectedOptions", MyCases);
        builder.AddComponentParameter(82, "QueryParameter", "mineSager");
        builder.AddComponentParameter(83, "AllOptions", _allMyCaseFilters);
        builder.AddComponentParameter(84, "KeySelector", (Func<EnumDescriptor<MyCasesFilter>, string>)(x => x.Name));
        builder.AddComponentParameter(85, "TextSelector", (Func<EnumDescriptor<MyCasesFilter>, string>)(x => x.DisplayName));
        builder.AddComponentParameter(86, "UpdateSearch", UpdateSearchCallback);
        // A missing deadline is passed as 0; whether it is applied is governed separately by
        // `DeadlineOptionSelected`.
        builder.AddComponentParameter(87, "DeadlineOptionValue", MyCasesDeadline.GetValueOrDefault());
        builder.AddComponentParameter(88, "DeadlineOptionSelected", _deadlineOptionSelected);
        builder.AddComponentParameter(89, "UpdateDeadlineValue", EventCallback.Factory.Create<int?>(this, UpdateDeadlineValue));
        builder.CloseComponent();
        builder.AddMarkupContent(91, "\r\n                            ");

        builder.OpenComponent<SearchFilterTreeOuter<LossEventFilter>>(92);
        builder.AddComponentParameter(93, "DefaultCollapsed", true);
        // Supplies each tree entry's count from `_lossEventsCount`, which `UpdateLossEventsCount`
        // refreshes before every search.
        builder.AddComponentParameter(94, "GetResultingAmount", (Func<LossEventFilter, Task<int?>>)LossEventFilterCounterGetterFunc);
        builder.AddComponentParameter(95, "IconClass", "fa-regular fa-cloud-bolt-sun");
        // Specific loss events and whole loss event types share one selection list, because the
        // tree holds both as parent and child nodes.
        builder.AddComponentParameter(96, "SelectedOptions", (IList<string>)LossEvents.Concat(LossEventTypes).ToList());
        // Child nodes are identified by their loss event id; parent type nodes have no id and fall
        // back to the enum value name of `AlternativeValue`; the title is used only when neither
        // is set.
        builder.AddComponentParameter(97, "ValueGetter", (Func<Node<LossEventFilter>, string>)(x =>
            x.Value.LossEventId?.ToString()
            ?? (x.Value.AlternativeValue.HasValue
                ? EnumHelper.GetValueName(x.Value.AlternativeValue.Value)
                : x.Value.Title)));
        builder.AddComponentParameter(98, "ContentGetter", (Func<Node<LossEventFilter>, RenderFragment>)(x => GetLossEventFilterContent(x.Value)));
        builder.AddComponentParameter(99, "UpdateSearch", UpdateSearchCallback);
        builder.AddComponentParameter(100, "AllOptions", _lossEventsList);
        builder.AddComponentParameter(101, "Label", "Hændelser");
        // This flag is set for the loss event tree and cleared for the status message tree below;
        // its effect is decided inside `SearchFilterTreeOuter`.
        builder.AddComponentParameter(102, "ParentQueryOverridesChildren", true);
        builder.CloseComponent();
        builder.AddMarkupContent(103, "\r\n                            ");

        // `AddSearchFilter` takes the sequences from the given start up to start+10, so successive
        // calls start 11 apart: 104, 116, 127, and the flow filter at 152.
        AddSearchFilter(builder, 104, "fa-regular fa-wave-pulse", "Sagsstatus", "sagsstatus", CaseStatuses, "sagsstatus",
            _allCaseStatusFilters, x => x.Name, x => x.DisplayName);
        builder.AddMarkupContent(115, "\r\n                            ");

        AddSearchFilter(builder, 116, "fa-regular fa-house-chimney-crack", "Skadetyper", "skadetyper", DamageTypes, "skadetype",
            _allDamageTypeFilters, x => x.Name, x => x.DisplayName);

        // The company filter only appears when there are at least two companies to choose from;
        // roles that load no companies keep the empty list and never see it.
        if (_allInsuranceCompanies.Count > 1)
        {
            AddSearchFilter(builder, 127, "fa-regular fa-umbrella", "Forsikringsselskaber", "forsikringsselskaber", InsuranceCompanies, "forsikring",
                _allInsuranceCompanies, x => x.Cvr, x => x.Name);
        }

        // Top-level nodes are remedy page groups, and only their children carry the "udestaaende"
        // query name (see `GetAllStatusMessageFilters`).
        builder.OpenComponent<SearchFilterTreeOuter<EnumDescriptor<string>>>(138);
        builder.AddComponentParameter(139, "DefaultCollapsed", true);
        builder.AddComponentParameter(140, "IconClass", "fa-regular fa-list-check");
        builder.AddComponentParameter(141, "SelectedOptions", (IList<string>)StatusMessages);
        builder.AddComponentParameter(142, "ValueGetter", (Func<Node<EnumDescriptor<string>>, string>)(x => x.Value.Name));
        builder.AddComponentParameter(143, "ContentGetter", (Func<Node<EnumDescriptor<string>>, RenderFragment>)(x => GetStatusMessageFilterContent(x.Value)));
        builder.AddComponentParameter(144, "UpdateSearch", UpdateSearchCallback);
        builder.AddComponentParameter(145, "AllOptions", _statusMessagesList);
        builder.AddComponentParameter(146, "Label", "Udeståender");
        builder.AddComponentParameter(147, "ParentQueryOverridesChildren", false);
        builder.CloseComponent();
        builder.AddMarkupContent(148, "\r\n                            ");

        // The complaint and oversight flow filter leaves out LocalAssessor, unlike the other
        // filters.
        builder.OpenComponent<AuthorizeView>(149);
        builder.AddComponentParameter(150, "Roles", SelectFlowFilterRoles);
        builder.AddAttribute(151, "ChildContent", (RenderFragment<AuthenticationState>)(context => flowFilter =>
            AddSearchFilter(flowFilter, 152, "fa-regular fa-comment-question", "Klager og tilsyn", "klager og tilsyn", SelectFlows, "flow",
                _allSelectFlows, x => x.Name, x => x.DisplayName)));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one flat `SearchFilter` and consumes sequences `sequence` through `sequence`+10, so
    /// callers must space their start values at least 11 apart.
    /// </summary>
    private void AddSearchFilter<TItem>(RenderTreeBuilder builder, int sequence, string iconClass, string label, string lowerCaseLabel,
        IList<string> selectedOptions, string queryParameter, IList<TItem> allOptions, Func<TItem, string> valueGetter, Func<TItem, string> displayNameGetter)
    {
        builder.OpenComponent<SearchFilter<TItem>>(sequence);
        builder.AddComponentParameter(sequence + 1, "DefaultCollapsed", true);
        builder.AddComponentParameter(sequence + 2, "IconClass", iconClass);
        builder.AddComponentParameter(sequence + 3, "Label", label);
        builder.AddComponentParameter(sequence + 4, "LabelText", lowerCaseLabel);
        builder.AddComponentParameter(sequence + 5, "SelectedOptions", selectedOptions);
        builder.AddComponentParameter(sequence + 6, "QueryParameter", queryParameter);
        builder.AddComponentParameter(sequence + 7, "AllOptions", allOptions);
        builder.AddComponentParameter(sequence + 8, "KeySelector", valueGetter);
        builder.AddComponentParameter(sequence + 9, "TextSelector", displayNameGetter);
        builder.AddComponentParameter(sequence + 10, "UpdateSearch", UpdateSearchCallback);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequences 164–283, with `BuildCaseFileItem` taking 215–278 for each row.
    /// </summary>
    private void BuildResultColumn(RenderTreeBuilder builder)
    {
        builder.OpenElement(164, "div");
        builder.AddAttribute(165, "class", "col-lg-8 d-flex flex-column");
        builder.AddAttribute(166, CssScope);

        builder.OpenElement(167, "div");
        builder.AddAttribute(168, "class", "d-flex flex-lg-row flex-column align-items-center");
        builder.AddAttribute(169, CssScope);
        builder.OpenElement(170, "h5");
        builder.AddAttribute(171, "class", "col-12 col-lg-7 m-0 px-2");
        builder.AddAttribute(172, CssScope);
        builder.AddContent(173, GetResultsText);
        builder.CloseElement();
        builder.AddMarkupContent(174, "\r\n                        ");
        builder.OpenElement(175, "div");
        builder.AddAttribute(176, "class", "col-12 col-lg-5 justify-content-end");
        builder.AddAttribute(177, CssScope);
        builder.OpenComponent<OrderBySelector>(178);
        // Yields null when `OrderBy` is missing or matches no option value, leaving the selector
        // with no selected option.
        builder.AddComponentParameter(179, "SelectedOrderByOption", OrderByOptions.Find(x => x.Value == OrderBy));
        builder.AddComponentParameter(180, "SelectedOrderDesc", OrderDesc);
        builder.AddComponentParameter(181, "OrderByOptions", OrderByOptions);
        builder.AddComponentParameter(182, "UpdateSearch", UpdateSearchCallback);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(183, "\r\n                    ");

        // Each chip provider contributes chips for one filter kind, built from the URI passed in
        // `CurrentUri`.
        builder.OpenComponent<ChipsPanel>(184);
        builder.AddComponentParameter(185, "CurrentUri", _currentUri);
        builder.AddComponentParameter(186, "UpdateSearch", UpdateSearchCallback);
        builder.AddAttribute(187, "ChildContent", (RenderFragment)(chips =>
        {
            chips.OpenComponent<LossEventTypeChipProvider>(188);
            chips.CloseComponent();
            chips.AddMarkupContent(189, "\r\n                        ");
            chips.OpenComponent<LossEventChipProvider>(190);
            chips.CloseComponent();
            chips.AddMarkupContent(191, "\r\n                        ");
            chips.OpenComponent<DamageTypeChipProvider>(192);
            chips.CloseComponent();
            chips.AddMarkupContent(193, "\r\n                        ");
            chips.OpenComponent<InsuranceCompanyChipProvider>(194);
            chips.CloseComponent();
            chips.AddMarkupContent(195, "\r\n                        ");
            chips.OpenComponent<MyCasesChipProvider>(196);
            chips.CloseComponent();
            chips.AddMarkupContent(197, "\r\n                        ");
            chips.OpenComponent<MyCasesDeadlineChipProvider>(198);
            chips.CloseComponent();
            chips.AddMarkupContent(199, "\r\n                        ");
            chips.OpenComponent<CaseFlowChipProvider>(200);
            chips.CloseComponent();
            chips.AddMarkupContent(201, "\r\n                        ");
            chips.OpenComponent<SearchTermChipProvider>(202);
            chips.CloseComponent();
            chips.AddMarkupContent(203, "\r\n                        ");
            chips.OpenComponent<CaseworkerChipProvider>(204);
            chips.CloseComponent();
            chips.AddMarkupContent(205, "\r\n                        ");
            chips.OpenComponent<LocalAssessorChipProvider>(206);
            chips.CloseComponent();
            chips.AddMarkupContent(207, "\r\n                        ");
            chips.OpenComponent<StatusMessageChipProvider>(208);
            chips.CloseComponent();
            chips.AddMarkupContent(209, "\r\n                        ");
            chips.OpenComponent<CaseStatusChipProvider>(210);
            chips.CloseComponent();
        }));
        // Keying on the current URI makes the renderer discard the chips panel and build a new one
        // whenever the URL changes, so the chips are rebuilt from the new query.
        builder.SetKey(_currentUri);
        builder.CloseComponent();
        builder.AddMarkupContent(211, "\r\n                    ");

        builder.OpenElement(212, "div");
        builder.AddAttribute(213, "class", "case-file-list mb-2");
        builder.AddAttribute(214, CssScope);
        // Each row reuses the same sequence range, which the renderer allows for elements repeated
        // in a loop.
        foreach (CaseFileListItemInfo caseFile in _caseFiles)
        {
            BuildCaseFileItem(builder, caseFile);
        }
        builder.CloseElement();
        builder.AddMarkupContent(279, "\r\n                    ");

        // A spread of 2 is passed to the pager together with the paging model from the last
        // search.
        builder.OpenComponent<Pagination>(280);
        builder.AddComponentParameter(281, "PaginationModel", _pagination);
        builder.AddComponentParameter(282, "Spread", 2);
        builder.AddComponentParameter(283, "UpdateSearch", UpdateSearchCallback);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders one list row: number and status, a title link, an optional loss event line, the
    /// claim date and the injured party's contact details.
    /// </summary>
    private void BuildCaseFileItem(RenderTreeBuilder builder, CaseFileListItemInfo caseFile)
    {
        builder.OpenElement(215, "div");
        // Closed cases get the "caseclosed" class; for open ones the null leaves the class list
        // without it.
        builder.AddAttribute(216, "class", "d-flex justify-content-between flex-fill flex-row case-file " + (caseFile.CaseClosed ? "caseclosed" : null) + " border-bottom p-2");
        builder.AddAttribute(217, CssScope);

        builder.OpenElement(218, "div");
        builder.AddAttribute(219, "class", "d-flex flex-column justify-content-between flex-fill");
        builder.AddAttribute(220, CssScope);

        builder.OpenElement(221, "div");
        builder.AddAttribute(222, "class", "fw-bold case-file-info");
        builder.AddAttribute(223, CssScope);
        builder.AddContent(224, caseFile.CaseFileNumber);
        builder.AddMarkupContent(225, "\r\n                                        ");
        builder.OpenElement(226, "span");
        builder.AddAttribute(227, "class", "case-status-container ms-2");
        builder.AddAttribute(228, CssScope);
        builder.AddMarkupContent(229, "<i class=\"fa-solid fa-circle fa-2xs ms-2 case-status\" b-2en7jm2408></i>\r\n                                            ");
        builder.AddContent(230, caseFile.CaseClosed ? "Afsluttet" : "Aktiv");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(231, "\r\n                                    ");

        builder.OpenElement(232, "div");
        builder.AddAttribute(233, "class", "case-file-title");
        builder.AddAttribute(234, CssScope);
        builder.OpenComponent<NavLink>(235);
        builder.AddComponentParameter(236, "class", "fw-bold mb-0");
        // A relative link to the case detail, for example case number 1234 gives "sager/1234".
        builder.AddComponentParameter(237, "href", "sager/" + caseFile.CaseFileNumber);
        builder.AddAttribute(238, "ChildContent", (RenderFragment)(link =>
            link.AddContent(239, string.IsNullOrEmpty(caseFile.ListItemTitle) ? "(intet skadested)" : caseFile.ListItemTitle)));
        builder.CloseComponent();
        builder.CloseElement();

        // The loss event line is only shown when the loss event exists and carries an id.
        if (caseFile.LossEvent?.LossEventId.HasValue == true)
        {
            builder.OpenElement(240, "div");
            builder.AddAttribute(241, "class", "case-file-info");
            builder.AddAttribute(242, CssScope);
            builder.AddContent(243, EnumHelper.GetDisplayName(caseFile.LossEvent.LossEventType));
            builder.AddContent(244, ": ");
            builder.OpenElement(245, "span");
            builder.AddAttribute(246, "class", "fw-bold");
            builder.AddAttribute(247, CssScope);
            builder.AddContent(248, caseFile.LossEvent.LossEventDate.ToSytenexListDate());
            builder.AddContent(249, " ");
            builder.AddContent(250, caseFile.LossEvent.LossEventTitle);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(251, "\r\n                                ");

        builder.OpenElement(252, "div");
        builder.AddAttribute(253, "class", "case-file-info flex-column-reverse d-flex gap-1 justify-content-between flex-fill  align-items-end");
        builder.AddAttribute(254, CssScope);

        builder.OpenElement(255, "div");
        builder.AddAttribute(256, CssScope);
        builder.AddContent(257, "Anmeldt: ");
        builder.OpenElement(258, "span");
        builder.AddAttribute(259, "class", "fw-bold");
        builder.AddAttribute(260, CssScope);
        // Cases without a claims filed date show the "(ikke anmeldt)" placeholder in place of a
        // date.
        builder.AddContent(261, caseFile.ClaimsFiledDate.HasValue ? caseFile.ClaimsFiledDate.Value.ToSytenexListDate() : "(ikke anmeldt)");
        builder.CloseElement();
        builder.CloseElement();

        // The contact block is skipped entirely when there is no injured party.
        if (caseFile.InjuredParty != null)
        {
            var injuredParty = caseFile.InjuredParty;
            // A CPR keeps everything except its last four characters, so a 10-character value
            // becomes its first 6 characters followed by "-XXXX"; without a CPR the CVR is shown
            // in full.
            string identification = injuredParty.Cpr != null
                ? "CPR: " + injuredParty.Cpr.Substring(0, injuredParty.Cpr.Length - 4) + "-XXXX"
                : "CVR: " + injuredParty.Cvr;

            builder.OpenElement(262, "div");
            builder.AddAttribute(263, "class", "case-file-info-contact");
            builder.AddAttribute(264, CssScope);
            // The phone link and its trailing comma only appear when a number exists, while the
            // mail link is always rendered.
            if (injuredParty.PhoneNumber != null)
            {
                builder.OpenElement(265, "a");
                builder.AddAttribute(266, "href", "tel:" + injuredParty.PhoneNumber);
                builder.AddAttribute(267, CssScope);
                builder.AddContent(268, injuredParty.PhoneNumber);
                builder.CloseElement();
                builder.AddContent(269, ", ");
            }
            builder.OpenElement(270, "a");
            builder.AddAttribute(271, "href", "mailto:" + injuredParty.Email);
            builder.AddAttribute(272, CssScope);
            builder.AddContent(273, injuredParty.Email);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(274, "\r\n                                        ");

            builder.OpenElement(275, "div");
            builder.AddAttribute(276, "class", "fw-bold");
            builder.AddAttribute(277, CssScope);
            builder.AddContent(278, injuredParty.Name + " (" + identification + ")");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The order of steps matters here: `_user` must be set before any `UserHasRole` call, and the
    /// loss event types and events must be loaded before `ResetLossEventsFilter` builds the tree
    /// from them.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {

        // Get claims.
        AuthenticationState authState = await AuthenticationStateTask;
        // Every role check on this page goes through this principal.
        _user = authState.User;

        // Decides between the "no access" message and the full search UI in `BuildRenderTree`.
        _hasAccessToAnyCaseFile = await CaseFileService.HasAccessToAnyCaseFile();

        IEnumerable<LossEventType> readableLossEventTypes =
            await LossEventService.GetReadableLossEventTypes();

        // Keeps only the enum descriptors for loss event types the service reports as readable, so
        // the tree has one parent per readable type.
        _allLossEventTypes = EnumHelper.GetEnumDescriptors<LossEventType>()
            .Where(x => readableLossEventTypes.Contains(x.Value))
            .ToList();

        // The "Sagsbehandler" option is dropped for users who are not caseworkers.
        _allMyCaseFilters = UserHasRole("CaseWorker")
            ? EnumHelper.GetEnumDescriptors<MyCasesFilter>().ToList()
            : EnumHelper.GetEnumDescriptors<MyCasesFilter>().Where(x => x.Value != MyCasesFilter.Sagsbehandler).ToList();
        _allCaseStatusFilters = EnumHelper.GetEnumDescriptors<CaseStatusFilter>().ToList();
        GetAllStatusMessageFilters();

        IList<DamageType> userDamageTypes = await LossEventTypeDamageTypeService.GetUserLossEventTypeDamageTypes();

        // Damage types come from the user's own loss event type mappings and are ordered by enum
        // value, not by display name.
        _allDamageTypeFilters = userDamageTypes.Select(EnumHelper.GetEnumDescriptor)
            .OrderBy(x => x.Value)
            .ToList();
        // Participants and company administrators get every company, inactive ones included;
        // caseworkers and local assessors get only the companies they hold roles in; other users
        // keep an empty list.
        if (UserHasRole($"{BaseRole.CaseFileParticipant}, {BaseRole.CompanyAdministrator}"))
        {
            var allInsuranceCompanies = await InsuranceCompanyService.GetAllIncludingInactiveAsInfo();
            _allInsuranceCompanies = allInsuranceCompanies.ToList();
        }
        else if (UserHasRole($"{BaseRole.CaseWorker}, {BaseRole.LocalAssessor}"))
        {
            var userInsuranceCompanies = await InsuranceCompanyService.GetCompaniesUserHasRolesInAsInfo();
            _allInsuranceCompanies = userInsuranceCompanies.ToList();
        }

        // Events are sorted by title, so the children under each type node appear in title order.
        IEnumerable<LossEventInfo> allLossEvents = await LossEventService.GetLossEventsInfosAsync();
        _allLossEvents = allLossEvents.OrderBy(x => x.Title).ToList();

        // Needs both `_allLossEventTypes` and `_allLossEvents` filled in first.
        ResetLossEventsFilter();

        // Gives the search bar its starting URI before the first `UpdateSearch` runs.
        _currentUri = await GetCurrentUri();

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Builds the status message tree by reflection: each public instance method declared directly
    /// on `FilterStatusMessages` that returns a string becomes one filter option. Options are
    /// grouped under the page named by the method's `RemedyPageAttribute`, or under "Diverse" when
    /// it has none. The method appends to `_statusMessagesList` and never clears it.
    /// </summary>
    public void GetAllStatusMessageFilters()
    {
        List<EnumDescriptor<string>> _allEnumDescriptors;
        var pagesAndRespectiveMethods = new Dictionary<string, List<EnumDescriptor<string>>>();
        // True only for a local assessor who holds none of caseworker, participant or company
        // administrator; such a user is shown only the methods marked `LocalAssessorResponsible`.
        var baseUserIsOnlyLocalAssessor = UserHasRole($"{BaseRole.LocalAssessor}") &&
                                            !UserHasRole($"{BaseRole.CaseWorker}, {BaseRole.CaseFileParticipant}, {BaseRole.CompanyAdministrator}");
        var statusMessagesFilter = new FilterStatusMessages();
        // The DeclaringType check leaves out public string methods inherited from base types, such
        // as `ToString`.
        var statusMessageMethods = statusMessagesFilter.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).Where(m => m.ReturnType == typeof(string) && m.DeclaringType == statusMessagesFilter.GetType());

        foreach (var method in statusMessageMethods)
        {
            // A user who is only a local assessor sees just the messages the local assessor is responsible for
            if (baseUserIsOnlyLocalAssessor && method.GetCustomAttribute<LocalAssessorResponsibleAttribute>() == null)
                continue;

            // Each method is invoked with its declared default values, and null for parameters
            // that have no default, so the text it returns is its default message.
            var parameters = method.GetParameters();
            var parameterValues = new object[parameters.Length];

            for (var i = 0; i < parameters.Length; i++)
            {
                parameterValues[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null;
            }

            // The returned text becomes the option's display text; a null result is stored as an
            // empty string.
            var messageResult = (string)method.Invoke(statusMessagesFilter, parameterValues);
            var remedyPageAttribute = method.GetCustomAttribute<RemedyPageAttribute>();
            var remedyPageName = remedyPageAttribute?.PageName ?? "Diverse";

            // Creates the group list the first time a page name is seen and adds to it afterwards,
            // so groups keep the order in which their first method was found.
            if (!pagesAndRespectiveMethods.TryGetValue(remedyPageName, out _allEnumDescriptors))
            {
                _allEnumDescriptors = new List<EnumDescriptor<string>>();
                pagesAndRespectiveMethods[remedyPageName] = _allEnumDescriptors;
            }
            _allEnumDescriptors.Add(new EnumDescriptor<string>(method.Name, method.Name, messageResult ?? string.Empty));
        }

        foreach (var kvp in pagesAndRespectiveMethods)
        {
            // Child nodes carry "udestaaende" as their query parameter, so selecting one adds that
            // method name to the URL.
            var nodes = kvp.Value.Select(x => new Node<EnumDescriptor<string>>(new(x.Value, x.Name, x.DisplayName), "udestaaende")).ToList();
            // The group node passes null as its query parameter and uses the page name for all
            // three descriptor fields.
            _statusMessagesList.Add(new Node<EnumDescriptor<string>>(new(kvp.Key, kvp.Key, kvp.Key), null, nodes));
        }
    }

    /// <summary>
    /// Reads the address through the JavaScript function "getCurrentURL" instead of
    /// `NavigationManager`, so URL changes made with `BlazorHistoryService` are seen as well.
    /// </summary>
    private async Task<Uri> GetCurrentUri()
    {
        string url = await this.JSRuntime.InvokeAsync<string>("getCurrentURL");

        return new Uri(url);
    }

    /// <summary>
    /// Runs on the first load and whenever the query-bound parameters change, and always ends in a
    /// search.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        // When a previous search was stored, the current history entry is rewritten to it, so
        // returning to /sager restores the last filters before the search reads the URL.
        if (SearchParametersService.GetSearchParameters() != null)
        {
            var parameters = SearchParametersService.GetSearchParameters();

            var title = await this.JSRuntime.InvokeAsync<string>("getCurrentPageTitle");
            // For example, stored "term=x&side=2" gives "/sager?term=x&side=2", and an empty or
            // blank value gives just "/sager".
            var url = $"/sager{(parameters.IsNullOrWhiteSpace() ? "" : "?" + parameters)}";
            await BlazorHistoryService.ReplaceState(data: "", title: title, url: url);
        }

        // Searches using the URL that has just been written, because `UpdateSearch` reads the
        // browser address again.
        await UpdateSearch();
    }

    /// <summary>
    /// Single entry point for every search change: the page itself and all child filters call it
    /// after they modify the URL. It re-parses the whole query string, so the URL, not component
    /// state, is the source of truth for filters.
    /// </summary>
    public async Task UpdateSearch()
    {
        _currentUri = await GetCurrentUri();

        // Several callers can fire for one change; an unchanged URI skips the parse, both service
        // calls and the re-render.
        if (_currentUri == _oldUri)
            return;

        _oldUri = _currentUri;

        // Extract filters from modified query parameters
        NameValueCollection queryCollection = HttpUtility.ParseQueryString(_currentUri.Query);

        // Each multi-valued parameter becomes an empty array when absent, so later code can
        // concatenate and pass these without null checks.
        LossEventTypes = queryCollection.GetValues("haendelseType") ?? [];
        LossEvents = queryCollection.GetValues("haendelse") ?? [];
        CaseStatuses = queryCollection.GetValues("sagsstatus") ?? [];
        MyCases = queryCollection.GetValues("mineSager") ?? [];
        // Only filled from the URL while the property is still null; a non-numeric value makes
        // `Convert.ToInt32` throw a `FormatException`.
        MyCasesDeadline ??= queryCollection.GetValues("mineSagerFrist") is null ? null : Convert.ToInt32(queryCollection.GetValues("mineSagerFrist")![0]);
        // Presence of "mineSagerFrist" alone decides whether the deadline is applied, whatever its
        // value is.
        _deadlineOptionSelected = queryCollection.GetValues("mineSagerFrist") is null ? false : true;
        StatusMessages = queryCollection.GetValues("udestaaende") ?? [];
        DamageTypes = queryCollection.GetValues("skadetype") ?? [];
        InsuranceCompanies = queryCollection.GetValues("forsikring") ?? [];
        SearchTerms = queryCollection.GetValues("term") ?? [];
        SelectFlows = queryCollection.GetValues("flow") ?? [];
        Caseworkers = queryCollection.GetValues("sagsbehandler") ?? [];
        LocalAssessors = queryCollection.GetValues("taksator") ?? [];

        // Only the first value is used when a single-valued parameter appears more than once.
        OrderBy = queryCollection.GetValues("sorter")?[0] ?? null;
        // "faldende" is parsed with `Convert.ToBoolean`, which accepts "true" or "false" in any
        // letter case and throws on other text; when absent, the default is descending.
        OrderDesc = queryCollection.GetValues("faldende")?[0] is not null
            ? Convert.ToBoolean(queryCollection.GetValues("faldende")?[0])
            : true;
        // A page number in the query is parsed with `Convert.ToInt32`; when absent it stays null.
        PageNumber = queryCollection.GetValues("side")?[0] is null
            ? null
            : Convert.ToInt32(queryCollection.GetValues("side")?[0]);

        (var caseFiles, _pagination) = await SearchCaseFiles();

        // Setting `_caseFiles` here is what moves `BuildRenderTree` from the progress bar to the
        // results.
        _caseFiles = caseFiles;
        // The parsed collection's `ToString` gives the URL-encoded query string, which
        // `OnParametersSetAsync` restores the next time the page loads.
        SearchParametersService.SetSearchParameters(queryCollection.ToString());
        StateHasChanged();
    }

    /// <summary>
    /// Refreshes the per-loss-event counts first, then returns the requested page of case files
    /// together with its paging model.
    /// </summary>
    private async Task<PagingResponse<CaseFileListItemInfo>> SearchCaseFiles()
    {
        // Counts and results are fetched one after the other, so both reflect the same filter
        // values.
        await UpdateLossEventsCount();

        return await CaseFileService.GetCaseFilesAsync
        (
            // Search terms
            SearchTerms,

            // Filters
            LossEventTypes,
            LossEvents,
            DamageTypes,
            InsuranceCompanies,
            MyCases,
            _deadlineOptionSelected == false ? null : MyCasesDeadline,
            SelectFlows,
            Caseworkers,
            LocalAssessors,
            StatusMessages,
            CaseStatuses,

            // OrderBy/-ByDesc
            OrderBy,
            OrderDesc,

            // Pagination
            PageNumber
        );
    }

    /// <summary>
    /// Stores the new deadline chosen in the "my cases" filter; the stored value is used in the
    /// search only while the deadline option is in the URL.
    /// </summary>
    public void UpdateDeadlineValue(int? value)
    {
        MyCasesDeadline = value;
    }

    /// <summary>
    /// Option lists for the filters; `OnInitializedAsync` replaces each one, and empty lists are
    /// the state before loading and for users with no matching data.
    /// </summary>
    private IList<EnumDescriptor<LossEventType>> _allLossEventTypes = new List<EnumDescriptor<LossEventType>>();
    private IList<EnumDescriptor<MyCasesFilter>> _allMyCaseFilters = new List<EnumDescriptor<MyCasesFilter>>();
    private IList<EnumDescriptor<CaseStatusFilter>> _allCaseStatusFilters = new List<EnumDescriptor<CaseStatusFilter>>();
    private IList<EnumDescriptor<string>> _allStatusMessageFilters = new List<EnumDescriptor<string>>();
    private IList<EnumDescriptor<DamageType>> _allDamageTypeFilters = new List<EnumDescriptor<DamageType>>();
    private IList<InsuranceCompanyInfo> _allInsuranceCompanies = new List<InsuranceCompanyInfo>();
    private IList<LossEventInfo> _allLossEvents = new List<LossEventInfo>();

    /// <summary>
    /// Flow options do not depend on the user, so they are built once from the enum when the
    /// component is created.
    /// </summary>
    private readonly IList<EnumDescriptor<SelectFlow>> _allSelectFlows = EnumHelper.GetEnumDescriptors<SelectFlow>().ToList();

    /// <summary>
    /// Appends one parent node per readable loss event type, in display name order, to
    /// `_lossEventsList`; it does not clear the list first.
    /// </summary>
    private void ResetLossEventsFilter()
    {
        foreach (EnumDescriptor<LossEventType> type in _allLossEventTypes.OrderBy(x => x.DisplayName))

        {
            // Children are that type's events, each identified by its declared loss event id under
            // the "haendelse" query name.
            List<Node<LossEventFilter>> nodes =
                _allLossEvents.Where(x => x.LossEventType == type.Value)
                    .Select(x => new Node<LossEventFilter>(
                        new LossEventFilter
                        {
                            Title = x.Title,
                            LossEventId = x.DeclaredLossEventId,
                            EventDate = x.EventDate,
                            ClaimsFilingDeadline = x.ClaimsFilingDeadline,
                        },
                        "haendelse")).ToList();

            // Each type also gets an "Uerklærede hændelser" child whose id comes from
            // `UndeclaredLossEventGuidHelper` for that type, so undeclared events can be filtered
            // per type.
            nodes.Add(new Node<LossEventFilter>(
                new LossEventFilter
                {
                    LossEventId = UndeclaredLossEventGuidHelper.GetUndeclaredGuid(type.Value),
                    Title = "Uerklærede hændelser",
                },
                "haendelse"));

            // The parent has no id, only `AlternativeValue`, and uses "haendelseType" as its query
            // name, so selecting it filters by the whole type.
            _lossEventsList.Add(new Node<LossEventFilter>(
                new LossEventFilter
                {
                    Title = type.DisplayName,
                    AlternativeValue = type.Value,
                }, "haendelseType",
                nodes));
        }
    }

    /// <summary>
    /// Built once during initialization and passed as the option trees of the two tree filters.
    /// </summary>
    public List<Node<LossEventFilter>> _lossEventsList = new List<Node<LossEventFilter>>();
    public List<Node<EnumDescriptor<string>>> _statusMessagesList = new List<Node<EnumDescriptor<string>>>();

    /// <summary>
    /// Wraps one tree node's value in a `LossEventFilterContent` component, so the tree can render
    /// rich node content.
    /// </summary>
    public RenderFragment GetLossEventFilterContent(LossEventFilter lossEventFilter)
    {
        return builder =>
        {
            builder.OpenComponent<LossEventFilterContent>(284);
            builder.AddComponentParameter(285, "LossEventFilter", lossEventFilter);
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// Same as above for status message nodes, using `StatusMessageFilterContent`.
    /// </summary>
    public RenderFragment GetStatusMessageFilterContent(EnumDescriptor<string> statusMessageFilter)
    {
        return builder =>
        {
            builder.OpenComponent<StatusMessageFilterContent>(286);
            builder.AddComponentParameter(287, "StatusMessageFilter", statusMessageFilter);
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// Maps a loss event id, or a loss event type name, to its number of matching case files.
    /// </summary>
    public Dictionary<string, int> _lossEventsCount = new Dictionary<string, int>();
    private async Task UpdateLossEventsCount()
    {
        // Empty lists are passed where `GetCaseFilesAsync` receives the loss event types and
        // events, so each tree count reflects every other filter but not the loss event selection
        // itself.
        this._lossEventsCount = await this.CaseFileService.GetFilterCounts(this.SearchTerms,
            new List<string>(),
            new List<string>(),
            this.DamageTypes,
            this.InsuranceCompanies,
            this.MyCases,
            this._deadlineOptionSelected == false ? null : this.MyCasesDeadline,
            this.SelectFlows,
            this.Caseworkers,
            this.LocalAssessors,
            this.StatusMessages,
            this.CaseStatuses);
    }

    /// <summary>
    /// Opens the claims dialog with two empty case card models; after the dialog closes without
    /// cancel, those same two instances are sent to `CreateCaseFile`.
    /// </summary>
    private async Task NewCaseFileClicked()
    {
        var options = new ModalOptions();
        var parameters = new ModalParameters();
        var leadInsuranceCaseCardModel = new LeadInsuranceCaseCardModel();
        var lossEventCaseCardModel = new LossEventCaseCardModel
        {
            IsDeclared = true,
        };

        // The parameter names must match the dialog's parameter properties.
        parameters.Add("LeadInsuranceCaseCard", leadInsuranceCaseCardModel);
        parameters.Add("LossEventCaseCard", lossEventCaseCardModel);

        var result = await ModalService.Show<CaseWorkerClaimsModal>(string.Empty, parameters, options).Result;

        // Cancelling the dialog creates nothing and leaves the list unchanged.
        if (result.Cancelled)
            return;

        // Redirect to single-page loss event edit
        var caseFile = await this.CaseFileService.CreateCaseFile(new CaseFileInitialModel
        {
            LeadInsuranceCaseCard = leadInsuranceCaseCardModel,
            LossEventCaseCard = lossEventCaseCardModel,
        });

        // Goes straight to the new case's claim form instead of returning to the list.
        NavigationManager.NavigateTo("/sager/" + caseFile.CaseFileNumber + "/anmeldelse");
    }

    /// <summary>
    /// Looks up the count for one tree node: child nodes by their loss event id, parent nodes by
    /// the `ToString` of their loss event type. Returns null when the key is absent, for example 0
    /// hits not reported, so the tree can show no number.
    /// </summary>
    private async Task<int?> LossEventFilterCounterGetterFunc(LossEventFilter arg)
    {
        // For an id the key is the GUID's default string form, matching the keys in
        // `_lossEventsCount`.
        string key = arg.LossEventId.HasValue ? arg.LossEventId.ToString() : arg.AlternativeValue.ToString();

        if (_lossEventsCount.TryGetValue(key, out int count))
            return count;

        return null;
    }

    /// <summary>
    /// Passes the current filters, but not the sorting or paging, together with the hit count to
    /// the export dialog; the dialog's result is not used.
    /// </summary>
    private async Task HandleExport()
    {
        var options = new ModalOptions();
        // The deadline is included only when the deadline option is in the URL, the same rule the
        // search follows.
        var queryParams = Fenrerix.Client.Services.CaseFileService.CreateSearchParameterDictionary(SearchTerms, LossEventTypes, LossEvents, DamageTypes, InsuranceCompanies,
            MyCases, _deadlineOptionSelected == false ? null : MyCasesDeadline, SelectFlows, Caseworkers, LocalAssessors, StatusMessages, CaseStatuses);
        var parameters = new ModalParameters();
        parameters.Add("Count", _pagination.TotalCount);
        parameters.Add("QueryParameters", queryParams);

        var _ = await ModalService.Show<CaseFilesExportModal>(string.Empty, parameters, options).Result;
    }

    /// <summary>
    /// Comma-separated so both `UserHasRole` and `AuthorizeView.Roles` treat it as "any of these
    /// roles".
    /// </summary>
    private string SearchAndFilterRoles
        => $"{BaseRole.CaseWorker}, {BaseRole.CaseFileParticipant}, {BaseRole.CompanyAdministrator}, {BaseRole.LocalAssessor}";

    /// <summary>
    /// Same list as `SearchAndFilterRoles` without LocalAssessor.
    /// </summary>
    private string SelectFlowFilterRoles
        => $"{BaseRole.CaseWorker}, {BaseRole.CaseFileParticipant}, {BaseRole.CompanyAdministrator}";

    /// <summary>
    /// Only read inside the result column, which is rendered after `_pagination` has been set by a
    /// search.
    /// </summary>
    private string GetResultsText
    {
        get
        {
            if (UserHasRole(SearchAndFilterRoles) == false)
                return $"{_pagination.TotalCount} sag(er)";

            return $"{_pagination.TotalCount} resultat(er) passer til din søgning";
        }
    }

    /// <summary>
    /// Creates a new list on every read; each option's Value is the enum value name that "sorter"
    /// carries in the URL, and `BuildResultColumn` matches `OrderBy` against it.
    /// </summary>
    public List<OrderByOption> OrderByOptions => new()
    {
        new OrderByOption() { Text = "Sagsnummer", Value = EnumHelper.GetValueName(CaseFileOrderByEnum.CreatedDate), DefaultOrderDesc = true },
        new OrderByOption() { Text = "Anmeldelsesdato", Value = EnumHelper.GetValueName(CaseFileOrderByEnum.ClaimsReceivedDate), DefaultOrderDesc = true },
        new OrderByOption() { Text = "Hændelsesdato", Value = EnumHelper.GetValueName(CaseFileOrderByEnum.LossEventDate), DefaultOrderDesc = true },
        new OrderByOption() { Text = "Skadelidte", Value = EnumHelper.GetValueName(CaseFileOrderByEnum.Claimant), DefaultOrderDesc = false },
        new OrderByOption() { Text = "Skadested", Value = EnumHelper.GetValueName(CaseFileOrderByEnum.Remedy), DefaultOrderDesc = false },
    };

    /// <summary>
    /// Splits a comma-separated list, trims each entry and returns true on the first role the user
    /// holds; an empty list returns false.
    /// </summary>
    private bool UserHasRole(string roles)
    {
        foreach (var role in roles.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            if (_user.IsInRole(role.Trim()))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Set once during initialization and never refreshed by later searches.
    /// </summary>
    private bool _hasAccessToAnyCaseFile;

    /// <summary>
    /// Mirrors whether "mineSagerFrist" is in the current query; it gates the deadline in the
    /// search, the counts and the export.
    /// </summary>
    private bool _deadlineOptionSelected;

    /// <summary>
    /// Null means no search has completed yet, and `BuildRenderTree` shows the progress bar.
    /// </summary>
    private IEnumerable<CaseFileListItemInfo> _caseFiles;
    private PaginationModel _pagination;
    /// <summary>
    /// Shared with the search bar and the chips panel, and used as the chips panel's render key.
    /// </summary>
    private Uri _currentUri;
    /// <summary>
    /// Last URI that was actually searched; `UpdateSearch` compares against it to skip duplicate
    /// calls.
    /// </summary>
    private Uri _oldUri;
    private ClaimsPrincipal _user;

    /// <summary>
    /// Supplied by the authentication cascade around the app; `OnInitializedAsync` awaits it to get
    /// `_user`.
    /// </summary>
    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationStateTask { get; set; }
}
