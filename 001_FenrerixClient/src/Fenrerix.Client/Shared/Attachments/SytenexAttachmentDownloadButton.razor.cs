/*
 * Renders a download anchor for an attachment, pointing at the temporary or the stored attachment
 * endpoint depending on IsTemporary, with an icon and a Danish label.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Models;

namespace Fenrerix.Client.Shared.Attachments;

/// <summary>
/// <see cref="AttachmentModel"/> wrapped in an &lt;a download&gt;-tag
/// </summary>
public class SytenexAttachmentDownloadButton : ComponentBase
{
    #region Parameters

    /// <summary>
    /// The <see cref="AttachmentModel"/> to display
    /// </summary>
    [Parameter, EditorRequired]
    public AttachmentModel Attachment { get; set; } = null!;

    #endregion
    
    #region Properties

    /// <summary>
    /// Uses the same URL scheme as the card's download link; temporary attachments need UserId set.
    /// </summary>
    private string DownloadUrl => Attachment.IsTemporary ? $"api/Attachments/temp/{Attachment.UserId!.Value}/{Attachment.CaseCardId}/{Attachment.AttachmentId}" : $"api/Attachments/{Attachment.CaseFileId}/{Attachment.CaseCardId}/{Attachment.AttachmentId}";

    #endregion

    #region Overrides

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "href", DownloadUrl);
        builder.AddAttribute(2, "download");
        // When the physical file is missing, the disabled class is appended while the href stays
        // in place.
        builder.AddAttribute(3, "class", "btn btn-primary " + (Attachment.PhysicalFileExists ? "" : "disabled"));
        builder.AddMarkupContent(4, "<i class=\"fa-duotone fa-download fa-xs\"></i> Hent fil");
        builder.CloseElement();
    }

    #endregion
}
