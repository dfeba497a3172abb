// Stand-in for SixLabors.ImageSharp.Drawing, which is not to be had here: only the one member
// that the site calls. SixLabors.Fonts lays the text out, SkiaSharp fills the glyph outlines,
// and ImageSharp's DrawImage puts that layer on the image.
using System.Numerics;
using SixLabors.Fonts;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SkiaSharp;

namespace SixLabors.ImageSharp.Drawing.Processing
{
    public static class DrawTextExtensions
    {
        public static IImageProcessingContext DrawText(this IImageProcessingContext source, string text, Font font, Color color, PointF location)
        {
            var outline = new OutlineRenderer();
            TextRenderer.RenderTextTo(outline, text, new TextOptions(font) { Origin = location });

            var size = source.GetCurrentSize();
            using var mask = new SKBitmap(new SKImageInfo(size.Width, size.Height, SKColorType.Alpha8));
            // Antialiasing is always on here, whatever the context's graphics options say.
            // ImageSharp.Drawing instead takes its drawing options, antialiasing among them, from
            // the processing context.
            using (var canvas = new SKCanvas(mask))
            using (var paint = new SKPaint { IsAntialias = true })
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawPath(outline.Path, paint);
            }

            var pixel = color.ToPixel<Rgba32>();
            var coverage = mask.Bytes;
            using var layer = new Image<Rgba32>(size.Width, size.Height);
            for (int i = 0; i < coverage.Length; i++)
            {
                layer[i % size.Width, i / size.Width] = new Rgba32(pixel.R, pixel.G, pixel.B, (byte)(pixel.A * coverage[i] / 255));
            }

            return source.DrawImage(layer, 1f);
        }

        private sealed class OutlineRenderer : IGlyphRenderer
        {
            public SKPath Path { get; } = new SKPath();

            public void MoveTo(Vector2 point) => Path.MoveTo(point.X, point.Y);
            public void LineTo(Vector2 point) => Path.LineTo(point.X, point.Y);
            public void QuadraticBezierTo(Vector2 secondControlPoint, Vector2 point) => Path.QuadTo(secondControlPoint.X, secondControlPoint.Y, point.X, point.Y);
            public void CubicBezierTo(Vector2 secondControlPoint, Vector2 thirdControlPoint, Vector2 point) => Path.CubicTo(secondControlPoint.X, secondControlPoint.Y, thirdControlPoint.X, thirdControlPoint.Y, point.X, point.Y);
            public void EndFigure() => Path.Close();
            public bool BeginGlyph(in FontRectangle bounds, in GlyphRendererParameters parameters) => true;
            public void BeginFigure() { }
            public void EndGlyph() { }
            public void BeginText(in FontRectangle bounds) { }
            public void EndText() { }
            public TextDecorations EnabledDecorations() => TextDecorations.None;
            public void SetDecoration(TextDecorations textDecorations, Vector2 start, Vector2 end, float thickness) { }
        }
    }
}
