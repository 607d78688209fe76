/*
 * Chooses how to render an attachment in full view from the DisplayType configured for its
 * extension in AttachmentConfigurationInfo.PermittedExtensions. Images render through
 * SytenexAttachmentImage only when the physical file exists; otherwise a placeholder icon and a
 * message are shown. Video and icon types delegate to their own components, which receive the same
 * attachment. Any other DisplayType leaves the wrapping div empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Client.Shared.Attachments;

/// <summary>
/// Displays an <see cref="AttachmentModel"/> based on which <see cref="DisplayType"/> is registered for its <see cref="AttachmentModel.Extension"/>.
/// </summary>
public class SytenexAttachmentDisplay : ComponentBase
{
    #region Parameters

    /// <summary>
    /// The <see cref="AttachmentModel"/> to display
    /// </summary>
    [Parameter, EditorRequired]
    public AttachmentModel Attachment { get; set; } = null!;
    
    #endregion

    #region Properties

    [Inject]
    public AttachmentConfigurationInfo AttachmentConfigurationInfo { get; set; } = null!;

    /// <summary>
    /// This is looked up from the extension on every access, so the attachment's Extension must be
    /// a key of PermittedExtensions.
    /// </summary>
    private DisplayType DisplayType => AttachmentConfigurationInfo.PermittedExtensions[Attachment.Extension].DisplayType;

    #endregion

    #region Overrides

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "outer-div d-flex justify-content-center align-self-center");

        if (DisplayType == DisplayType.Image)
        {
            // Only images check PhysicalFileExists here; the video and icon components get the
            // attachment as it is.
            if (Attachment.PhysicalFileExists)
            {
                builder.OpenComponent<SytenexAttachmentImage>(2);
                builder.AddComponentParameter(3, "Attachment", Attachment);
                builder.CloseComponent();
            }
            else
            {
                builder.AddMarkupContent(4, "<i class=\"fa-light fa-file-slash fa-10x align-self-center\"></i>");
                builder.AddMarkupContent(5, "<div class=\"\">Bilaget er desværre ikke tilgængeligt</div>");
            }
        }
        else if (DisplayType == DisplayType.Video)
        {
            builder.OpenComponent<SytenexAttachmentVideo>(6);
            builder.AddComponentParameter(7, "Attachment", Attachment);
            builder.CloseComponent();
        }
        else if (DisplayType == DisplayType.Icon)
        {
            builder.OpenComponent<SytenexAttachmentIcon>(8);
            builder.AddComponentParameter(9, "Attachment", Attachment);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    #endregion
}
