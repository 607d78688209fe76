/*
 * Renders the body fields of the expense category modal: a damage type dropdown and a category
 * name text input. Both are bound two-way to the category owned by the cascaded
 * ExpenseCategoryEditModal. Model is the same instance the modal hands to its EditForm, so edits
 * made here are what the modal validates and submits. Both fields become read-only when the modal
 * is in Modify mode.
 */
using System;
using System.Linq.Expressions;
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

[Layout(typeof(AdminLayout))]
public class ExpenseCategoryForm : ComponentBase
{
    /// <summary>
    /// Assigned from the cascaded modal in OnInitializedAsync. It holds the same object reference
    /// as EditModal.Category, not a copy.
    /// </summary>
    private ExpenseCategoryModel Model { get; set; } = default!;

    [CascadingParameter]
    public ExpenseCategoryEditModal EditModal { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-body d-flex flex-column gap-3");

        builder.OpenComponent<SytenexInputEnum<DamageType>>(2);
        builder.AddComponentParameter(3, "Label", "Skadetype");
        builder.AddComponentParameter(4, "Placeholder", "Vælg skadetype");
        builder.AddComponentParameter(5, "IsReadOnly", EditModal.ModalAction == ModalAction.Modify);
        builder.AddComponentParameter(6, "Value", Model.DamageType);
        // ValueChanged writes the picked value straight into the shared model. ValueExpression
        // identifies the bound field in the usual Blazor binding pattern.
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<DamageType>(this, value => { Model.DamageType = value; }));
        builder.AddComponentParameter(8, "ValueExpression", (Expression<Func<DamageType>>)(() => Model.DamageType));
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\r\n\r\n    ");

        builder.OpenComponent<SytenexInputText>(10);
        builder.AddComponentParameter(11, "Label", "Kategori");
        builder.AddComponentParameter(12, "IsReadOnly", EditModal.ModalAction == ModalAction.Modify);
        builder.AddComponentParameter(13, "Value", Model.ExpenseCategoryName);
        builder.AddComponentParameter(14, "ValueChanged", (EventCallback<string>?)EventCallback.Factory.Create<string>(this, value => { Model.ExpenseCategoryName = value; }));
        builder.AddComponentParameter(15, "ValueExpression", (Expression<Func<string>>)(() => Model.ExpenseCategoryName));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// OnInitializedAsync returns a completed task, so Model is set before BuildRenderTree first
    /// reads it. The modal's Category is read only once, here.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        Model = EditModal.Category;
        return base.OnInitializedAsync();
    }
}
