/*
 * Shows an attachment as a large icon that links to the file in a new tab. The icon class comes
 * from AttachmentHelper.GetIcon, fed with the ThumbnailType configured for the attachment's
 * extension. A screen-reader-only span carries the file name as the link text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Client.Shared.Attachments;

/// <summary>
/// Displays <see cref="AttachmentModel"/> as an icon, using <see cref="AttachmentHelper.GetIcon"/>
/// </summary>
public class SytenexAttachmentIcon : ComponentBase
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
    /// PermittedExtensions is indexed by Extension on each render, so the extension must be
    /// configured there.
    /// </summary>
    private ThumbnailType ThumbnailType => AttachmentConfigurationInfo.PermittedExtensions[Attachment.Extension].ThumbnailType;
    
    /// <summary>
    /// Uses the same paths as the download URL plus a trailing true segment; temporary attachments
    /// need UserId.
    /// </summary>
    private string ImageSrc => Attachment.IsTemporary ? $"api/Attachments/temp/{Attachment.UserId!.Value}/{Attachment.CaseCardId}/{Attachment.AttachmentId}/true" : $"api/Attachments/{Attachment.CaseFileId}/{Attachment.CaseCardId}/{Attachment.AttachmentId}/true";
    
    private string ScreenReaderString => "Link til " + Attachment.FileName + Attachment.Extension;

    #endregion

    #region Overrides

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", " icon-background-color d-flex justify-content-center p-5 flex-fill");

        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "href", ImageSrc);
        builder.AddAttribute(4, "class", "align-self-center");
        builder.AddAttribute(5, "target", "_blank");

        // The sr-only span gives the link accessible text, since its visible content is only an
        // icon.
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "sr-only");
        builder.AddContent(8, ScreenReaderString);
        builder.CloseElement();
        builder.AddMarkupContent(9, "\n");

        builder.OpenElement(10, "i");
        builder.AddAttribute(11, "class", $"fa-light {AttachmentHelper.GetIcon(ThumbnailType)} fa-10x ");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    #endregion
}
