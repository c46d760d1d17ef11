using RacingLeagueTools.Renderer;
using RacingLeagueTools.SharedLibrary;
using RacingLeagueTools.SharedLibrary.Models;
using Serilog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RacingLeagueTools.Tests;

/// <summary>
/// The host application's set-up, done once: working directory at the app folder, then the path
/// manager, the graphic settings and the mod manager.
/// </summary>
public static class Host
{
    private static readonly Lazy<Task> Setup = new(async () =>
    {
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        var logger = new LoggerConfiguration().CreateLogger();
        await ObjectManager.PathManager.Init(logger, UserDirectorySource.AppDirectory);
        await GraphicSettingsProvider.Init();
        await ObjectManager.ModManager.Init(logger, false);
    });

    public static Task InitAsync() => Setup.Value;
}
