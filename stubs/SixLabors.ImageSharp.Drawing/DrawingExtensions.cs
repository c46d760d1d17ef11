// Stand-in for SixLabors.ImageSharp.Drawing, whose Apache-licensed 1.0 release is not served
// here: only what the renderer calls. Shapes are filled by a small antialiased scanline
// rasterizer and blended onto the image with ImageSharp's own DrawImage; text is laid out by
// SixLabors.Fonts and its glyph outlines filled the same way.
using System.Numerics;
using SixLabors.Fonts;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace SixLabors.ImageSharp.Drawing.Processing
{
    /// <summary>
    /// Fills the whole image, polygons and text glyphs by turning their outlines into a mask of the
    /// colour, whose alpha is each pixel's covered share, and blending that mask onto the image.
    /// Text outlines are gathered glyph by glyph from the font renderer, with curves flattened into
    /// straight segments.
    /// </summary>
    public class DrawingOptions
    {
        /// <summary>
        /// Only GraphicsOptions is carried here; the library's DrawingOptions also holds
        /// ShapeOptions and a Transform, which this stub has no place for.
        /// </summary>
        public GraphicsOptions GraphicsOptions { get; set; } = new GraphicsOptions();
    }

    public static class DrawingExtensions
    {
        /// <summary>
        /// Paints the whole image with the colour, blended by the options' GraphicsOptions.
        /// </summary>
        public static IImageProcessingContext Fill(this IImageProcessingContext source, DrawingOptions options, Color color)
        {
            var size = source.GetCurrentSize();
            using var solid = new Image<Rgba32>(size.Width, size.Height, color.ToPixel<Rgba32>());
            return source.DrawImage(solid, options.GraphicsOptions);
        }

        /// <summary>
        /// Fills the inside of the polygon with the colour.
        /// </summary>
        public static IImageProcessingContext FillPolygon(this IImageProcessingContext source, Color color, params PointF[] points)
        {
            var outline = points.Select(p => new Vector2(p.X, p.Y)).ToList();
            return FillOutlines(source, new List<List<Vector2>> { outline }, color);
        }

        /// <summary>
        /// Draws the text as SixLabors.Fonts lays it out with the options (origin, alignment,
        /// wrapping), each glyph filled in the colour.
        /// </summary>
        public static IImageProcessingContext DrawText(this IImageProcessingContext source, TextOptions textOptions, string text, Color color)
        {
            if (string.IsNullOrEmpty(text))
                return source;
            var collector = new OutlineCollector();
            TextRenderer.RenderTextTo(collector, text, textOptions);
            return FillOutlines(source, collector.Outlines, color);
        }

        private static IImageProcessingContext FillOutlines(IImageProcessingContext source, List<List<Vector2>> outlines, Color color)
        {
            var size = source.GetCurrentSize();
            var mask = Rasterizer.Fill(outlines, size.Width, size.Height, color.ToPixel<Rgba32>(), out var location);
            if (mask == null)
                return source;
            using (mask)
            {
                return source.DrawImage(mask, location, 1f);
            }
        }
    }

    /// <summary>
    /// Gathers glyph outlines as closed polygons, with curves flattened into line segments.
    /// </summary>
    internal class OutlineCollector : IGlyphRenderer
    {
        private const int CurveSteps = 8;
        private List<Vector2> _current;
        private Vector2 _last;

        public List<List<Vector2>> Outlines { get; } = new();

        public void BeginText(FontRectangle bounds) { }
        public void EndText() { }
        public bool BeginGlyph(FontRectangle bounds, GlyphRendererParameters parameters) => true;
        public void EndGlyph() { }
        public TextDecorations EnabledDecorations() => TextDecorations.None;
        public void SetDecoration(TextDecorations textDecorations, Vector2 start, Vector2 end, float thickness) { }

        public void BeginFigure()
        {
            _current = new List<Vector2>();
            Outlines.Add(_current);
        }

        public void MoveTo(Vector2 point)
        {
            if (_current == null || _current.Count > 0)
                BeginFigure();
            _current.Add(point);
            _last = point;
        }

        public void LineTo(Vector2 point)
        {
            _current.Add(point);
            _last = point;
        }

        public void QuadraticBezierTo(Vector2 secondControlPoint, Vector2 point)
        {
            var start = _last;
            for (var i = 1; i <= CurveSteps; i++)
            {
                var t = i / (float)CurveSteps;
                var u = 1 - t;
                LineTo(u * u * start + 2 * u * t * secondControlPoint + t * t * point);
            }
        }

        public void CubicBezierTo(Vector2 secondControlPoint, Vector2 thirdControlPoint, Vector2 point)
        {
            var start = _last;
            for (var i = 1; i <= CurveSteps; i++)
            {
                var t = i / (float)CurveSteps;
                var u = 1 - t;
                LineTo(u * u * u * start + 3 * u * u * t * secondControlPoint + 3 * u * t * t * thirdControlPoint + t * t * t * point);
            }
        }

        public void EndFigure()
        {
            _current = null;
        }
    }

    /// <summary>
    /// Non-zero winding scanline fill with four sub-scanlines a pixel row and exact horizontal
    /// coverage, giving a mask of the colour whose alpha is the covered share of each pixel.
    /// </summary>
    internal static class Rasterizer
    {
        private const int SubScanlines = 4;

        public static Image<Rgba32> Fill(List<List<Vector2>> outlines, int width, int height, Rgba32 color, out Point location)
        {
            location = Point.Empty;
            var edges = outlines.Where(o => o.Count > 2)
                .SelectMany(o => o.Select((p, i) => (a: p, b: o[(i + 1) % o.Count])))
                .Where(e => e.a.Y != e.b.Y)
                .ToList();
            if (edges.Count == 0)
                return null;

            var minX = Math.Max(0, (int)Math.Floor(edges.Min(e => Math.Min(e.a.X, e.b.X))));
            var maxX = Math.Min(width, (int)Math.Ceiling(edges.Max(e => Math.Max(e.a.X, e.b.X))));
            var minY = Math.Max(0, (int)Math.Floor(edges.Min(e => Math.Min(e.a.Y, e.b.Y))));
            var maxY = Math.Min(height, (int)Math.Ceiling(edges.Max(e => Math.Max(e.a.Y, e.b.Y))));
            if (minX >= maxX || minY >= maxY)
                return null;

            var maskWidth = maxX - minX;
            var mask = new Image<Rgba32>(maskWidth, maxY - minY);
            var coverage = new float[maskWidth];
            var crossings = new List<(float x, int dir)>();

            for (var y = minY; y < maxY; y++)
            {
                Array.Clear(coverage);
                for (var s = 0; s < SubScanlines; s++)
                {
                    var sy = y + (s + 0.5f) / SubScanlines;
                    crossings.Clear();
                    foreach (var (a, b) in edges)
                    {
                        var (top, bottom, dir) = a.Y < b.Y ? (a, b, 1) : (b, a, -1);
                        if (sy < top.Y || sy >= bottom.Y)
                            continue;
                        crossings.Add((top.X + (sy - top.Y) / (bottom.Y - top.Y) * (bottom.X - top.X), dir));
                    }
                    crossings.Sort((l, r) => l.x.CompareTo(r.x));

                    var winding = 0;
                    for (var i = 0; i < crossings.Count - 1; i++)
                    {
                        winding += crossings[i].dir;
                        if (winding != 0)
                            AddSpan(coverage, crossings[i].x - minX, crossings[i + 1].x - minX, 1f / SubScanlines);
                    }
                }

                for (var x = 0; x < maskWidth; x++)
                {
                    if (coverage[x] <= 0)
                        continue;
                    var alpha = (byte)Math.Round(color.A * Math.Min(1f, coverage[x]));
                    mask[x, y - minY] = new Rgba32(color.R, color.G, color.B, alpha);
                }
            }

            location = new Point(minX, minY);
            return mask;
        }

        private static void AddSpan(float[] coverage, float x0, float x1, float weight)
        {
            x0 = Math.Max(0, x0);
            x1 = Math.Min(coverage.Length, x1);
            for (var px = (int)Math.Floor(x0); px < x1; px++)
            {
                var covered = Math.Min(px + 1, x1) - Math.Max(px, x0);
                if (covered > 0)
                    coverage[px] += covered * weight;
            }
        }
    }
}
