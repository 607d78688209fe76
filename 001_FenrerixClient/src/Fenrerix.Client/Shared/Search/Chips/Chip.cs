namespace Fenrerix.Client.Shared.Search.Chips;

/// <summary>
/// One search value shown as a removable chip above the search result.
/// </summary>
public class Chip
{
    public string Prefix { get; set; }
    public string Text { get; set; }
    public string Value { get; set; }
    public string QueryParameter { get; set; }
    public string IconClass { get; set; }
}
