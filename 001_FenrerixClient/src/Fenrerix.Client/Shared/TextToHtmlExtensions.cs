using System.Net;

namespace Fenrerix.Client.Shared;

public static class TextToHtmlExtensions
{
    /// <summary>
    /// The text as HTML: encoded, with its line breaks kept.
    /// </summary>
    public static string GenerateHtmlString(this string? text)
        => WebUtility.HtmlEncode(text ?? string.Empty).ReplaceLineEndings("<br />");
}
