using SkiaSharp;

namespace Fenrerix.Server.Attachments;

/// <summary>
/// A scaled copy of an uploaded picture for the attachment cards, turned upright as the camera noted (EXIF orientation).
/// </summary>
public static class Thumbnails
{
    public const int LongestSide = 400;

    /// <summary>A JPEG (or a PNG where the picture has transparency), or null when the file is not a picture Skia reads.</summary>
    public static byte[]? Make(string path, int longestSide = LongestSide)
    {
        using var codec = SKCodec.Create(path);
        if (codec == null)
            return null;

        var info = codec.Info;
        var scale = Math.Min(1f, (float)longestSide / Math.Max(info.Width, info.Height));
        // JPEG decodes at 1/2, 1/4 or 1/8 directly; the rest of the way is a resize.
        var decodeSize = codec.GetScaledDimensions(scale);
        using var decoded = new SKBitmap(new SKImageInfo(decodeSize.Width, decodeSize.Height, SKImageInfo.PlatformColorType,
            info.AlphaType == SKAlphaType.Opaque ? SKAlphaType.Opaque : SKAlphaType.Premul));
        var result = codec.GetPixels(decoded.Info, decoded.GetPixels());
        if (result is not (SKCodecResult.Success or SKCodecResult.IncompleteInput))
            return null;

        var width = Math.Max(1, (int)Math.Round(info.Width * scale));
        var height = Math.Max(1, (int)Math.Round(info.Height * scale));
        using var scaled = width == decoded.Width && height == decoded.Height
            ? decoded.Copy()
            : decoded.Resize(new SKImageInfo(width, height, decoded.ColorType, decoded.AlphaType), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
        using var upright = Orient(scaled, codec.EncodedOrigin);
        using var image = SKImage.FromBitmap(upright);
        using var data = info.AlphaType == SKAlphaType.Opaque
            ? image.Encode(SKEncodedImageFormat.Jpeg, 80)
            : image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }

    /// <summary>The content type of a thumbnail that <see cref="Make"/> wrote.</summary>
    public static string ContentType(byte[] thumbnail)
        => thumbnail is [0x89, 0x50, 0x4E, 0x47, ..] ? "image/png" : "image/jpeg";

    /// <summary>The picture as it is meant to be seen: the EXIF origin says where its first pixel belongs.</summary>
    public static SKBitmap Orient(SKBitmap bitmap, SKEncodedOrigin origin)
    {
        if (origin == SKEncodedOrigin.TopLeft)
            return bitmap.Copy();

        var sideways = origin is SKEncodedOrigin.LeftTop or SKEncodedOrigin.RightTop or SKEncodedOrigin.RightBottom or SKEncodedOrigin.LeftBottom;
        var width = sideways ? bitmap.Height : bitmap.Width;
        var height = sideways ? bitmap.Width : bitmap.Height;
        var upright = new SKBitmap(new SKImageInfo(width, height, bitmap.ColorType, bitmap.AlphaType));
        using var canvas = new SKCanvas(upright);
        switch (origin)
        {
            case SKEncodedOrigin.TopRight: // mirrored
                canvas.Translate(width, 0);
                canvas.Scale(-1, 1);
                break;
            case SKEncodedOrigin.BottomRight: // upside down
                canvas.Translate(width, height);
                canvas.RotateDegrees(180);
                break;
            case SKEncodedOrigin.BottomLeft: // mirrored upside down
                canvas.Translate(0, height);
                canvas.Scale(1, -1);
                break;
            case SKEncodedOrigin.LeftTop: // transposed
                canvas.RotateDegrees(90);
                canvas.Scale(1, -1);
                break;
            case SKEncodedOrigin.RightTop: // turned a quarter clockwise
                canvas.Translate(width, 0);
                canvas.RotateDegrees(90);
                break;
            case SKEncodedOrigin.RightBottom: // transversed
                canvas.Translate(width, height);
                canvas.RotateDegrees(-90);
                canvas.Scale(1, -1);
                break;
            case SKEncodedOrigin.LeftBottom: // turned a quarter counter-clockwise
                canvas.Translate(0, height);
                canvas.RotateDegrees(-90);
                break;
        }
        canvas.DrawBitmap(bitmap, 0, 0);
        return upright;
    }
}
