/*
 * Renders one attachment as an img element whose alt text is its file name and whose source is an
 * attachments API URL built from its ids.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Models;

namespace Fenrerix.Client.Shared.Attachments;

public class SytenexAttachmentImage : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        __builder.OpenElement(0, "img");
        __builder.AddAttribute(1, "src", ImageSrc);
        __builder.AddAttribute(2, "alt", Attachment.FileName);
        __builder.AddAttribute(3, "b-d8i330m1dm");
        __builder.CloseElement();
    }
#pragma warning disable 1998

    [Parameter]
    [EditorRequired]
    public AttachmentModel Attachment { get; set; }
    
    /// <summary>
    /// Saved attachments are addressed by case file id and temporary ones by user id, which must
    /// have a value; both URLs end in card id, attachment id and a fixed true segment.
    /// </summary>
    private string ImageSrc 
        => !Attachment.IsTemporary 
            ? $"api/Attachments/{Attachment.CaseFileId}/{Attachment.CaseCardId}/{Attachment.AttachmentId}/true" 
            : $"api/Attachments/temp/{Attachment.UserId!.Value}/{Attachment.CaseCardId}/{Attachment.AttachmentId}/true";

#pragma warning restore 1998
}
