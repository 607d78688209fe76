using Fenrerix.Domain.Core;

namespace Fenrerix.Shared;

/// <summary>The file types an attachment may have, keyed by lower-case extension with its dot (".jpg"), and the largest size allowed.</summary>
public class AttachmentConfigurationInfo
{
    public Dictionary<string, ExtensionInfo> PermittedExtensions { get; set; } = new();

    /// <summary>In bytes.</summary>
    public long MaxAllowedSize { get; set; }

    public class ExtensionInfo
    {
        public string? Mimetype { get; set; }
        public ThumbnailType ThumbnailType { get; set; }
        public DisplayType DisplayType { get; set; }
    }
}
