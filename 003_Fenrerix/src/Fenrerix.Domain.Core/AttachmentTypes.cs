// These two enums belong to the project Fenrerix.Domain.Core (the client names them as Fenrerix.Domain.Core.ThumbnailType);
// they sit here only until they are moved to 002_FenrerixDomain/Fenrerix.Domain.Core/, unchanged.
namespace Fenrerix.Domain.Core;

/// <summary>How an attachment's thumbnail is drawn: the image itself, or an icon for its kind of file.</summary>
public enum ThumbnailType
{
    Other,
    Image,
    Video,
    Pdf,
    Word,
    Excel,
}

/// <summary>How an attachment is shown when opened.</summary>
public enum DisplayType
{
    Icon,
    Image,
    Video,
}
