/*
 * Builds sample render data for each graphic type: the same header texts, a list of drivers with
 * default fields, and per-graphic extra fields set by a callback that receives each driver and its
 * zero-based index. Values vary with the index so that rows differ from one another. Some fields
 * are set only at chosen indices to cover optional cases such as penalties and reserve drivers.
 */
using RacingLeagueTools.DAL.Entities;
using RacingLeagueTools.DAL.Entities.Base;
using RacingLeagueTools.Renderer;
using RacingLeagueTools.Renderer.Models.Data;

namespace RacingLeagueTools.Tests.Renderer;

/// <summary>
/// Render data of each graphic, built the way the host application fills it.
/// </summary>
public static class GraphicsData
{
    /// <summary>
    /// Driver i gets position i+1, team i/2+1 so that two drivers share each team, and main value
    /// 100-i; for example, i = 3 gives position 4, Team 2 and value 97. fill runs after these
    /// defaults, so it can overwrite them, as TeamStandings does with Name.
    /// </summary>
    public static List<T> Drivers<T>(int count, Action<T, int> fill = null) where T : Driver, new()
    {
        return Enumerable.Range(0, count).Select(i =>
        {
            var driver = new T
            {
                Position = (i + 1).ToString(),
                Name = $"Driver Number {i + 1}",
                Team = $"Team {i / 2 + 1}",
                TeamColor = new ColorRgb(200, 40, 40),
                MainValue = new DataValue { Value = $"{100 - i}" }
            };
            fill?.Invoke(driver, i);
            return driver;
        }).ToList();
    }

    private static T Header<T>(T data) where T : Data
    {
        data.LeagueName = "Test League";
        data.SeasonName = "Season 2";
        data.MainHeader = "MAIN HEADER";
        data.SessionInfo = "Monza";
        data.ProgressSeason = "Race 4/12";
        return data;
    }

    /// <summary>
    /// Laps run 10+i on softs then 20-i on mediums, always totalling 30; for example, i = 2 gives
    /// 12 and 18.
    /// </summary>
    private static List<TyresStint> Stints(int i) => new()
    {
        new TyresStint { Tyres = TyresType.Soft, Laps = 10 + i },
        new TyresStint { Tyres = TyresType.Medium, Laps = 20 - i }
    };

    public static RaceResultsData RaceResults(int count = 6) => Header(new RaceResultsData
    {
        WeatherInfo = "Light rain",
        WeatherType = WeatherType.LightRain,
        FastLapInfo = new ImageBadgeData { Driver = "Driver Number 2", Data = "1:21.046", Tyres = TyresType.Soft },
        DriverDayInfo = new ImageBadgeData { Driver = "Driver Number 3", Data = "41%" },
        PrevWinsInfo = new List<ImageBadgeData> { new() { Header = "LAST WINNER", Driver = "Driver Number 4", Data = "2025" } },
        DriversData = Drivers<RaceResultsDriver>(count, (d, i) =>
        {
            // i % 3 - 1 cycles through -1, 0 and 1, so jumps of every sign appear among the first
            // three drivers.
            d.PositionJump = i % 3 - 1;
            // Each penalty kind goes to one different driver (indices 1, 2 and 3), and the rest
            // get null.
            d.PenaltyGame = i == 1 ? "+5s" : null;
            d.PenaltyStewards = i == 2 ? "+10s" : null;
            d.PenaltyTeam = i == 3 ? "-5" : null;
            d.FastestLap = $"1:21.{100 + i}";
            d.FastestLapTyres = TyresType.Medium;
            d.Points = $"{25 - i}";
            d.Stints = Stints(i);
        })
    });

    public static QualResultsData Qualifying(int count = 6) => Header(new QualResultsData
    {
        ColumnsData = new List<ColumnDataValues>
        {
            new() { Header = "S1", Type = DataValueType.Time },
            new() { Header = "Gap", Type = DataValueType.Time },
            new() { Header = "Tyres", Type = DataValueType.Stints }
        },
        DriversData = Drivers<QualResultsDriver>(count, (d, i) =>
        {
            // Two values for three columns: the third column is of the stints type and is fed from
            // d.Stints, not from DataValues.
            d.DataValues = new List<DataValue>
            {
                new() { Value = $"28.{300 + i}", LogicalType = DataValueType.Time },
                new() { Value = $"+0.{100 + i}", LogicalType = DataValueType.Time }
            };
            d.Stints = Stints(i);
        })
    });

    public static DriverStandingsData DriverStandings(int count = 6) => Header(new DriverStandingsData
    {
        DriversData = Drivers<StandingsDriver>(count, (d, i) =>
        {
            d.Wins = $"{5 - i}";
            d.Silvers = "1";
            d.Bronzes = "2";
            d.FastLaps = "3";
            d.Starts = "12";
            // Only the last driver is a reserve.
            d.Role = i == count - 1 ? DriverRole.Reserve : DriverRole.Primary;
        })
    });

    public static TeamStandingsData TeamStandings(int count = 6) => Header(new TeamStandingsData
    {
        DriversData = Drivers<StandingsDriver>(count, (d, i) =>
        {
            d.Name = $"Team Name {i + 1}";
            d.Wins = $"{5 - i}";
            d.Silvers = "1";
            d.Bronzes = "2";
            d.FastLaps = "3";
            d.Starts = "12";
        })
    });

    public static LineupData Lineups(LineupsBasedType basedType, int count = 6) => Header(new LineupData
    {
        LineupsBasedType = basedType,
        DriversData = Drivers<LineupDriver>(count, (d, i) =>
        {
            d.ExtData1 = $"#{10 + i}";
            // The last two drivers are reserves; with a count of 1, the only driver is one.
            d.Role = i >= count - 2 ? DriverRole.Reserve : DriverRole.Primary;
        })
    });

    public static StatisticsData Statistics(int count = 6) => Header(new StatisticsData
    {
        EventHeader = "MONZA",
        EventPicturePath = Path.Combine(AppContext.BaseDirectory, "assets", "statistics", "statistics_icon.png"),
        FooterDescription = "Statistics by the league stewards",
        ColumnsData = new List<ColumnDataValues>
        {
            new() { Header = "Rating", Type = DataValueType.Rating },
            new() { Header = "Laps", Type = DataValueType.Number },
            new() { Header = "Stints", Type = DataValueType.Stints }
        },
        DriversData = Drivers<StatisticsDriver>(count, (d, i) =>
        {
            d.DataValues = new List<DataValue>
            {
                new() { Value = $"{9 - i}.0", LogicalType = DataValueType.Rating, Level = 1f - i * 0.15f },
                new() { Value = $"{30 + i}", LogicalType = DataValueType.Number }
            };
            d.Stints = Stints(i);
        })
    });
}
