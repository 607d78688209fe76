/*
 * Admin page at /admin/kategorier, limited to SystemAdministrator users who meet the
 * ProfileComplete policy. It lists expense categories in a table ordered by damage type, loading
 * the list through the expense category service on initialization and showing a loading text while
 * the list is null. Through the cascaded modal service it opens ExpenseCategoryEditModal in one of
 * two ways: with a new empty category in Create mode, or with a row's category in Modify mode. The
 * modal gets this page as Parent and calls RefreshState after adding or deleting, so the table
 * reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Blazored.Modal;
using Blazored.Modal.Services;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Fast.Components.FluentUI;
using Microsoft.JSInterop;
using Serilog;
using Serilog.Events;

namespace Fenrerix.Client.Pages.AdminPages;

[Route("/admin/kategorier")]
[Layout(typeof(AdminLayout))]
[Authorize(Roles = "SystemAdministrator", Policy = "ProfileComplete")]
public class ExpenseCategoryListPage : ComponentBase
{
    /// <summary>
    /// Null until the first load finishes. The render shows the loading message for null and an
    /// empty table body for an empty list.
    /// </summary>
    private IList<ExpenseCategoryModel>? ExpenseCategories;

    [CascadingParameter]
    public IModalService Modal { get; set; } = default!;

    [Inject]
    NavigationManager _navigationManager { get; set; } = default!;

    [Inject]
    private IExpenseCategoryService ExpenseCategoryService { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(2, "Fenrerix | Kategorier");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex flex-column gap-1 bg-white p-2");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "d-flex flex-row justify-content-between align-items-baseline border-bottom border-2 pb-2 mb-4");
        builder.AddMarkupContent(8, "<h1>Kategorier</h1>\r\n        ");
        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "class", "btn btn-primary");
        // Opens the modal in Create mode with a fresh model.
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddExpenseCategory));
        builder.AddContent(12, "Ny kategori");
        builder.CloseElement();
        builder.CloseElement();

        if (ExpenseCategories == null)
        {
            builder.AddMarkupContent(13, "<p><em>Henter kategorier...</em></p>");
        }
        else
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "d-flex flex-column gap-2");
            builder.OpenElement(16, "div");
            builder.OpenElement(17, "table");
            builder.AddAttribute(18, "class", "table border-top align-middle");
            builder.AddMarkupContent(19, "<thead><tr><th class=\"fw-normal\">Skadetype</th>\r\n                            <th class=\"fw-normal\">Kategori</th>\r\n                            <th class=\"fw-normal text-center\">Vis</th></tr></thead>\r\n                    ");
            builder.OpenElement(20, "tbody");
            // Every row reuses the same sequence numbers and no key is set, so rows are matched by
            // position between renders.
            foreach (var category in ExpenseCategories)
            {
                builder.OpenElement(21, "tr");

                builder.OpenElement(22, "td");
                builder.AddContent(23, EnumHelper.GetDisplayName(category.DamageType));
                builder.CloseElement();
                builder.AddMarkupContent(24, "\r\n                                ");

                builder.OpenElement(25, "td");
                builder.OpenElement(26, "p");
                builder.AddAttribute(27, "class", "fw-bold mb-0");
                builder.AddContent(28, category.ExpenseCategoryName);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(29, "\r\n                                ");

                builder.OpenElement(30, "td");
                builder.AddAttribute(31, "class", "text-center");
                builder.OpenElement(32, "button");
                builder.AddAttribute(33, "type", "button");
                builder.AddAttribute(34, "class", "btn");
                builder.AddAttribute(35, "aria-label", "Vis kategori");
                // Each foreach iteration has its own category variable, so each row's button opens
                // the modal for that row's category.
                builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowEditExpenseCategory(category, ModalAction.Modify)));
                builder.AddMarkupContent(37, "<i class=\"fa-regular fa-eye\"></i>");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Fetches the full list again rather than patching it, then orders it by each damage type's
    /// GetSortOrder. OrderBy is stable, so categories sharing a damage type keep the order the
    /// service returned. StateHasChanged is needed because the modal also calls this method,
    /// outside this page's own event handlers.
    /// </summary>
    public async Task RefreshState()
    {
        var expenseCategories = await ExpenseCategoryService.GetExpenseCategoriesAsync();
        ExpenseCategories = expenseCategories.OrderBy(d => d.DamageType.GetSortOrder()).ToList();
        StateHasChanged();
    }

    /// <summary>
    /// The first render can happen while the await is pending, and that is when the loading text
    /// shows.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await RefreshState();
        await base.OnInitializedAsync();
    }

    private void AddExpenseCategory()
    {
        // A new model has no name, so the modal header falls back to "kategori" for it.
        var category = new ExpenseCategoryModel();
        ShowEditExpenseCategory(category, ModalAction.Create);
    }

    /// <summary>
    /// Blazored.Modal assigns parameters by name, so "Category", "Parent" and "ModalAction" must
    /// match the modal's property names. The title passed is empty because the modal builds its own
    /// header.
    /// </summary>
    private void ShowEditExpenseCategory(ExpenseCategoryModel category, ModalAction action = ModalAction.Modify)
    {
        ModalOptions options = new();

        ModalParameters parameters = new();
        parameters.Add("Category", category);
        parameters.Add("Parent", this);
        parameters.Add("ModalAction", action);

        Modal.Show<ExpenseCategoryEditModal>("", parameters, options);
    }
}
