/*
 * Shows a modal dialog, built by hand with RenderTreeBuilder, that hosts an edit form for an
 * operation announcement model. The form validates with data annotations and cascades this
 * component down to a nested OperationAnnouncementForm. On a valid submit it calls the service's
 * add or modify method, chosen by ModalAction, and then closes the Blazored modal instance. In
 * Modify mode it also renders a delete panel whose callback deletes by Id and closes the modal.
 * The header title throws for any ModalAction other than Create or Modify, so the caller must pass
 * one of those two.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Models;
using Blazored.Modal;

namespace Fenrerix.Client.Pages.AdminPages;

[Layout(typeof(AdminLayout))]
public class OperationAnnouncementModal : ComponentBase
{
    /// <summary>
    /// Each builder call has its own fixed sequence number. Blazor's diffing matches render output
    /// by these numbers, so any new call needs a fresh unique number that stays stable across
    /// renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SytenexModalBase>(0);
        // ModalActionName is read on every render, so an unsupported ModalAction throws during
        // rendering.
        builder.AddComponentParameter(1, "HeaderTitle", ModalActionName);
        builder.AddComponentParameter(2, "HeaderTitleBold", "driftsmeddelelse");
        builder.AddComponentParameter(3, "Close", EventCallback.Factory.Create(this, Close));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(modalBuilder =>
        {
            modalBuilder.OpenComponent<EditForm>(5);
            modalBuilder.AddComponentParameter(6, "Model", OperationAnnouncement);
            modalBuilder.AddComponentParameter(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // The EditContext argument is not used here, and the nested form component receives
            // nothing but the cascaded value.
            modalBuilder.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<DataAnnotationsValidator>(9);
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(10, "\r\n\r\n        ");

                // Cascading this instance lets OperationAnnouncementForm take the modal component
                // as a cascading parameter instead of as explicit parameters.
                formBuilder.OpenComponent<CascadingValue<OperationAnnouncementModal>>(11);
                formBuilder.AddComponentParameter(12, "Value", this);
                formBuilder.AddComponentParameter(13, "ChildContent", (RenderFragment)(valueBuilder =>
                {
                    valueBuilder.OpenComponent<OperationAnnouncementForm>(14);
                    valueBuilder.CloseComponent();
                }));
                formBuilder.CloseComponent();

                formBuilder.AddMarkupContent(15, "\r\n        \r\n        ");
                formBuilder.OpenElement(16, "div");
                formBuilder.AddAttribute(17, "class", "modal-footer d-flex flex-column align-items-end");
                formBuilder.OpenElement(18, "div");
                // Both branches render the same submit button and a secondary close button, and
                // only that button's label differs. Each branch keeps its own sequence numbers
                // because they are separate source positions.
                if (ModalAction != ModalAction.Modify)
                {
                    formBuilder.AddMarkupContent(19, "<button type=\"submit\" class=\"btn btn-primary\">Gem</button>\r\n                    ");
                    formBuilder.OpenElement(20, "button");
                    formBuilder.AddAttribute(21, "type", "button");
                    formBuilder.AddAttribute(22, "class", "btn btn-secondary");
                    formBuilder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                    formBuilder.AddContent(24, "Annuller");
                    formBuilder.CloseElement();
                }
                else
                {
                    formBuilder.AddMarkupContent(25, "<button type=\"submit\" class=\"btn btn-primary\">Gem</button>\r\n                    ");
                    formBuilder.OpenElement(26, "button");
                    formBuilder.AddAttribute(27, "type", "button");
                    formBuilder.AddAttribute(28, "class", "btn btn-secondary");
                    formBuilder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                    formBuilder.AddContent(30, "Luk");
                    formBuilder.CloseElement();
                }
                formBuilder.CloseElement();
                formBuilder.CloseElement();
            }));
            modalBuilder.CloseComponent();

            // The panel is added after the EditForm closes, so it sits outside the form element.
            if (ModalAction == ModalAction.Modify)
            {
                modalBuilder.OpenComponent<SytenexConfirmDeletePanel>(31);
                modalBuilder.AddComponentParameter(32, "class", "modal-footer");
                modalBuilder.AddComponentParameter(33, "ButtonText", "Slet driftsmeddelelse");
                modalBuilder.AddComponentParameter(34, "WarningText", "Vil du slette denne driftsmeddelelse?");
                modalBuilder.AddComponentParameter(35, "Clicked", EventCallback.Factory.Create(this, DeleteOperationAnnouncementAsync));
                modalBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void Close()
    {
        // Closing goes through the cascaded modal instance. The returned task is not awaited, so
        // this method returns immediately.
        ModalInstance.CloseAsync();
    }

    private async Task HandleValidSubmit()
    {
        // With a null model nothing is saved, but the modal still closes below.
        if (OperationAnnouncement != null)
        {
            switch (ModalAction)
            {
                case ModalAction.Create:
                     await OperationAnnouncementService.AddAsync(OperationAnnouncement);
                    break;
                case ModalAction.Modify:
                    await OperationAnnouncementService.ModifyAsync(OperationAnnouncement);
                    break;
                // An unsupported action throws here, before Close runs, so the modal stays open.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        Close();
    }

    private async Task DeleteOperationAnnouncementAsync()
    {
        if (OperationAnnouncement != null)
        {
            // A model without an Id is not sent for deletion, but the modal closes anyway.
            if (OperationAnnouncement.Id.HasValue)
            {
                await OperationAnnouncementService.DeleteAsync(OperationAnnouncement.Id.Value);
            }
        }
        Close();
    }

    [Inject] private IOperationAnnouncementService OperationAnnouncementService { get; set; }
    /// <summary>
    /// The form edits this instance, and the same object is then handed to the service on submit.
    /// </summary>
    [Parameter] public OperationAnnouncementModel OperationAnnouncement { get; set; }
    [CascadingParameter] public BlazoredModalInstance ModalInstance { get; set; }
    /// <summary>
    /// Drives the header title, the secondary button label, whether the delete panel appears, and
    /// which service call submit makes.
    /// </summary>
    [Parameter] public ModalAction ModalAction { get; set; }

    private string ModalActionName
    {
        get
        {
            return ModalAction switch
            {
                ModalAction.Create => "Opret",
                ModalAction.Modify => "Redigér",
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }

    /// <summary>
    /// Only defers to the base implementation. No data is loaded at initialization.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

}
