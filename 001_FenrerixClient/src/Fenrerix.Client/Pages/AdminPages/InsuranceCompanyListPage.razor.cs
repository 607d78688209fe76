/*
 * Admin-only list of insurance companies. It reads the page number, search term, status filter and
 * sort settings from the query string, passes them to the company service, and renders a search
 * bar, a status filter, a sort selector, a table and pagination. OnParametersSetAsync reloads the
 * data whenever the bound parameters change. Child search controls instead call UpdateSearch,
 * which re-reads the browser URL and then reloads. Each row's edit button and the "Nyt selskab"
 * button open InsuranceCompanyEditModal with this page passed as Parent, and the public
 * RefreshState reloads and rerenders the list.
 */
using System.Collections.Specialized;
using System.Web;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.Badges;
using Fenrerix.Client.Shared.Search;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Client.Pages.AdminPages;
/// <summary>
/// Only users in the SystemAdministrator role who also satisfy the ProfileComplete policy can open
/// this route.
/// </summary>
[Layout(typeof(AdminLayout))]
[Authorize(Roles = nameof(BaseRole.SystemAdministrator), Policy = "ProfileComplete")]
[Route("/admin/forsikringsselskaber")]
public class InsuranceCompanyListPage : ComponentBase
{
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }
    [Inject] private IInsuranceCompanyService _insuranceCompanyService { get; set; }
    /// <summary>
    /// These are the two status values offered to SearchFilter: true is shown as Aktiv and false as
    /// Deaktiveret.
    /// </summary>
    private IList<bool> _filterOptions = new List<bool> { true, false };
    /// <summary>
    /// This stays null until the first search finishes, and BuildRenderTree uses that null to show
    /// a progress bar instead of the controls and table.
    /// </summary>
    private IEnumerable<InsuranceCompanyModel> _insuranceCompanies;
    private PaginationModel _pagination;
    [CascadingParameter] public IModalService Modal { get; set; }
    /// <summary>
    /// The Danish query names here must match the names UpdateSearch reads by hand, so renaming one
    /// means renaming both.
    /// </summary>
    [Parameter, SupplyParameterFromQuery(Name = "side")] public int? PageNumber { get; set; }
    [Parameter, SupplyParameterFromQuery(Name = "term")] public string? SearchTerm { get; set; }
    [Parameter, SupplyParameterFromQuery(Name = "status")] public string[] SelectedStatus { get; set; }
    [Parameter, SupplyParameterFromQuery(Name = "sorter")] public string? OrderBy { get; set; }
    [Parameter, SupplyParameterFromQuery(Name = "faldende")] public bool? OrderDesc { get; set; }

    /// <summary>
    /// A new list is built on every access. RenderCompanyList matches OrderBy against each Value,
    /// so OrderBy has to equal the string EnumHelper produces for that option to be shown as
    /// selected.
    /// </summary>
    public List<OrderByOption> OrderByOptions =>
    [
        new OrderByOption
        {
            Text = "Navn", Value = EnumHelper.GetValueName(InsuranceCompanyOrderByEnum.Name),
            DefaultOrderDesc = false
        },
        new OrderByOption
        {
            Text = "CVR", Value = EnumHelper.GetValueName(InsuranceCompanyOrderByEnum.CvrNumber),
            DefaultOrderDesc = false
        },
    ];

    /// <summary>
    /// Sequence numbers are fixed literals per call site so that Blazor's diffing can match nodes
    /// across renders. Each helper uses its own range, and RenderCompanyRow reuses 60–83 for every
    /// row in the loop.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Fenrerix | Forsikringsselskaber")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "d-flex flex-column gap-1 bg-white p-2");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "d-flex flex-row justify-content-between align-items-baseline border-bottom border-2 pb-2 mb-4");
        builder.AddMarkupContent(7, "<h1>Forsikringsselskaber</h1>");
        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "class", "btn btn-primary");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddInsuranceCompany));
        builder.AddContent(11, "Nyt selskab");
        builder.CloseElement();
        builder.CloseElement();

        // Shown only before the first load completes. After that the list is never reset to null,
        // so later reloads keep the old rows on screen until the new ones arrive.
        if (_insuranceCompanies == null)
        {
            builder.OpenElement(12, "p");
            builder.OpenComponent<ProgressBar>(13);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            RenderSearchControls(builder);
            RenderCompanyList(builder);
        }

        builder.CloseElement();
    }

    private void RenderSearchControls(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "d-flex flex-column gap-2");

        builder.OpenComponent<SearchBar>(22);
        builder.AddComponentParameter(23, "Placeholder", "Søg efter selskab");
        builder.AddComponentParameter(24, "SearchTerm", SearchTerm);
        builder.AddComponentParameter(25, "UpdateSearch", EventCallback.Factory.Create(this, UpdateSearch));
        builder.CloseComponent();

        // SelectedStatus is null when no status parameter is present, and it is then handed to the
        // filter as an empty list.
        IList<string> selectedOptions = SelectedStatus?.ToList() ?? new List<string>();
        builder.OpenComponent<SearchFilter<bool>>(26);
        builder.AddComponentParameter(27, "LabelText", "status");
        builder.AddComponentParameter(28, "Label", "Filtrér på selskabsstatus");
        builder.AddComponentParameter(29, "AllOptions", _filterOptions);
        builder.AddComponentParameter(30, "SelectedOptions", selectedOptions);
        builder.AddComponentParameter(31, "KeySelector", (Func<bool, string>)(x => x ? "Aktiv" : "Deaktiveret"));
        builder.AddComponentParameter(32, "TextSelector", (Func<bool, string>)(x => x ? "Aktiv" : "Deaktiveret"));
        builder.AddComponentParameter(33, "QueryParameter", "status");
        builder.AddComponentParameter(34, "DefaultCollapsed", true);
        builder.AddComponentParameter(35, "UpdateSearch", EventCallback.Factory.Create(this, UpdateSearch));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderCompanyList(RenderTreeBuilder builder)
    {
        builder.OpenElement(40, "div");

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "d-flex flex-row justify-content-between align-items-baseline");

        builder.OpenComponent<SearchReset>(43);
        builder.AddComponentParameter(44, "class", "d-flex flex-row justify-content-end");
        builder.AddComponentParameter(45, "UpdateSearch", EventCallback.Factory.Create(this, UpdateSearch));
        builder.CloseComponent();

        builder.OpenComponent<OrderBySelector>(46);
        // Find returns null when OrderBy is absent or matches no option's Value, and the selector
        // then gets no selected option.
        builder.AddComponentParameter(47, "SelectedOrderByOption", OrderByOptions.Find(x => x.Value == OrderBy));
        builder.AddComponentParameter(48, "SelectedOrderDesc", OrderDesc);
        builder.AddComponentParameter(49, "OrderByOptions", OrderByOptions);
        builder.AddComponentParameter(50, "UpdateSearch", EventCallback.Factory.Create(this, UpdateSearch));
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenElement(51, "table");
        builder.AddAttribute(52, "class", "table border-top align-middle");
        builder.AddMarkupContent(53,
            "<thead><tr>" +
            "<th class=\"fw-normal col-4\">Navn</th>" +
            "<th class=\"fw-normal col-3\">CVR</th>" +
            "<th class=\"fw-normal col-3\">Status</th>" +
            "<th class=\"fw-normal text-center col-2\">Redigér</th>" +
            "</tr></thead>");

        builder.OpenElement(54, "tbody");
        // Only the current page returned by the service is rendered, in the order the service gave
        // it.
        foreach (var company in _insuranceCompanies)
        {
            RenderCompanyRow(builder, company);
        }
        builder.CloseElement();

        builder.CloseElement();

        // Receives the PaginationModel that came back together with this page of companies in the
        // same search call.
        builder.OpenComponent<Pagination>(90);
        builder.AddComponentParameter(91, "PaginationModel", _pagination);
        builder.AddComponentParameter(92, "Spread", 2);
        builder.AddComponentParameter(93, "UpdateSearch", EventCallback.Factory.Create(this, UpdateSearch));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderCompanyRow(RenderTreeBuilder builder, InsuranceCompanyModel company)
    {
        builder.OpenElement(60, "tr");

        builder.OpenElement(61, "td");
        builder.AddAttribute(62, "class", "col-4");
        builder.OpenElement(63, "p");
        builder.AddAttribute(64, "class", "fw-bold mb-0");
        builder.AddContent(65, company.Name);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(66, "td");
        builder.AddAttribute(67, "class", "col-3");
        builder.AddContent(68, company.CvrNumber);
        builder.CloseElement();

        builder.OpenElement(69, "td");
        builder.AddAttribute(70, "class", "col-3");
        builder.OpenComponent<BadgeContainer>(71);
        builder.AddAttribute(72, "ChildContent", (RenderFragment)(badge =>
        {
            badge.OpenComponent<TextBadge>(73);
            // The text and colour both come from IsActive: active companies get "Aktiv" on
            // bg-primary, and the rest get "Deaktiveret" on bg-secondary.
            badge.AddComponentParameter(74, "BadgeText", company.IsActive ? "Aktiv" : "Deaktiveret");
            badge.AddComponentParameter(75, "BadgeColor", company.IsActive ? "bg-primary" : "bg-secondary");
            badge.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(76, "td");
        builder.AddAttribute(77, "class", "text-center col-2");
        builder.OpenElement(78, "button");
        builder.AddAttribute(79, "type", "button");
        builder.AddAttribute(80, "class", "btn");
        builder.AddAttribute(81, "aria-label", "Redigér selskab");
        // The lambda captures this row's company, so each edit button opens the modal for its own
        // record in Modify mode.
        builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowEditCompany(company, ModalAction.Modify)));
        builder.AddMarkupContent(83, "<i class=\"fa-regular fa-pencil\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Runs after every parameter binding, and UpdateSearch also calls it directly. The tuple
    /// deconstruction replaces the list and the pagination together, so the two always come from
    /// the same response.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        (_insuranceCompanies, _pagination) = await SearchInsuranceCompanies();
    }

    private async Task<(IList<InsuranceCompanyModel>, PaginationModel)> SearchInsuranceCompanies()
    {
        // The API keys are English and differ from the page's Danish query names. Absent
        // parameters are passed as null values, and SelectedStatus is passed as the whole string
        // array.
        var requestString = QueryHelper.BuildRequestUri("api/InsuranceCompanies", new Dictionary<string, object?>
        {
            ["pageNumber"] = PageNumber,
            ["searchTerm"] = SearchTerm,
            ["status"] = SelectedStatus,
            ["orderBy"] = OrderBy,
            ["orderDesc"] = OrderDesc,
        });
        return await _insuranceCompanyService.GetInsuranceCompaniesAsync(requestString);
    }

    public async Task UpdateSearch()
    {
        // The parameters are re-read from the browser's current URL, which comes from the
        // JavaScript function getCurrentURL, and are assigned to the bound properties before
        // reloading.
        var uri = new Uri(await JSRuntime.InvokeAsync<string>("getCurrentURL"));
        NameValueCollection queryParams = HttpUtility.ParseQueryString(uri.Query);
        // Only the first value of a repeated key is used, except for status, which keeps every
        // value.
        SearchTerm = queryParams.GetValues("term")?[0]; 
        OrderBy = queryParams.GetValues("sorter")?[0];
        // When faldende is missing, OrderDesc becomes true here, whereas query binding on first
        // load leaves it null. Convert.ToBoolean accepts "true" or "false" in any letter case, so
        // faldende=False gives false.
        OrderDesc = (queryParams.GetValues("faldende")?[0] != null ? Convert.ToBoolean(queryParams.GetValues("faldende")?[0]) : true);
        SelectedStatus = queryParams.GetValues("status");
        // When side is missing, PageNumber becomes null; for example, side=3 gives PageNumber 3.
        PageNumber = queryParams.GetValues("side")?[0] != null ? Convert.ToInt32(queryParams.GetValues("side")?[0]) : null;
        // Reloads directly instead of waiting for parameter binding. Because UpdateSearch is
        // called through EventCallbacks created with this page as receiver, the page rerenders
        // once the reload completes.
        await OnParametersSetAsync();
    }

    /// <summary>
    /// The modal receives the company, this page as Parent and the action. It is shown with an
    /// empty title and default options.
    /// </summary>
    private void ShowEditCompany(InsuranceCompanyModel company, ModalAction action = ModalAction.Modify)
    {
        var options = new ModalOptions();
        var parameters = new ModalParameters();
        parameters.Add("Company", company);
        parameters.Add("Parent", this);
        parameters.Add("ModalAction", action);
        Modal.Show<InsuranceCompanyEditModal>("", parameters, options);
    }

    /// <summary>
    /// Reloads with the current parameter values. StateHasChanged is called because a call from
    /// outside this component's own event callbacks does not trigger a render by itself.
    /// </summary>
    public async Task RefreshState()
    {
        (_insuranceCompanies, _pagination) = await SearchInsuranceCompanies();
        StateHasChanged();
    }

    private void AddInsuranceCompany()
    {
        // A blank model is handed to the modal in Create mode, and nothing is added to the local
        // list here.
        var company = new InsuranceCompanyModel();
        ShowEditCompany(company, ModalAction.Create);
    }
}
