/*
 * Checks renderer helpers on their own: rating colours from ColorizeTextRating, where TextElement
 * and ImageElement draw, reuse of one image template, and CompressText's ellipsis cut. Rate
 * returns the colour a rating gives grey text. Drawn renders onto a fresh transparent 200×100
 * host, and InkSpan reports the outermost columns with any alpha.
 */
using RacingLeagueTools.DAL.Entities.Base;
using RacingLeagueTools.Renderer;
using RacingLeagueTools.Renderer.Helpers;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace RacingLeagueTools.Tests.Renderer;

public class RendererHelpersTests
{
    /// <summary>
    /// Grey at 100 per channel leaves room to move both ways, so each expected colour below reads
    /// as an offset from 100.
    /// </summary>
    private static Rgba32 Rate(DataValueType type, float level, IList<GradientStop> gradient = null, Color? colour = null)
    {
        var text = new TextElement("9.0") { Color = colour ?? Color.FromRgb(100, 100, 100), GradientStops = gradient };
        var value = new DataValue { Value = "9.0", LogicalType = type, Level = level };
        return RendererHelpers.ColorizeTextRating(text, value).Color.ToPixel<Rgba32>();
    }

    [Fact]
    public void RatingColourFollowsTheLevel()
    {
        Assert.Equal(new Rgba32(100, 100, 100), Rate(DataValueType.Number, 0.1f));
        Assert.Equal(new Rgba32(100, 100, 100), Rate(DataValueType.Rating, 0.5f));
        // below 0.5 towards red, from 0.5 to 0.8 towards green, above 0.8 purple
        Assert.Equal(new Rgba32(133, 70, 70), Rate(DataValueType.Rating, 0.35f));
        // Levels under 0.2 match 0.2, so the red shift stops growing there. At 0.35 it is +33 red
        // and −30 green and blue.
        Assert.Equal(Rate(DataValueType.Rating, 0.2f), Rate(DataValueType.Rating, 0f));
        Assert.Equal(new Rgba32(65, 165, 65), Rate(DataValueType.Rating, 0.65f));
        // At 0.9, red and blue rise by 115 and green falls by 20.
        Assert.Equal(new Rgba32(215, 80, 215), Rate(DataValueType.Rating, 0.9f));
        // channels stop at 255 and 0
        Assert.Equal(new Rgba32(255, 225, 225), Rate(DataValueType.Rating, 0.35f, colour: Color.White));
        Assert.Equal(new Rgba32(0, 65, 0), Rate(DataValueType.Rating, 0.65f, colour: Color.Black));
    }

    [Fact]
    public void RatingColourComesFromTheTextsGradientWhenItHasOne()
    {
        var gradient = new List<GradientStop>
        {
            new() { Offset = 0, Color = Color.FromRgb(0, 0, 0) },
            new() { Offset = 100, Color = Color.FromRgb(200, 100, 0) }
        };
        // Stops at 0 and 100 span levels 0 to 1, so 0.5 gives half of (200, 100, 0), whatever the
        // text's own colour. 1.2 gives the last stop.
        Assert.Equal(new Rgba32(100, 50, 0), Rate(DataValueType.Rating, 0.5f, gradient));
        Assert.Equal(new Rgba32(200, 100, 0), Rate(DataValueType.Rating, 1f, gradient));
        Assert.Equal(new Rgba32(200, 100, 0), Rate(DataValueType.Rating, 1.2f, gradient));
    }

    /// <summary>
    /// Gives (int.MaxValue, -1) when nothing was drawn.
    /// </summary>
    private static (int Left, int Right) InkSpan(Image image)
    {
        var pixels = (Image<Rgba32>)image;
        int left = int.MaxValue, right = -1;
        for (var y = 0; y < pixels.Height; y++)
            for (var x = 0; x < pixels.Width; x++)
                if (pixels[x, y].A > 0)
                {
                    left = Math.Min(left, x);
                    right = Math.Max(right, x);
                }
        return (left, right);
    }

    private static (int Left, int Right) Drawn(TextElement text)
    {
        Image host = new Image<Rgba32>(200, 100);
        text.Render(ref host);
        return InkSpan(host);
    }

    [Fact]
    public async Task ElementsAreDrawnWhereTheirMarginsAndAlignmentPutThem()
    {
        await Host.InitAsync();
        TextElement Text(int marginLeft) => new(new Point(10, 10), Color.White, GraphicSettingsProvider.defaultFont,
            new SixLabors.Fonts.TextOptions(GraphicSettingsProvider.defaultFont), "W") { MarginLeft = marginLeft };

        Assert.Equal(Drawn(Text(0)).Left + 30, Drawn(Text(30)).Left);

        Image host = new Image<Rgba32>(200, 100);
        var (left, right) = Drawn(Text(0).SetHorizontalCenterOf(host));
        Assert.InRange((left + right) / 2, 98, 102);

        new ImageElement(new Image<Rgba32>(10, 10, Color.White.ToPixel<Rgba32>())).SetHorizontalCenterOf(host).Render(ref host);
        // A 10-pixel square centred on the 200-pixel host spans (200 − 10) / 2 = 95 to 104.
        Assert.Equal((95, 104), InkSpan(host));
    }

    [Fact]
    public void OneImageTemplateServesRepeatedUpdates()
    {
        var template = new ImageElement(new Image<Rgba32>(4, 4, Color.White.ToPixel<Rgba32>()));
        // Every draw lands at the origin. The template feeds two elements and is rendered itself,
        // and the ink still covers only columns 0 to 3 of the 4-pixel image.
        var element = new ImageElement().Update(template).Update(template);
        var other = new ImageElement().Update(template);

        Image host = new Image<Rgba32>(10, 10);
        element.Render(ref host);
        other.Render(ref host);
        template.Render(ref host);
        Assert.Equal((0, 3), InkSpan(host));
    }

    [Fact]
    public async Task LongTextIsCutWithAnEllipsisToFit()
    {
        await Host.InitAsync();
        var font = GraphicSettingsProvider.defaultFont;
        const string name = "Maximilian Alexander Longname";

        Assert.Equal(name, RendererHelpers.CompressText("  " + name + " ", font, 1000));
        var cut = RendererHelpers.CompressText(name, font, 100);
        Assert.EndsWith("...", cut);
        Assert.StartsWith(cut[..^3], name);
        Assert.True(cut.GetTextWidth(font) <= 100);
        // Even at width 1 the test expects five characters of the name before the ellipsis.
        Assert.Equal("Maxim...", RendererHelpers.CompressText(name, font, 1));
    }
}
