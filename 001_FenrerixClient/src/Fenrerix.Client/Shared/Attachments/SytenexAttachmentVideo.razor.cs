/*
 * Renders a video player for one attachment. OnParametersSetAsync builds the stream URL and
 * mimetype from the attachment and the injected configuration, and BuildRenderTree emits the video
 * element only when a URL exists.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Models;
using Fenrerix.Shared;

namespace Fenrerix.Client.Shared.Attachments;

public class SytenexAttachmentVideo : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public AttachmentModel Attachment { get; set; } = null!;

    [Inject]
    public AttachmentConfigurationInfo AttachmentConfigurationInfo { get; set; } = null!;

    private string? VideoSrc { get; set; }

    private string Type { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (VideoSrc != null)
        {
            builder.OpenElement(0, "video");
            builder.AddAttribute(1, "controls");
            // Keying on the URL makes Blazor replace the video element when the source changes, so
            // the new file loads instead of the old element's source being patched.
            builder.SetKey(VideoSrc);
            builder.OpenElement(2, "source");
            builder.AddAttribute(3, "src", VideoSrc);
            builder.AddAttribute(4, "type", Type);
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        // Temporary attachments are addressed by user id under the temp route, and saved ones by
        // case-file id.
        VideoSrc = Attachment.IsTemporary
            ? $"api/Attachments/temp/{Attachment.UserId}/{Attachment.CaseCardId!}/{Attachment.AttachmentId}/true"
            : $"api/Attachments/{Attachment.CaseFileId}/{Attachment.CaseCardId}/{Attachment.AttachmentId}/true";

        // Attachment.Extension must be a PermittedExtensions key here, since there is no fallback.
        // A QuickTime mimetype is then replaced by an empty string, so the source element does not
        // carry it.
        Type = AttachmentConfigurationInfo.PermittedExtensions[Attachment.Extension].Mimetype;
        if (Type == "video/quicktime")
        {
            Type = string.Empty;
        }

        StateHasChanged();
    }
}
