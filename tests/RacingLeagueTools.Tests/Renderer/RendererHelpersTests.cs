using RacingLeagueTools.DAL.Entities.Base;
using RacingLeagueTools.Renderer;
using RacingLeagueTools.Renderer.Helpers;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace RacingLeagueTools.Tests.Renderer;

public class RendererHelpersTests
{
    private static Rgba32 Rate(DataValueType type, float level, IList<GradientStop> gradient = null)
    {
        var text = new TextElement("9.0") { Color = Color.FromRgb(100, 100, 100), GradientStops = gradient };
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
        Assert.Equal(Rate(DataValueType.Rating, 0.2f), Rate(DataValueType.Rating, 0f));
        Assert.Equal(new Rgba32(65, 165, 65), Rate(DataValueType.Rating, 0.65f));
        Assert.Equal(new Rgba32(215, 80, 215), Rate(DataValueType.Rating, 0.9f));
    }

    [Fact]
    public void RatingColourComesFromTheTextsGradientWhenItHasOne()
    {
        var gradient = new List<GradientStop>
        {
            new() { Offset = 0, Color = Color.FromRgb(0, 0, 0) },
            new() { Offset = 100, Color = Color.FromRgb(200, 100, 0) }
        };
        Assert.Equal(new Rgba32(100, 50, 0), Rate(DataValueType.Rating, 0.5f, gradient));
        Assert.Equal(new Rgba32(200, 100, 0), Rate(DataValueType.Rating, 1f, gradient));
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
        Assert.Equal("Maxim...", RendererHelpers.CompressText(name, font, 1));
    }
}
