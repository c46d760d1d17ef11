/*
 * Builds the file tree the Themes collection's tests resolve paths against, in the test host's
 * working directory. It holds shipped flags, logos and avatars, a theme_default renderer theme
 * with race and standings layouts, an official theme under themes, and the user mods Neon and
 * Glow. xUnit creates the fixture once before the collection's first test and disposes it after
 * the last. The constructor writes every file before the path manager checks its directories and
 * the mod manager rescans, so Mod and Activate can find both mods. The static helpers let tests
 * write files and switch the current and render mod on the global ObjectManager.
 */
using RacingLeagueTools.SharedLibrary;
using RacingLeagueTools.SharedLibrary.Models;
using Serilog;
using Xunit;

namespace RacingLeagueTools.Tests.SharedLibrary;

/// <summary>
/// The empty class only ties the collection name to the fixture type.
/// </summary>
[CollectionDefinition("Themes")]
public class ThemesCollection : ICollectionFixture<ThemeFolders>
{
}

/// <summary>
/// Files in the app folder's shipped images and theme_default, an official theme and two user
/// mods, built in the app folder the host runs in; removed again afterwards, leaving the shipped
/// folders and the default theme current.
/// </summary>
public sealed class ThemeFolders : IDisposable
{
    /// <summary>
    /// A logger with no sinks, so the managers' log calls are discarded.
    /// </summary>
    public static readonly ILogger Logger = new LoggerConfiguration().CreateLogger();
    /// <summary>
    /// Folders deleted outright by Clean.
    /// </summary>
    private static readonly string[] Created = { "themes", "user" };
    /// <summary>
    /// Folders that stay in place; Clean empties everything in them except the .gitkeep
    /// placeholders.
    /// </summary>
    private static readonly string[] Shipped = { "images", "theme_default" };

    public ThemeFolders()
    {
        // The constructor cannot be async, so it blocks on host start-up. Clean then removes
        // whatever an earlier run left behind.
        Host.InitAsync().Wait();
        Clean();
        Write("images/flags/United_Kingdom.png");
        Write("images/logos/teams/red_bull_v1_2.png");
        Write("user/images/driver_avatars/ann.png");
        Write("images/driver_avatars/bob.png");
        // Activate finds this theme by the Name in its description, Official Blue.
        Write("themes/official/theme_description.json", "{\"Name\": \"Official Blue\", \"Author\": \"League\", \"Version\": \"1.0\"}");
        Write("themes/official/assets/common/bg.png");

        // Default files hold a from default body and Glow's a from mod body, so the source of a
        // file can be told by its content.
        foreach (var file in new[] { "global/options.json", "global/global_vars.json", "global/public_vars.json", "components/header.json",
                     "components/footer.json", "fonts/theme.ttf", "images/logo.png", "images/shared.png", "layouts/race/options.json",
                     "layouts/race/vars.json", "layouts/race/block.json", "layouts/race/images/logo.png", "layouts/race/layer1/layer.json",
                     "layouts/race/layer1/vars.json", "layouts/race/layer1/options.json", "layouts/race/notalayer/other.json",
                     "localizations/english.json", "localizations/default.json" })
            Write("theme_default/" + file, "{\"from\": \"default\"}");
        // Standings holds nothing but this description, yet the tests list it as a layout.
        Write("theme_default/layouts/race/layout_description.json", "{\"LayoutName\": \"Race\", \"RenderType\": \"RaceResults\"}");
        Write("theme_default/layouts/standings/layout_description.json", "{\"LayoutName\": \"Standings\", \"RenderType\": \"DriverStandings\"}");

        Write("user/mods/neon/mod_description.json", "{\"Name\": \"Neon\", \"Author\": \"Ann\", \"Version\": \"1.0\"}");
        Write("user/mods/neon/assets/common/bg.png");
        // IsNewRenderer and UseDefaultLayouts here drive Glow's renderer results in the tests:
        // new-renderer checks pass, and default files are inherited.
        Write("user/mods/glow/mod_description.json", "{\"Name\": \"Glow\", \"Author\": \"Bob\", \"Version\": \"1.0\", \"IsNewRenderer\": true, \"UseDefaultLayouts\": true}");
        foreach (var file in new[] { "global/global_vars.json", "global/public_vars.json", "components/header.json", "fonts/theme.ttf",
                     "images/shared.png", "layouts/race/options.json", "layouts/race/block.json", "localizations/english.json",
                     "localizations/german.json" })
            Write("user/mods/glow/" + file, "{\"from\": \"mod\"}");
        Write("user/mods/glow/layouts/race/layout_description.json", "{\"LayoutName\": \"Glow race\", \"RenderType\": \"RaceResults\"}");

        // Runs only after every file is written; otherwise the mod scan would miss Neon or Glow.
        ObjectManager.PathManager.CheckDirectories();
        ObjectManager.ModManager.Init(Logger, false).Wait();
    }

