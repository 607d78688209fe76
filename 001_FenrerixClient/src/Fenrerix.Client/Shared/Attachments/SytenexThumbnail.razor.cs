/*
 * Renders an attachment preview. Image types get an img that points at the server thumbnail route,
 * and all other types get a Font Awesome icon chosen by AttachmentHelper.GetIcon for the thumbnail
 * type.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Client.Shared.Attachments;

public class SytenexThumbnail : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public AttachmentModel Attachment { get; set; } = null!;

    [Inject]
    public AttachmentConfigurationInfo AttachmentConfigurationInfo { get; set; } = null!;

    /// <summary>
    /// Extensions missing from the configuration fall back to Other, so an unknown file still
    /// renders an icon.
    /// </summary>
    private Domain.Core.ThumbnailType ThumbnailType =>
        AttachmentConfigurationInfo.PermittedExtensions.TryGetValue(Attachment.Extension, out var extension)
            ? extension.ThumbnailType
            : Domain.Core.ThumbnailType.Other;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (ThumbnailType == Domain.Core.ThumbnailType.Image)
        {
            // Temporary attachments use the temp thumbnail route keyed by user id. Saved ones
            // place thumbnail after the attachment id under the case-file route.
            if (Attachment.IsTemporary)
            {
                builder.OpenElement(0, "img");
                builder.AddAttribute(1, "src",
                    $"api/Attachments/thumbnail/temp/{Attachment.UserId}/{Attachment.CaseCardId}/{Attachment.AttachmentId}");
                builder.AddAttribute(2, "alt", Attachment.FileName);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(3, "img");
                builder.AddAttribute(4, "src",
                    $"api/Attachments/{Attachment.CaseFileId}/{Attachment.CaseCardId}/{Attachment.AttachmentId}/thumbnail");
                builder.AddAttribute(5, "alt", Attachment.FileName);
                builder.CloseElement();
            }

            // Returning here keeps the icon markup out of image previews. The icon branch uses its
            // own sequence numbers.
            return;
        }

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "thumbnail icon-background-color d-flex justify-content-center ");
        builder.OpenElement(8, "i");
        builder.AddAttribute(9, "class", "fa-light " + AttachmentHelper.GetIcon(ThumbnailType) + " fa-3x align-self-center ");
        builder.CloseElement();
        builder.CloseElement();
    }
}
