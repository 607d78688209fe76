using System.Reflection;
using PdfSharp.Fonts;

namespace Fenrerix.Server.Letters;

/// <summary>
/// The letters' one font family, DejaVu Sans (regular and bold), shipped inside the server as embedded resources
/// (Letters/Fonts, Bitstream Vera licence beside them): PDFsharp finds no fonts of its own on Linux.
/// </summary>
public class LetterFontResolver : IFontResolver
{
    public const string Family = "DejaVu Sans";
    private const string Regular = "DejaVuSans";
    private const string Bold = "DejaVuSans-Bold";
    private static readonly object Gate = new();

    /// <summary>Makes this the font resolver of PDFsharp, once per process.</summary>
    public static void Install()
    {
        lock (Gate)
        {
            if (GlobalFontSettings.FontResolver is not LetterFontResolver)
                GlobalFontSettings.FontResolver = new LetterFontResolver();
        }
    }

    public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        => new(isBold ? Bold : Regular, false, isItalic);

    public byte[] GetFont(string faceName)
    {
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"Fenrerix.Server.Letters.Fonts.{faceName}.ttf")
                           ?? throw new InvalidOperationException($"Skrifttypen {faceName} mangler.");
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        return copy.ToArray();
    }
}
