/*
 * Checks that transposing per-driver values into columns takes each driver's value at the column's
 * index, gives null where a driver has too few values, and gives a stints column each driver's
 * stint list.
 */
using RacingLeagueTools.DAL.Entities.Base;
using RacingLeagueTools.Renderer;
using Xunit;

namespace RacingLeagueTools.Tests.Dal;

public class ColumnDataValuesTests
{
    [Fact]
    public void ColumnsTakeEachDriversValueAtTheirPositionAndStintsColumnsTheStints()
    {
        var stints = new List<TyresStint> { new() { Tyres = TyresType.Hard, Laps = 12 } };
        var first = new Driver { DataValues = new List<DataValue> { new() { Value = "a0" }, new() { Value = "b0" } }, Stints = stints };
        var second = new Driver { DataValues = new List<DataValue> { new() { Value = "a1" } } };
        var columns = new List<ColumnDataValues>
        {
            new() { Header = "A" },
            new() { Header = "B" },
            new() { Header = "Tyres", Type = DataValueType.Stints }
        };

        var result = ColumnDataValues.TransposeColumns(new List<IDriverDataValues> { first, second }, columns);

        Assert.Equal(new[] { "A", "B", "Tyres" }, result.Select(c => c.Header));
        Assert.Equal(new[] { "a0", "a1" }, result[0].DataValues.Select(v => v.Value));
        // The second driver has only one value, so column B gets null for that driver instead of
        // skipping the driver.
        Assert.Equal(new[] { "b0", null }, result[1].DataValues.Select(v => v.Value));
        Assert.Same(stints, result[2].TyresStints[0]);
        Assert.Null(result[2].TyresStints[1]);
        Assert.True(result[2].IsVisible);
    }
}
