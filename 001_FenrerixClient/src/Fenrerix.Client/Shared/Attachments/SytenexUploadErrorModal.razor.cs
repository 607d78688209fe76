/*
 * Renders a modal that lists rejected uploads, using the shared modal frame with a fixed header.
 * Each RejectedFiles entry becomes one list item showing the file name in bold and the reason in
 * red, and an Ok button sits below the list. Both the Ok button and the header's close button
 * close the modal through the same method, with no data attached.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Fenrerix.Client.Shared.Attachments;

/// <summary>
/// Lists the files SytenexDragDropFileUpload rejected, each with the reason.
/// </summary>
public class SytenexUploadErrorModal : ComponentBase
{
    /// <summary>
    /// File name → reason for the rejection.
    /// </summary>
    [Parameter]
    public IDictionary<string, string> RejectedFiles { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Supplied by Blazored.Modal when this component is shown as a modal, and needed to close it.
    /// </summary>
    [CascadingParameter]
    public BlazoredModalInstance ModalInstance { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SytenexModalBase>(0);
        builder.AddComponentParameter(1, "HeaderTitle", "Filer blev");
        builder.AddComponentParameter(2, "HeaderTitleBold", "ikke uploadet");
        builder.AddComponentParameter(3, "Close", EventCallback.Factory.Create(this, CloseAsync));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenElement(5, "div");
            body.AddAttribute(6, "class", "modal-body d-flex flex-column gap-3");
            // The intro line is static markup, shown even when the dictionary is empty, which
            // leaves the list with no items.
            body.AddMarkupContent(7, "<p class=\"mb-0\">Følgende filer kunne ikke uploades:</p>");
            body.OpenElement(8, "ul");
            body.AddAttribute(9, "class", "list-group");
            // Every item reuses sequence numbers 10 to 17, which Blazor allows because frames
            // repeated in a loop share their source positions. Items are listed in the
            // dictionary's enumeration order.
            foreach (var rejectedFile in RejectedFiles)
            {
                body.OpenElement(10, "li");
                body.AddAttribute(11, "class", "list-group-item d-flex flex-column");
                body.OpenElement(12, "span");
                body.AddAttribute(13, "class", "fw-bold break-word");
                body.AddContent(14, rejectedFile.Key);
                body.CloseElement();
                body.OpenElement(15, "span");
                body.AddAttribute(16, "class", "text-danger");
                body.AddContent(17, rejectedFile.Value);
                body.CloseElement();
                body.CloseElement();
            }
            body.CloseElement();
            body.CloseElement();

            body.OpenElement(18, "div");
            body.AddAttribute(19, "class", "modal-footer");
            body.OpenElement(20, "button");
            body.AddAttribute(21, "type", "button");
            body.AddAttribute(22, "class", "btn btn-primary");
            body.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            body.AddContent(24, "Ok");
            body.CloseElement();
            body.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The modal closes rather than cancels, so the caller sees an Ok result whichever button was
    /// pressed.
    /// </summary>
    private async Task CloseAsync()
    {
        await ModalInstance.CloseAsync();
    }
}