    /// <summary>
    /// The path must include a folder, since the folder part feeds CreateDirectory. Existing files
    /// are overwritten. The default content is non-empty text, so a written file counts as
    /// non-empty.
    /// </summary>
    public static string Write(string relativePath, string content = "png")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(relativePath)!);
        File.WriteAllText(relativePath, content);
        return relativePath;
    }

    /// <summary>
    /// Waits for a file that an event handler writes in the background.
    /// </summary>
    public static async Task WaitForAsync(string file)
    {
        // Polls up to 100 times at 50 ms, about five seconds, and returns without error if the
        // file never appears. The final delay gives the writer time to finish once the file
        // exists.
        for (var i = 0; i < 100 && !File.Exists(file); i++)
            await Task.Delay(50);
        await Task.Delay(50);
    }

    /// <summary>
    /// Single throws when no mod, or more than one, carries the name.
    /// </summary>
    public static ModDescription Mod(string name) => ObjectManager.ModManager.GetMods().Single(m => m.Name == name);

    /// <summary>
    /// Makes the mod current and the one the renderers draw with, as the host does at start-up.
    /// </summary>
    public static ModDescription Activate(string name)
    {
        // Switches by unique name, then copies the current mod into ActiveRenderMod, so both
        // lookups and rendering use it.
        var mod = Mod(name);
        ObjectManager.ModManager.SetCurrentMod(ObjectManager.ModManager.GetModUniqueName(mod));
        ObjectManager.ModManager.ActiveRenderMod = ObjectManager.ModManager.CurrentMod;
        return ObjectManager.ModManager.CurrentMod;
    }

    public static void ActivateDefault()
    {
        // Inheritance is reset too, because one test turns it off. A null current mod leaves the
        // default theme in effect.
        ObjectManager.PathManager.IsUseDefaultThemeInheritance = true;
        ObjectManager.ModManager.SetCurrentMod(null);
        ObjectManager.ModManager.ActiveRenderMod = ObjectManager.ModManager.CurrentMod;
    }

    private static void Clean()
    {
        foreach (var directory in Created.Where(Directory.Exists))
            Directory.Delete(directory, true);
        // Each shipped folder keeps its placeholder; what the fixture added inside it goes.
        foreach (var folder in Shipped.SelectMany(d => Directory.GetFiles(d, ".gitkeep", SearchOption.AllDirectories)).Select(Path.GetDirectoryName).ToList())
        {
            foreach (var file in Directory.GetFiles(folder!).Where(f => Path.GetFileName(f) != ".gitkeep"))
                File.Delete(file);
            foreach (var directory in Directory.GetDirectories(folder!))
                Directory.Delete(directory, true);
        }
    }

    public void Dispose()
    {
        // Rechecks directories and rescans mods after deleting, so the shared managers stop
        // listing the removed mods.
        Clean();
        ObjectManager.PathManager.CheckDirectories();
        ObjectManager.ModManager.Init(Logger, false).Wait();
    }
}
