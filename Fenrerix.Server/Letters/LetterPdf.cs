/*
 * Renders in two passes. The font resolver is installed first, because every font here is resolved
 * through it. The local functions NewPage and Write share the current page, its graphics, the y
 * position, the text width and the bottom limit. Each template line is classed by its prefix as a
 * title, a heading, a bullet, a blank line or plain text, and wrapped to the width. Page numbers
 * are drawn in a second pass over all pages, since the page count is known only once the text is
 * laid out.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Fenrerix.Server.Letters;

/// <summary>
/// Renders a filled letter (lines in the template format) to an A4 PDF with PDFsharp: a sender line at the top,
/// the text wrapped at the margins, new pages as needed, page numbers at the foot.
/// </summary>
public static class LetterPdf
{
    /// <summary>
    /// In points, on each side; the sender line and the footer sit within half a margin of the
    /// edge.
    /// </summary>
    private const double Margin = 60;
    private const string Sender = "Fenrerix · Naturskadeportalen";

    public static byte[] Render(string title, string subject, IReadOnlyList<string> lines)
    {
        LetterFontResolver.Install();
        using var document = new PdfDocument();
        document.Info.Title = title;
        document.Info.Subject = subject;
        document.Info.Creator = "Fenrerix";

        var text = new XFont(LetterFontResolver.Family, 10.5, XFontStyleEx.Regular);
        var heading = new XFont(LetterFontResolver.Family, 11.5, XFontStyleEx.Bold);
        var titleFont = new XFont(LetterFontResolver.Family, 16, XFontStyleEx.Bold);
        var small = new XFont(LetterFontResolver.Family, 8, XFontStyleEx.Regular);

        // Null until the first NewPage call, which runs before any Write.
        PdfPage page = null!;
        XGraphics gfx = null!;
        double y = 0, width = 0, bottom = 0;
        void NewPage()
        {
            // Releases the previous page's graphics; on the first call gfx is still null.
            gfx?.Dispose();
            page = document.AddPage();
            page.Size = PdfSharp.PageSize.A4;
            gfx = XGraphics.FromPdfPage(page);
            // For A4 (595.28 × 841.89 points), the width is about 475 points and the bottom is
            // about 782.
            width = page.Width.Point - 2 * Margin;
            bottom = page.Height.Point - Margin;
            gfx.DrawString(Sender, small, XBrushes.DimGray, new XRect(Margin, Margin / 2, width, 12), XStringFormats.TopRight);
            gfx.DrawLine(new XPen(XColors.LightGray, 0.5), Margin, Margin / 2 + 14, Margin + width, Margin / 2 + 14);
            y = Margin;
        }
        void Write(string line, XFont font, double indent = 0, string? bullet = null)
        {
            // The line height is 1.2 times the font's height.
            var height = font.GetHeight() * 1.2;
            var first = true;
            foreach (var part in Wrap(gfx, line, font, width - indent))
            {
                // The check runs for each wrapped part, so one paragraph can continue on the next
                // page.
                if (y + height > bottom)
                    NewPage();
                if (first && bullet != null)
                    gfx.DrawString(bullet, font, XBrushes.Black, new XRect(Margin + indent - 12, y, 12, height), XStringFormats.TopLeft);
                gfx.DrawString(part, font, XBrushes.Black, new XRect(Margin + indent, y, width - indent, height), XStringFormats.TopLeft);
                y += height;
                first = false;
            }
        }

        NewPage();
        foreach (var line in lines)
        {
            // A prefix needs its trailing space, so "#Title" is printed as plain text.
            if (line.StartsWith("# "))
            {
                y += 4;
                Write(line[2..].Trim(), titleFont);
                y += 10;
            }
            else if (line.StartsWith("## "))
            {
                y += 4;
                Write(line[3..].Trim(), heading);
                y += 2;
            }
            else if (line.StartsWith("- "))
                Write(line[2..].Trim(), text, 14, "•");
            else if (string.IsNullOrWhiteSpace(line))
                y += text.GetHeight() * 0.8;
            else
                Write(line.TrimEnd(), text);
        }
        // Closes the last page's graphics before the footer pass opens new graphics on each page.
        gfx.Dispose();

        for (var i = 0; i < document.PageCount; i++)
        {
            using var foot = XGraphics.FromPdfPage(document.Pages[i]);
            var p = document.Pages[i];
            // Example: the second of three pages reads "subject · side 2 af 3", centred about 40
            // points above the page's lower edge.
            foot.DrawString($"{subject} · side {i + 1} af {document.PageCount}", small, XBrushes.DimGray,
                new XRect(Margin, p.Height.Point - Margin / 2 - 10, p.Width.Point - 2 * Margin, 12), XStringFormats.TopCenter);
        }

        using var stream = new MemoryStream();
        // False leaves the stream open, so ToArray can still read it.
        document.Save(stream, false);
        return stream.ToArray();
    }

    /// <summary>The line broken into parts that fit the width, at spaces (a word longer than the width stands alone).</summary>
    private static IEnumerable<string> Wrap(XGraphics gfx, string line, XFont font, double width)
    {
        // Splits at single spaces only; a line with no spaces comes back whole.
        var current = "";
        foreach (var word in line.Split(' '))
        {
            var candidate = current.Length == 0 ? word : current + " " + word;
            // The first word of a part is never broken off, so a word wider than the width is
            // placed alone and overflows; example: "aa bb" fits but "aa bb cc" does not, so the
            // parts are "aa bb" and "cc".
            if (current.Length > 0 && gfx.MeasureString(candidate, font).Width > width)
            {
                yield return current;
                current = word;
            }
            else
                current = candidate;
        }
        yield return current;
    }
}
