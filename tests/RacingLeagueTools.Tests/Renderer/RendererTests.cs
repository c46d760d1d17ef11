/*
 * Renders each graphic end to end from GraphicsData fixtures and reads the result back through
 * RenderedImage. The tests check counts of rows and columns, row height, where ink appears and the
 * spacing between rows. Ink above 1000 in the first column means driver text, above 50 in another
 * column means data, and below 10 means an empty cell. Fixtures get flags switched or fields
 * nulled before rendering, to show which parts of the layout depend on which data.
 */
using RacingLeagueTools.DAL.Entities.Base;
using RacingLeagueTools.Renderer;
using RacingLeagueTools.Renderer.Models.Data;
using Xunit;

namespace RacingLeagueTools.Tests.Renderer;

public class RendererTests
{
    /// <summary>
    /// Rows hold inclusive bounds, so a row's height is Bottom − Top + 1.
    /// </summary>
    private const int LineHeight = 84;

    private static void AssertRowsWithText(RenderedImage image, int rows)
    {
        // At least this many, because badges or a footer can add bands below the driver rows.
        Assert.True(image.Rows.Count >= rows);
        for (var i = 0; i < rows; i++)
        {
            Assert.Equal(LineHeight, image.Rows[i].Bottom - image.Rows[i].Top + 1);
            Assert.True(image.Ink(i) > 1000, $"row {i} shows no driver text");
        }
    }

    private static void AssertColumnsWithData(RenderedImage image, int columns, int row = 0)
    {
        Assert.Equal(columns, image.Columns.Count);
        // Column 0 is the driver line, which AssertRowsWithText already checks.
        for (var c = 1; c < columns; c++)
            Assert.True(image.Ink(row, c) > 50, $"column {c} shows no data");
    }

    [Fact]
    public async Task RaceResultsShowRowsColumnsAndBadges()
    {
        var image = await RenderedImage.RenderAsync(GraphicsData.RaceResults());

        AssertRowsWithText(image, 6);
        // driver lines, penalties, team penalties, fastest lap, stints, points
        Assert.Equal(6, image.Columns.Count);
        Assert.All(new[] { 3, 4, 5 }, c => Assert.True(image.Ink(0, c) > 50, $"column {c} shows no data"));
        // Row 1 carries a game penalty in column 1 and row 3 a team penalty in column 2. Row 0 has
        // neither.
        Assert.True(image.Ink(1, 1) > 50, "game penalty");
        Assert.True(image.Ink(0, 1) < 10, "no penalty");
        Assert.True(image.Ink(3, 2) > 50, "team penalty");
        Assert.True(image.Ink(0, 2) < 10, "no team penalty");
        // the fastest-lap, driver-of-the-day and previous-win badges below the rows
        Assert.Equal(7, image.Rows.Count);
        Assert.True(image.Ink(6) > 1000);
    }

    [Fact]
    public async Task RaceResultsOptionalColumnsAndBadgesOnlyWhenDataHoldsThem()
    {
        // With every optional field and badge cleared, only the driver-line column and the six
        // driver rows remain.
        var data = GraphicsData.RaceResults();
        data.FastLapInfo = null;
        data.DriverDayInfo = null;
        data.PrevWinsInfo = null;
        foreach (var d in data.DriversData)
        {
            d.PenaltyGame = d.PenaltyStewards = d.PenaltyTeam = d.FastestLap = d.Points = null;
            d.Stints = null;
        }
        var bare = await RenderedImage.RenderAsync(data);
        Assert.Equal(6, bare.Rows.Count);
        Assert.Single(bare.Columns);

        var noPoints = GraphicsData.RaceResults();
        // These flags drop columns even when the data holds values: six columns fall to three.
        noPoints.IsRenderPoints = false;
        noPoints.IsRenderFastestLap = false;
        var withoutPoints = await RenderedImage.RenderAsync(noPoints);
        // penalties and stints stay; points, team penalties and fastest laps go
        Assert.Equal(3, withoutPoints.Columns.Count);
    }

    [Fact]
    public async Task EmptyDriverListThrows()
    {
        // A fixture with zero drivers; rendering it fails with InvalidDataException instead of
        // drawing.
        var data = GraphicsData.RaceResults(0);
        await Assert.ThrowsAsync<InvalidDataException>(() =>
            new RacingLeagueTools.Renderer.Renderer().RenderAsync(RenderTheme.Default, Path.GetTempFileName(), data));
    }

    [Theory]
    // qualifying: driver lines, S1, gap, stints; standings: driver lines and their counts
    [InlineData("qualifying", 4)]
    [InlineData("driver standings", 2)]
    [InlineData("team standings", 2)]
    public async Task GraphicShowsRowsTextAndColumns(string graphic, int columns)
    {
        // Any name other than the first two falls to team standings.
        RacingLeagueTools.Renderer.Data data = graphic switch
        {
            "qualifying" => GraphicsData.Qualifying(),
            "driver standings" => GraphicsData.DriverStandings(),
            _ => GraphicsData.TeamStandings()
        };
        var image = await RenderedImage.RenderAsync(data);

        Assert.Equal(6, image.Rows.Count);
        AssertRowsWithText(image, 6);
        AssertColumnsWithData(image, columns);
    }

