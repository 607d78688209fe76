/*
 * Shows a modal dialog for creating or viewing one expense category. It wraps a shared modal shell
 * around an EditForm whose fields come from ExpenseCategoryForm, which gets this component as a
 * cascading value. The list page opens it with the Category, Parent and ModalAction parameters. In
 * Create mode, a valid submit adds the category through the service, refreshes the parent list and
 * closes the modal. In Modify mode the save button is disabled, and SystemAdministrator users get
 * a delete panel that removes the category, refreshes the parent and closes. A failed add sets an
 * error flag, which renders a message under the footer buttons.
 */
using System;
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
public class ExpenseCategoryEditModal : ComponentBase
{
    private CustomValidator _customValidator = default!;
    /// <summary>
    /// Set when the add, refresh or close throws, and cleared at the start of each submit. While it
    /// is true, the render adds the error message after the button row inside the footer div.
    /// </summary>
    private bool _isInErrorState { get; set; }

    [Parameter]
    public ExpenseCategoryModel Category { get; set; } = default!;

    [CascadingParameter]
    public BlazoredModalInstance ModalInstance { get; set; } = default!;

    [Inject]
    private IExpenseCategoryService _expenseCategoryService { get; set; } = default!;

    [Parameter]
    public ExpenseCategoryListPage Parent { get; set; } = default!;

    [Parameter]
    public ModalAction ModalAction { get; set; }

    /// <summary>
    /// Header text chosen by mode. Create gives "Opret". Modify gives an empty string, so only the
    /// bold category name shows. Any other enum value throws during rendering.
    /// </summary>
    private string ModalActionName =>
        ModalAction switch
        {
            ModalAction.Create => "Opret",
            ModalAction.Modify => "",
            _ => throw new ArgumentOutOfRangeException()
        };

