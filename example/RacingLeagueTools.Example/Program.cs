/*
 * Initialises the path manager, the graphic settings and the mod manager in that order. It then
 * builds one RaceResultsData, hands it to the renderer with the default theme and prints the
 * output path. The output path is made absolute before the working directory moves to the app
 * folder. A relative argument such as race.png therefore resolves against the folder the program
 * was started from.
 */
using RacingLeagueTools.DAL.Entities.Base;
using RacingLeagueTools.Renderer;
using RacingLeagueTools.SharedLibrary;
using RacingLeagueTools.SharedLibrary.Models;
using Serilog;

// Renders one race results graphic, from data built here, to the file named by the argument.
var outputFile = Path.GetFullPath(args.Length > 0 ? args[0] : "race.png");

// The host's set-up: fonts and assets are found relative to the app folder.
Directory.SetCurrentDirectory(AppContext.BaseDirectory);
// No sinks are configured, so the log events the managers write go nowhere.
var logger = new LoggerConfiguration().CreateLogger();
await ObjectManager.PathManager.Init(logger, UserDirectorySource.AppDirectory);
await GraphicSettingsProvider.Init();
// false is isPreferNewRenderer; the current mod name and theme language stay null.
await ObjectManager.ModManager.Init(logger, false);

var data = new RaceResultsData
{
    LeagueName = "Example League",
    SeasonName = "Season 1",
    MainHeader = "RACE RESULTS",
    SessionInfo = "Silverstone",
    ProgressSeason = "Race 3/10",
    WeatherInfo = "Clear",
    WeatherType = WeatherType.Clear,
    FastLapInfo = new ImageBadgeData { Header = "FASTEST LAP", Driver = "A. Driver", Data = "1:27.097", Tyres = TyresType.Soft },
    DriversData = new List<RaceResultsDriver>
    {
        new() { Position = "1", Name = "A. Driver", Team = "Red Team", TeamColor = new ColorRgb(200, 30, 45), MainValue = new DataValue { Value = "45:12.301" }, FastestLap = "1:27.097", FastestLapTyres = TyresType.Soft, Points = "25", PositionJump = 2 },
        new() { Position = "2", Name = "B. Driver", Team = "Blue Team", TeamColor = new ColorRgb(30, 90, 200), MainValue = new DataValue { Value = "+3.214" }, FastestLap = "1:27.530", FastestLapTyres = TyresType.Medium, Points = "18", PenaltyGame = "+5s" },
        new() { Position = "3", Name = "C. Driver", Team = "Green Team", TeamColor = new ColorRgb(40, 160, 70), MainValue = new DataValue { Value = "+9.870" }, FastestLap = "1:27.911", FastestLapTyres = TyresType.Hard, Points = "15", PositionJump = -1 },
    }
};

new Renderer().Render(RenderTheme.Default, outputFile, data);
Console.WriteLine(outputFile);
