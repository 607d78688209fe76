using System.Text;
using System.Text.RegularExpressions;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Server.Data;

namespace Fenrerix.Server.Letters;

/// <summary>
/// The letter templates shipped with the server as plain text (Letters/Templates/{TemplateType}.txt, format in the
/// README there), seeded into the LetterTemplate table, and filled with values.
/// </summary>
public static partial class LetterTemplates
{
    public static string Folder => Path.Combine(AppContext.BaseDirectory, "Letters", "Templates");

    /// <summary>The shipped templates, by type.</summary>
    public static IEnumerable<LetterTemplate> Shipped()
    {
        if (!Directory.Exists(Folder))
            yield break;
        foreach (var file in Directory.GetFiles(Folder, "*.txt").Order())
            if (Enum.TryParse<TemplateType>(Path.GetFileNameWithoutExtension(file), out var type))
                yield return new LetterTemplate { TemplateType = type, Template = File.ReadAllText(file, Encoding.UTF8) };
    }

    /// <summary>Adds the shipped templates the table does not have yet; answers whether it added any.</summary>
    public static bool Seed(FenrerixDbContext db)
    {
        var present = db.LetterTemplates.Select(x => x.TemplateType).ToHashSet();
        var missing = Shipped().Where(x => !present.Contains(x.TemplateType)).ToList();
        if (missing.Count == 0)
            return false;
        db.LetterTemplates.AddRange(missing);
        db.SaveChanges();
        return true;
    }

    /// <summary>
    /// The template with its placeholders replaced (unknown names by nothing); a line whose placeholders all came out
    /// empty is left out, so an optional comment leaves no stray text behind.
    /// </summary>
    public static IReadOnlyList<string> Fill(string template, IReadOnlyDictionary<string, string?> values)
    {
        var lines = new List<string>();
        foreach (var line in template.Replace("\r\n", "\n").Split('\n'))
        {
            var matches = Placeholder().Matches(line);
            if (matches.Count > 0 && matches.All(m => string.IsNullOrWhiteSpace(values.GetValueOrDefault(m.Groups[1].Value))))
                continue;
            var filled = Placeholder().Replace(line, m => values.GetValueOrDefault(m.Groups[1].Value) ?? "");
            lines.AddRange(filled.Split('\n'));
        }
        while (lines.Count > 0 && string.IsNullOrWhiteSpace(lines[^1]))
            lines.RemoveAt(lines.Count - 1);
        return lines;
    }

    /// <summary>The letter's title: its first "# " line.</summary>
    public static string TitleOf(IEnumerable<string> lines, TemplateType type)
        => lines.FirstOrDefault(x => x.StartsWith("# "))?[2..].Trim() is { Length: > 0 } title ? title : type.GetDisplayName();

    [GeneratedRegex(@"\{\{\s*([\p{L}\p{N}_]+)\s*\}\}")]
    private static partial Regex Placeholder();
}