    /// <summary>
    /// Hand-written render tree. Each integer is a fixed sequence number that Blazor uses to match
    /// frames between renders, so each call site keeps its own constant number, unique within the
    /// method even across the if/else branches.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SytenexModalBase>(0);
        builder.AddComponentParameter(1, "HeaderTitle", ModalActionName);
        // A new category from the list page has a null name, so the bold header shows "kategori"
        // until a name is set.
        builder.AddComponentParameter(2, "HeaderTitleBold", Category.ExpenseCategoryName == null ? "kategori" : Category.ExpenseCategoryName);
        builder.AddComponentParameter(3, "Close", EventCallback.Factory.Create(this, Close));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(modalBuilder =>
        {
            modalBuilder.OpenComponent<EditForm>(5);
            modalBuilder.AddComponentParameter(6, "Model", Category);
            // EditForm invokes this only after validating the edit context for Category succeeds,
            // using the validators registered below. HandleValidSubmit therefore runs only on a
            // form that passed validation.
            modalBuilder.AddComponentParameter(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            modalBuilder.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<DataAnnotationsValidator>(9);
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(10, "\r\n        ");
                formBuilder.OpenComponent<CustomValidator>(11);
                // Stores the CustomValidator instance in _customValidator each time the form
                // content renders.
                formBuilder.AddComponentReferenceCapture(12, value => _customValidator = (CustomValidator)value);
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(13, "\r\n        ");
                // Cascades this modal so that ExpenseCategoryForm can read Category and
                // ModalAction without explicit parameters.
                formBuilder.OpenComponent<CascadingValue<ExpenseCategoryEditModal>>(14);
                formBuilder.AddComponentParameter(15, "Value", this);
                formBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(valueBuilder =>
                {
                    valueBuilder.OpenComponent<ExpenseCategoryForm>(17);
                    valueBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(18, "\r\n        ");
                formBuilder.OpenElement(19, "div");
                formBuilder.AddAttribute(20, "class", "modal-footer d-flex flex-column align-items-end");
                formBuilder.OpenElement(21, "div");
                // Create gets an enabled submit button and "Annuller". Modify gets a disabled
                // submit button and "Luk". Both secondary buttons call Close.
                if (ModalAction != ModalAction.Modify)
                {
                    formBuilder.AddMarkupContent(22, "<button type=\"submit\" class=\"btn btn-primary\">Gem</button>\r\n                    ");
                    formBuilder.OpenElement(23, "button");
                    formBuilder.AddAttribute(24, "type", "button");
                    formBuilder.AddAttribute(25, "class", "btn btn-secondary");
                    formBuilder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                    formBuilder.AddContent(27, "Annuller");
                    formBuilder.CloseElement();
                }
                else
                {
                    formBuilder.AddMarkupContent(28, "<button type=\"submit\" class=\"btn btn-primary\" disabled=\"disabled\">Gem</button>\r\n                    ");
                    formBuilder.OpenElement(29, "button");
                    formBuilder.AddAttribute(30, "type", "button");
                    formBuilder.AddAttribute(31, "class", "btn btn-secondary");
                    formBuilder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                    formBuilder.AddContent(33, "Luk");
                    formBuilder.CloseElement();
                }
                formBuilder.CloseElement();
                if (_isInErrorState)
                {
                    formBuilder.AddMarkupContent(34, "<div class=\"text-danger\">Operationen fejlede. Er du evt. kommet til at oprette samme kategori to gange?</div>");
                }
                formBuilder.CloseElement();
            }));
            modalBuilder.CloseComponent();
            // The delete panel renders only for existing categories. AuthorizeView shows its child
            // content only to users in the SystemAdministrator role.
            if (ModalAction == ModalAction.Modify)
            {
                modalBuilder.OpenComponent<AuthorizeView>(35);
                modalBuilder.AddComponentParameter(36, "Roles", "SystemAdministrator");
                modalBuilder.AddAttribute(37, "ChildContent", (RenderFragment<AuthenticationState>)(authState => authBuilder =>
                {
                    authBuilder.OpenComponent<SytenexConfirmDeletePanel>(38);
                    authBuilder.AddComponentParameter(39, "class", "modal-footer");
                    authBuilder.AddComponentParameter(40, "ButtonText", "Slet denne kategori");
                    authBuilder.AddComponentParameter(41, "WarningText", "Hvis du sletter denne kategori, vil der ikke kunne laves nye skadesopgørelseslinjer med denne kategori. Dette gælder også for eksisterende skadesopgørelser. Sletningen vil ikke påvirke eksisterende skadesopgørelseslinjer.");
                    authBuilder.AddComponentParameter(42, "Clicked", EventCallback.Factory.Create(this, DeleteLossEventAsync));
                    authBuilder.CloseComponent();
                }));
                modalBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Requests closing through the cascaded modal instance without awaiting the returned task, so
    /// the caller continues at once.
    /// </summary>
    private void Close()
    {
        ModalInstance.CloseAsync();
    }

    /// <summary>
    /// Clears any earlier error, then in Create mode runs the add through TryOrError. Any other
    /// mode throws ArgumentOutOfRangeException.
    /// </summary>
    private async Task HandleValidSubmit()
    {
        _isInErrorState = false;

        if (ModalAction == ModalAction.Create)
        {
            await TryOrError(async () => await _expenseCategoryService.Add(Category));
        }
        else
        {
            throw new ArgumentOutOfRangeException();
        }

        // Runs the operation, then refreshes the parent list, then closes. An exception in any of
        // these steps sets the error flag instead and leaves the modal open.
        async Task<bool> TryOrError(Func<Task> operation)
        {
            try
            {
                await operation();
                await Parent.RefreshState();
                Close();
                return true;
            }
            catch (Exception)
            {
                // The submit handler is an EventCallback created on this component, so Blazor
                // re-renders the component after it completes, and the error message appears.
                _isInErrorState = true;
                return false;
            }
        }
    }

    /// <summary>
    /// Deletes the category, then refreshes the parent before closing so the list no longer shows
    /// it. Unlike the submit path, exceptions are not caught here.
    /// </summary>
    private async Task DeleteLossEventAsync()
    {
        await _expenseCategoryService.Delete(Category);
        await Parent.RefreshState();
        Close();
    }
}