    [Fact]
    public async Task CombinedQualifyingGapsAfterTenthAndFifteenthRows()
    {
        // With 17 combined qualifying rows, the gaps after index 9 and index 14 (the 10th and 15th
        // rows) are wider than the first gap. The gap after index 10 is back to normal.
        var data = GraphicsData.Qualifying(17);
        data.IsCombined = true;
        var image = await RenderedImage.RenderAsync(data);

        Assert.Equal(17, image.Rows.Count);
        var normal = image.Gap(0);
        Assert.True(image.Gap(9) > normal);
        Assert.True(image.Gap(14) > normal);
        Assert.Equal(normal, image.Gap(10));
    }

    [Fact]
    public async Task DriverStandingsSeparateReservesColoursTheReserveRow()
    {
        var separated = GraphicsData.DriverStandings();
        separated.IsSeparateReserves = true;
        var withReserves = await RenderedImage.RenderAsync(separated);
        var plain = await RenderedImage.RenderAsync(GraphicsData.DriverStandings());

        // The pixel just inside the top-left of row 5's column 1 is the block background. Only
        // that last row changes colour when reserves are separated, and row 4 is compared at each
        // image's own row position.
        var (top, _) = plain.Rows[5];
        var (left, _) = plain.Columns[1];
        Assert.NotEqual(plain.Image[left + 1, top + 1], withReserves.Image[left + 1, top + 1]);
        Assert.Equal(plain.Image[left + 1, plain.Rows[4].Top + 1], withReserves.Image[left + 1, withReserves.Rows[4].Top + 1]);
    }

    [Fact]
    public async Task LineupsGroupTeamsAndReserves()
    {
        var image = await RenderedImage.RenderAsync(GraphicsData.Lineups(LineupsBasedType.Team));

        Assert.Equal(6, image.Rows.Count);
        AssertRowsWithText(image, 6);
        // Gap 0 lies between team-mates, gap 1 between teams and gap 3 before the reserves, and
        // each is wider than the last.
        var sameTeam = image.Gap(0);
        Assert.True(image.Gap(1) > sameTeam, "team gap");
        Assert.True(image.Gap(3) > image.Gap(1), "reserve gap");

        var driverBased = await RenderedImage.RenderAsync(GraphicsData.Lineups(LineupsBasedType.Driver));
        Assert.Equal(6, driverBased.Rows.Count);
        Assert.NotEqual(image.Ink(0), driverBased.Ink(0));

        // the team colour stripe is teamLabelHeight tall
        var (top, bottom) = image.Rows[0];
        // For every x, counts the pixels inside row 0 that exactly match the fixture team colour.
        // The tallest such column is the stripe height.
        Assert.Equal(64, Enumerable.Range(0, image.Image.Width)
            .Max(x => Enumerable.Range(top, bottom - top + 1).Count(y => image.Image[x, y].Equals(new SixLabors.ImageSharp.PixelFormats.Rgba32(200, 40, 40)))));
    }

    [Fact]
    public async Task StatisticsShowColumnsRatingColoursAndFooter()
    {
        var image = await RenderedImage.RenderAsync(GraphicsData.Statistics());

        AssertRowsWithText(image, 6);
        // driver lines, rating, laps, stints
        AssertColumnsWithData(image, 4);
        // The rating column's colour follows each row's level, so rows 0 and 5 differ there. The
        // laps column keeps one colour.
        Assert.NotEqual(InkColour(image, 0, 1), InkColour(image, 5, 1));
        Assert.Equal(InkColour(image, 0, 2), InkColour(image, 5, 2));
        // the footer description is drawn below the rows
        Assert.True(image.Rows.Count > 6);

        var data = GraphicsData.Statistics();
        data.FooterDescription = null;
        // Without a footer description, only the six driver rows remain.
        Assert.Equal(6, (await RenderedImage.RenderAsync(data)).Rows.Count);

        data = GraphicsData.Statistics();
        data.ColumnsData = null;
        Assert.Single((await RenderedImage.RenderAsync(data)).Columns);
    }

    /// <summary>
    /// Picks the pixel with the largest channel sum in the block, starting from its top-left
    /// corner. Ties keep the first one found.
    /// </summary>
    private static SixLabors.ImageSharp.PixelFormats.Rgba32 InkColour(RenderedImage image, int row, int column)
    {
        var (top, bottom) = image.Rows[row];
        var (left, right) = image.Columns[column];
        var brightest = image.Image[left, top];
        for (var y = top; y <= bottom; y++)
            for (var x = left; x <= right; x++)
            {
                var p = image.Image[x, y];
                if (p.R + p.G + p.B > brightest.R + brightest.G + brightest.B) brightest = p;
            }
        return brightest;
    }
}
