/*
 * Holds a pagination link's target page, label and clickability; only Active can change later.
 */
namespace Fenrerix.Client.Shared.Search;

public class PageLink(int page, bool enabled, string text)
{
    public int Page { get; } = page;
    public bool Enabled { get; } = enabled;
    public string Text { get; } = text;
    public bool Active { get; set; }
}
