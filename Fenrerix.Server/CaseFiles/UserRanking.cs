namespace Fenrerix.Server.CaseFiles;

/// <summary>
/// How well a name matches what was typed in the live search: the higher, the better; 0 is no match.
/// </summary>
public static class UserRanking
{
    public const int Exact = 100;
    public const int Start = 80;
    public const int WordStarts = 60;
    public const int Contains = 40;

    public static int Rank(string? name, string term)
    {
        var words = Words(term);
        if (string.IsNullOrWhiteSpace(name) || words.Length == 0)
            return 0;
        var nameWords = Words(name);
        var typed = string.Join(' ', words);
        var whole = string.Join(' ', nameWords);
        if (whole == typed)
            return Exact;
        if (whole.StartsWith(typed))
            return Start;
        if (words.All(word => nameWords.Any(x => x.StartsWith(word))))
            return WordStarts;
        return whole.Contains(typed) ? Contains : 0;
    }

    private static string[] Words(string text)
        => text.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
}
