/*
 * Shows a modal for one attachment picked from a list by index. It offers previous and next
 * buttons, file name and description inputs, and buttons to save, delete, download or close.
 * OnParametersSetAsync and the two navigation methods each pick _attachment as
 * Attachments[AttachmentNumber] and build a new EditContext over it, which the form binds to.
 * Saving and deleting call the attachment service, using the temporary or the regular call
 * according to IsTemporary. They then close the modal with an Ok result carrying the attachment,
 * while the close buttons return Cancel. ModifyEnabled makes the inputs editable and chooses which
 * footer buttons appear.
 */
using System.Linq.Expressions;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Services;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Client.Shared.Attachments;

public class SytenexAttachmentModal : ComponentBase
{
    #pragma warning disable 1998
    /// <summary>
    /// The integer passed with each builder call marks that frame's position for render diffing, so
    /// each value must stay unique and fixed within this method.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "modal");
        __builder.AddAttribute(2, "b-coga3cf8pc");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "modal-content rounded-0 p-1 modal-dialog");
        __builder.AddAttribute(5, "b-coga3cf8pc");
        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "modal-header");
        __builder.AddAttribute(8, "b-coga3cf8pc");
        __builder.OpenElement(9, "h5");
        __builder.AddAttribute(10, "class", "modal-title text-truncate fw-bold");
        __builder.AddAttribute(11, "b-coga3cf8pc");
        // The title reads _attachment.FileName, so a name typed into the file name input shows
        // here after the next render.
        __builder.AddContent(12, _attachment.FileName);
        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\r\n            ");
        __builder.OpenElement(14, "button");
        __builder.AddAttribute(15, "type", "button");
        __builder.AddAttribute(16, "class", "btn-close");
        __builder.AddAttribute<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(17, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new global::System.Func<Task>(CloseModalAsync)));
        __builder.AddAttribute(18, "aria-label", "Luk");
        __builder.AddAttribute(19, "b-coga3cf8pc");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(20, "\r\n        ");
        __builder.OpenComponent<EditForm>(21);
        // The form is handed Context rather than a model, so each time Context is replaced the
        // form and its validation switch to the newly selected attachment.
        __builder.AddComponentParameter(22, "EditContext", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.Forms.EditContext>(Context));
        // OnValidSubmit fires only when validation of the EditContext reports no errors, so
        // HandleValidSubmitAsync never runs on an invalid form.
        __builder.AddComponentParameter(23, "OnValidSubmit", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Microsoft.AspNetCore.Components.Forms.EditContext>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Forms.EditContext>((object)this, new global::System.Func<global::Microsoft.AspNetCore.Components.Forms.EditContext, Task>(HandleValidSubmitAsync))));
        __builder.AddAttribute(24, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.Forms.EditContext>)((context) => (__builder2) => {
            // Checks _attachment against whatever data annotation attributes its properties carry,
            // on submit and whenever a field is reported as changed.
            __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.DataAnnotationsValidator>(25);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(26, "\r\n\r\n            ");
            __builder2.OpenElement(27, "div");
            __builder2.AddAttribute(28, "class", "modal-body d-flex flex-column gap-3");
            __builder2.AddAttribute(29, "b-coga3cf8pc");
            __builder2.OpenElement(30, "div");
            __builder2.AddAttribute(31, "class", "d-flex flex-row");
            __builder2.AddAttribute(32, "b-coga3cf8pc");
            // The previous button is left out at index 0, so PreviousAttachment can only be
            // reached when there is an earlier entry.
            if (AttachmentNumber != 0) {
            __builder2.OpenElement(33, "button");
            __builder2.AddAttribute(34, "class", "carousel-control-prev");
            __builder2.AddAttribute(35, "type", "button");
            __builder2.AddAttribute(36, "aria-label", "forrige fil");
            __builder2.AddAttribute<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(37, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new global::System.Action(PreviousAttachment)));
            __builder2.AddAttribute(38, "b-coga3cf8pc");
            __builder2.AddMarkupContent(39, "<span class=\"control-button d-flex align-items-center justify-content-center\" b-coga3cf8pc><i class=\"fas fa-angle-left fa-2x icons\" b-coga3cf8pc></i></span>");
            __builder2.CloseElement();
            }
            __builder2.OpenElement(40, "div");
            __builder2.AddAttribute(41, "class", "d-flex flex-column gap-2 body");
            __builder2.AddAttribute(42, "b-coga3cf8pc");
            __builder2.OpenComponent<SytenexAttachmentDisplay>(43);
            __builder2.AddComponentParameter(44, "Attachment", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Fenrerix.Models.AttachmentModel>(_attachment));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(45, "\r\n                        ");
            __builder2.OpenElement(46, "div");
            __builder2.AddAttribute(47, "class", "d-flex flex-row gap-2 col-12");
            __builder2.AddAttribute(48, "b-coga3cf8pc");
            __builder2.OpenComponent<SytenexInputText>(49);
            __builder2.AddComponentParameter(50, "class", "col-6");
            __builder2.AddComponentParameter(51, "Label", "Filnavn");
            // Both inputs become read-only when ModifyEnabled is false, which matches the footer
            // that then offers no save button.
            __builder2.AddComponentParameter(52, "IsReadOnly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!ModifyEnabled));
            __builder2.AddComponentParameter(53, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(_attachment.FileName));
            // Typed values are written straight onto the current _attachment, which is the object
            // that HandleValidSubmitAsync later sends to the service.
            __builder2.AddComponentParameter(54, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>?>(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _attachment.FileName = __value, _attachment.FileName)));
            __builder2.AddComponentParameter(55, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => _attachment.FileName));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(56, "\r\n                            ");
            __builder2.OpenComponent<SytenexInputText>(57);
            __builder2.AddComponentParameter(58, "class", "col-6");
            __builder2.AddComponentParameter(59, "Label", "Beskrivelse");
            __builder2.AddComponentParameter(60, "IsReadOnly", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!ModifyEnabled));
            __builder2.AddComponentParameter(61, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(_attachment.Description));
            __builder2.AddComponentParameter(62, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>?>(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _attachment.Description = __value, _attachment.Description)));
            __builder2.AddComponentParameter(63, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<global::System.Func<string>>>(() => _attachment.Description));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.CloseElement();
            // The next button needs a list and an index below the last one; with three attachments
            // it shows at indices 0 and 1 and is hidden at 2.
            if (this.Attachments != null && AttachmentNumber != (this.Attachments.Count - 1)) {
            __builder2.OpenElement(64, "button");
            __builder2.AddAttribute(65, "class", "carousel-control-next");
            __builder2.AddAttribute(66, "type", "button");
            __builder2.AddAttribute(67, "aria-label", "næste fil");
            __builder2.AddAttribute<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(68, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new global::System.Action(NextAttachment)));
            __builder2.AddAttribute(69, "b-coga3cf8pc");
            __builder2.AddMarkupContent(70, "<span class=\"control-button d-flex align-items-center justify-content-center\" b-coga3cf8pc><i class=\"fas fa-angle-right fa-2x icons\" b-coga3cf8pc></i></span>");
            __builder2.CloseElement();
            }
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(71, "\r\n            ");
            __builder2.OpenElement(72, "div");
            __builder2.AddAttribute(73, "class", "modal-footer");
            __builder2.AddAttribute(74, "b-coga3cf8pc");
            // With modification allowed the footer holds delete, download, save and cancel;
            // otherwise only download and close.
            if (ModifyEnabled) {
            __builder2.OpenElement(75, "div");
            __builder2.AddAttribute(76, "class", "justify-start");
            __builder2.AddAttribute(77, "b-coga3cf8pc");
            __builder2.OpenElement(78, "button");
            __builder2.AddAttribute(79, "type", "button");
            // DisableSubmit greys out both delete and save, while cancel and close stay usable.
            __builder2.AddAttribute(80, "disabled", DisableSubmit);
            __builder2.AddAttribute(81, "class", "btn btn-secondary");
            // Delete is a plain button rather than a submit, so it runs without validating the
            // form.
            __builder2.AddAttribute<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(82, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new global::System.Func<Task>(OnDeleteClickedAsync)));
            __builder2.AddAttribute(83, "b-coga3cf8pc");
            __builder2.AddMarkupContent(84, "<i class=\"fa-duotone fa-trash-can fa-xs\" b-coga3cf8pc></i> Slet fil");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(85, "\r\n                        ");
            __builder2.OpenComponent<SytenexAttachmentDownloadButton>(86);
            __builder2.AddComponentParameter(87, "Attachment", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Fenrerix.Models.AttachmentModel>(_attachment));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(88, "\r\n                    ");
            __builder2.OpenElement(89, "button");
            // As a submit button inside the EditForm, this triggers validation and then
            // HandleValidSubmitAsync if the form is valid.
            __builder2.AddAttribute(90, "type", "submit");
            __builder2.AddAttribute(91, "disabled", DisableSubmit);
            __builder2.AddAttribute(92, "class", "btn btn-primary");
            __builder2.AddAttribute(93, "b-coga3cf8pc");
            __builder2.AddContent(94, "Gem");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(95, "\r\n                    ");
            __builder2.OpenElement(96, "button");
            __builder2.AddAttribute(97, "type", "button");
            __builder2.AddAttribute(98, "class", "btn btn-secondary");
            __builder2.AddAttribute<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(99, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new global::System.Func<Task>(CloseModalAsync)));
            __builder2.AddAttribute(100, "b-coga3cf8pc");
            __builder2.AddContent(101, "Annuller");
            __builder2.CloseElement();
            } else {
            __builder2.OpenComponent<SytenexAttachmentDownloadButton>(102);
            __builder2.AddComponentParameter(103, "Attachment", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Fenrerix.Models.AttachmentModel>(_attachment));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(104, "\r\n                    ");
            __builder2.OpenElement(105, "button");
            __builder2.AddAttribute(106, "type", "button");
            __builder2.AddAttribute(107, "class", "btn btn-secondary");
            __builder2.AddAttribute<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(108, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, new global::System.Func<Task>(CloseModalAsync)));
            __builder2.AddAttribute(109, "b-coga3cf8pc");
            __builder2.AddContent(110, "Luk");
            __builder2.CloseElement();
            }
            __builder2.CloseElement();
        }
        ));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }
    #pragma warning restore 1998
    
    /// <summary>
    /// When no list is given, the modal shows the empty model that _attachment starts with and
    /// offers no navigation forward.
    /// </summary>
    [Parameter]
    public IList<AttachmentModel> Attachments { get; set; }

    /// <summary>
    /// Zero-based index into Attachments. The navigation methods change it in place, and
    /// OnParametersSetAsync reads it again whenever parameters are set.
    /// </summary>
    [Parameter]
    public int AttachmentNumber { get; set; }
    
    [Parameter]
    public bool DisableSubmit { get; set; }

    [Parameter] 
    public bool ModifyEnabled { get; set; }

    [Inject]
    public AttachmentConfigurationInfo AttachmentConfigurationInfo { get; set; }

    [Inject]
    private IAttachmentService _attachmentService { get; set; }

    /// <summary>
    /// Supplied by the surrounding Blazored modal. Each path that closes the dialog goes through
    /// it.
    /// </summary>
    [CascadingParameter]
    public BlazoredModalInstance ModalInstance { get; set; }

    /// <summary>
    /// Rebuilt whenever _attachment changes, so change tracking and validation messages never carry
    /// over from another attachment.
    /// </summary>
    public EditContext Context { get; set; }

    /// <summary>
    /// Starts as an empty model so rendering has an object to read before, or without, a list.
    /// </summary>
    private AttachmentModel _attachment { get; set; } = new();

    #pragma warning disable 1998
    /// <summary>
    /// Runs each time parameters are set. A new set of parameters from the parent therefore
    /// reselects Attachments[AttachmentNumber] and starts a fresh EditContext, and any index the
    /// user reached by navigating is replaced.
    /// </summary>
    protected override async Task OnParametersSetAsync() {
        if (Attachments != null)
        {
            // AttachmentNumber must lie between 0 and Count - 1, or the list indexer throws.
            _attachment = Attachments[AttachmentNumber];
        }

        Context = new EditContext(_attachment);
        await base.OnParametersSetAsync();
    }
    #pragma warning restore 1998

    /// <summary>
    /// A Cancel result tells the caller that nothing was saved or deleted.
    /// </summary>
    private async Task CloseModalAsync()
    {
        await ModalInstance.CloseAsync(ModalResult.Cancel());
    }

    /// <summary>
    /// Temporary attachments are sent by user id, which must have a value, and saved ones by case
    /// file id. The modal closes only after the awaited call returns, so an exception from the
    /// service leaves it open.
    /// </summary>
    private async Task HandleValidSubmitAsync(EditContext arg)
    {
        if (_attachment.IsTemporary)
        {
            await _attachmentService.ModifyTemporaryAsync(_attachment.UserId!.Value, _attachment.CaseCardId, _attachment);
        }
        else
        {
            await _attachmentService.ModifyAsync(_attachment.CaseFileId, _attachment.CaseCardId, _attachment);
        }

        // The result carries the edited attachment so the caller can react to the saved values.
        await ModalInstance.CloseAsync(ModalResult.Ok(_attachment));
    }

    /// <summary>
    /// Uses the same temporary-or-saved split as saving, passing only the ids, and then closes with
    /// Ok carrying the attachment that was removed.
    /// </summary>
    private async Task OnDeleteClickedAsync()
    {
        if (_attachment.IsTemporary)
        {
            await _attachmentService.DeleteTemporaryAsync(_attachment.UserId!.Value, _attachment.CaseCardId, _attachment.AttachmentId);
        }
        else
        {
            await _attachmentService.DeleteAsync(_attachment.CaseFileId, _attachment.CaseCardId, _attachment.AttachmentId);
        }
        
        await ModalInstance.CloseAsync(ModalResult.Ok(_attachment));
    }

    /// <summary>
    /// For each name, tells Context that the field changed, which makes validators listening on
    /// Context re-check it. Each name must be a property of _attachment, and Context must already
    /// exist, which is the case only after OnParametersSetAsync has run.
    /// </summary>
    public void UpdateModal(string[] fields)
    {
        foreach (var field in fields)
        {
            var fieldIdentifier = Context.Field(field);
            Context.NotifyFieldChanged(fieldIdentifier);
        }
    }

    /// <summary>
    /// Reached only through the button that is hidden at index 0. It steps back one place, rebinds
    /// the form to that attachment and requests a re-render.
    /// </summary>
    private void PreviousAttachment()
    {
        AttachmentNumber -= 1;
        _attachment = Attachments[AttachmentNumber];
        Context = new EditContext(_attachment);
        StateHasChanged();
    }
    
    /// <summary>
    /// Reached only while the index is below Count - 1. It moves one place forward; with Count 3
    /// and index 1 the index becomes 2, after which the next button disappears.
    /// </summary>
    private void NextAttachment()
    {
        AttachmentNumber += 1;
        _attachment = Attachments[AttachmentNumber];
        Context = new EditContext(_attachment);
        StateHasChanged();
    }
    
}
