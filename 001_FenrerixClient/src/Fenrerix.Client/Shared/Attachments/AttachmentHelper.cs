/*
 * Maps a ThumbnailType to a Font Awesome icon class. Video, PDF, Word and Excel get their own
 * icons, and any other value falls back to the generic file icon.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared.Attachments;

public static class AttachmentHelper
{
    public static string GetIcon(ThumbnailType thumbnailType)
    {
        return thumbnailType switch
        {
            ThumbnailType.Video => "fa-clapperboard-play",
            ThumbnailType.Pdf => "fa-file-pdf",
            ThumbnailType.Word => "fa-file-word",
            ThumbnailType.Excel => "fa-file-excel",
            _ => "fa-file"
        };
    }
}
