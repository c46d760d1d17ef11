/*
 * Checks how the shared path manager resolves files against the folder tree the Themes fixture
 * builds in the working directory, first with the default theme current and then with the Neon,
 * Official Blue or Glow mod active. Every test reads and changes the same global
 * ObjectManager.PathManager and mod manager. Tests therefore switch mods only through
 * ThemeFolders, and Dispose puts the default back after each one. Expected and actual paths are
 * passed through Path.GetFullPath before comparing, because the manager may return relative paths
 * or paths with different separators.
 */
using RacingLeagueTools.SharedLibrary;
using RacingLeagueTools.SharedLibrary.Models;
using Xunit;

namespace RacingLeagueTools.Tests.SharedLibrary;

/// <summary>
/// Joins the fixture's collection, so the folders exist before the first test runs and these tests
/// never run alongside others in the same collection.
/// </summary>
[Collection("Themes")]
public class PathManagerTests : IDisposable
{
    /// <summary>
    /// Reads the global instance on every use, so each test sees the state the fixture and earlier
    /// mod switches left there.
    /// </summary>
    private static RacingLeagueTools.Interfaces.IPathManager Paths => ObjectManager.PathManager;

    /// <summary>
    /// xUnit builds and disposes a new instance per test. This therefore restores the default theme
    /// and inheritance even when a test fails after activating a mod or clearing
    /// IsUseDefaultThemeInheritance.
    /// </summary>
    public void Dispose() => ThemeFolders.ActivateDefault();

    /// <summary>
    /// Null is passed through, so a null result reaches Assert.Equal instead of making GetFullPath
    /// throw.
    /// </summary>
    private static string Full(string path) => path == null ? null : Path.GetFullPath(path);

    [Fact]
    public void InitCreatesTheUserFolders()
    {
        // The avatar folder has no property here, so it is checked by its literal relative path.
        foreach (var folder in new[] { Paths.DatabasesPath, Paths.BackupsPath, Paths.TempPath, Paths.LogsPath, Paths.StartupDataUserPath,
                     Paths.ModsPath, Paths.DriverBadgesUserPath, Paths.UpdatePath, "user/images/driver_avatars" })
            Assert.True(Directory.Exists(folder), folder);
        // TrimEnd lets a trailing slash on DatabasesPath still match the user/databases folder.
        Assert.Equal(Full("user/databases"), Full(Paths.DatabasesPath).TrimEnd('/'));
        // Walks every entry under the working directory and fails if any name contains a
        // backslash. A Windows separator used on a Unix file system would leave one inside a file
        // name.
        Assert.DoesNotContain(Directory.GetFileSystemEntries(".", "*", SearchOption.AllDirectories), p => p.Contains('\\'));
    }

    [Fact]
    public void AssetsAreFoundInTheActiveModFirstUnlessLockedToIt()
    {
        // The name bg without extension still finds bg.png, and a leading backslash on the next
        // name is tolerated.
        Assert.Equal(Full("assets/common/bg.png"), Full(Paths.GetPath("assets_common", "bg")));
        Assert.Equal(Full("assets/race_results/driver_line.png"), Full(Paths.GetPath("race_results", "\\driver_line.png")));
        // The space in the country name becomes an underscore, and the flag result is already
        // absolute, since it is compared without Full.
        Assert.Equal(Full("images/flags/United_Kingdom.png"), Paths.GetPath("flag", "United Kingdom"));
        // A missing file gives null from GetPath, GetRequiredPath throws InvalidDataException
        // instead, and an unknown path type throws ArgumentException.
        Assert.Null(Paths.GetPath("assets_common", "missing.png"));
        Assert.Throws<InvalidDataException>(() => Paths.GetRequiredPath("fonts", "missing.ttf"));
        Assert.Throws<ArgumentException>(() => Paths.GetPath("unknown", "bg.png"));

        // With Neon current, a file the mod holds wins over the app's assets folder, and one it
        // lacks falls back there.
        ThemeFolders.Activate("Neon");
        Assert.Equal(Full("user/mods/neon/assets/common/bg.png"), Full(Paths.GetPath("assets_common", "bg.png")));
        Assert.Equal(Full("assets/common/separator.png"), Full(Paths.GetPath("assets_common", "separator.png")));
        // The only_mod_files.txt marker locks lookups to the mod, so separator.png becomes null
        // while bg.png still resolves from the mod.
        ThemeFolders.Write("user/mods/neon/assets/common/only_mod_files.txt", "");
        try
        {
            Assert.Null(Paths.GetPath("assets_common", "separator.png"));
            Assert.NotNull(Paths.GetPath("assets_common", "bg.png"));
        }
        finally
        {
            // Removes the marker whether or not the asserts pass, so later tests see Neon without
            // the lock.
            File.Delete("user/mods/neon/assets/common/only_mod_files.txt");
        }

        // Official Blue lives under themes/official rather than user/mods and is found there.
        ThemeFolders.Activate("Official Blue");
        Assert.Equal(Full("themes/official/assets/common/bg.png"), Full(Paths.GetPath("assets_common", "bg.png")));
    }

    [Fact]
    public async Task LogosTryEachNameAndAvatarsOnlyTheUserFolder()
    {
        // The names after the type are tried in order: null and missing are skipped, and
        // red_bull_v1.2 matches red_bull_v1_2.png. The car type has no such file and gives null,
        // and an unknown type throws.
        Assert.Equal(Full("images/logos/teams/red_bull_v1_2.png"), Paths.GetLogoPath("team", null, "missing", "red_bull_v1.2"));
        Assert.Null(Paths.GetLogoPath("car", "red_bull_v1.2"));
        Assert.Throws<ArgumentException>(() => Paths.GetLogoPath("planet", "x"));

        // A separate manager, initialised from the app directory with the last flag set, must give
        // the same logo answers as the shared one.
        var cached = new PathManager();
        await cached.Init(ThemeFolders.Logger, UserDirectorySource.AppDirectory, true);
        Assert.NotNull(cached.GetLogoPath("team", "red_bull_v1.2"));
        Assert.Null(cached.GetLogoPath("car", "red_bull_v1.2"));

        // Avatars come only from user/images/driver_avatars. The second name exists only under
        // images/driver_avatars and gives null, as does an empty name.
        Assert.Equal(Full("user/images/driver_avatars/ann.png"), Paths.GetAvatarPath("ann"));
        Assert.Null(Paths.GetAvatarPath("bob"));
        Assert.Null(Paths.GetAvatarPath(""));
    }

    [Fact]
    public void RendererOptionsAndVarsComeDefaultFirstThenFromTheMod()
    {
        // With the default theme, option paths run global, then layout, then layer. Vars run
        // global_vars, then the layout's vars, with public_vars last.
        Assert.Equal(new[] { "global/options.json", "layouts/race/options.json", "layouts/race/layer1/options.json" },
            Relative(Paths.GetRendererOptionPaths("options.json", "layouts/race", "layer1"), Paths.RendererRootPath));
        Assert.Equal(new[] { "global/global_vars.json", "layouts/race/vars.json", "global/public_vars.json" },
            Relative(Paths.GetRendererVarsPaths("layouts/race"), Paths.RendererRootPath));

        // Glow sets UseDefaultLayouts, so the list holds the default global and layout options
        // followed by the mod's layout options. The mod's file comes last, at index 2.
        var glow = ThemeFolders.Activate("Glow");
        var options = Paths.GetRendererOptionPaths("options.json", "layouts/race");
        Assert.Equal(3, options.Count);
        Assert.Equal(Full("user/mods/glow/layouts/race/options.json"), Full(options[2]));
        // The default theme's vars come first, with the layer's file third. The list ends with the
        // mod's global and public vars, and the mod has no layout vars.json of its own.
        var vars = Paths.GetRendererVarsPaths("layouts/race", "layer1");
        Assert.Equal(Full("theme_default/layouts/race/layer1/vars.json"), Full(vars[2]));
        Assert.Equal(new[] { "global/global_vars.json", "global/public_vars.json" }, Relative(vars.Skip(4).ToList(), glow.Directory));

        // With inheritance off, every theme_default entry is dropped: only the mod's layout
        // options remain, and vars shrink to the mod's two global files.
        Paths.IsUseDefaultThemeInheritance = false;
        Assert.Equal(new[] { "layouts/race/options.json" }, Relative(Paths.GetRendererOptionPaths("options.json", "layouts/race"), glow.Directory));
        Assert.Equal(2, Paths.GetRendererVarsPaths("layouts/race").Count);
    }

    /// <summary>
    /// Normalises both sides first, so relative and absolute roots compare alike.
    /// </summary>
    private static IEnumerable<string> Relative(IEnumerable<string> paths, string root) =>
        paths.Select(p => Path.GetRelativePath(Full(root), Full(p)));

    [Fact]
    public void RendererComponentsBlocksAndLayoutsPreferTheMod()
    {
        // Only layer1 is listed, though notalayer is also a folder under race; of the two, only
        // layer1 holds layer.json.
        Assert.Equal(Full("theme_default/components/header.json"), Full(Paths.GetRendererComponentPath("header")));
        Assert.Equal(Full("theme_default/layouts/race/block.json"), Full(Paths.GetRendererBlockPath("race", "block.json")));
        Assert.Equal(new[] { "layer1" }, Paths.GetRendererLayersList("race"));
        Assert.Equal(Full("theme_default/layouts/race"), Full(Paths.GetRendererLayoutFullPath("race")));

        // In Glow the mod's header wins, and the footer it lacks comes from theme_default. A
        // missing component gives null.
        ThemeFolders.Activate("Glow");
        Assert.Equal(Full("user/mods/glow/components/header.json"), Full(Paths.GetRendererComponentPath("header")));
        Assert.Equal(Full("theme_default/components/footer.json"), Full(Paths.GetRendererComponentPath("footer")));
        Assert.Null(Paths.GetRendererComponentPath("missing"));
        // Blocks follow the same rule, with the layer block coming from the default. The layer
        // list is empty because the mod's race folder has no layer folder.
        Assert.Equal(Full("user/mods/glow/layouts/race/block.json"), Full(Paths.GetRendererBlockPath("race", "block.json")));
        Assert.Equal(Full("theme_default/layouts/race/layer1/layer.json"), Full(Paths.GetRendererBlockPath("race", "layer.json", "layer1")));
        Assert.Null(Paths.GetRendererBlockPath("race", "missing.json"));
        Assert.Empty(Paths.GetRendererLayersList("race"));
        Assert.Equal(Full("user/mods/glow/layouts/race"), Full(Paths.GetRendererLayoutFullPath("race")));
        // Glow's description sets IsNewRenderer and Neon's does not, hence true here and false
        // below.
        Assert.True(Paths.IsCurrentThemeMeetsNewRenderer());

        ThemeFolders.Activate("Neon");
        Assert.False(Paths.IsCurrentThemeMeetsNewRenderer());
    }

    [Fact]
    public async Task RendererAssetsFontsAndIndexedImages()
    {
        // Fonts are found by file name, an image path without extension gets .png, an absolute
        // path is returned unchanged, and a blank name gives null.
        Assert.Equal(Full("theme_default/fonts/theme.ttf"), Full(Paths.GetRendererAssetPath(AssetType.Font, "race", "theme.ttf")));
        Assert.Equal(Full("theme_default/images/logo.png"), Full(Paths.GetRendererAssetPath(AssetType.Image, "race", "images/logo")));
        var absolute = Full("images/flags/United_Kingdom.png");
        Assert.Equal(absolute, Paths.GetRendererAssetPath(AssetType.Image, "race", absolute));
        Assert.Null(Paths.GetRendererAssetPath(AssetType.Image, "race", " "));

        var glow = ThemeFolders.Activate("Glow");
        // This file is written after the mods were scanned, so UpdateIndex has to run before a
        // lookup can see it.
        ThemeFolders.Write("user/mods/glow/images/upper.PNG");
        await Paths.UpdateIndex();
        Assert.Equal(Full("user/mods/glow/fonts/theme.ttf"), Full(Paths.GetRendererAssetPath(AssetType.Font, "race", "theme.ttf")));
        Assert.Equal(Full("user/mods/glow/images/shared.png"), Full(Paths.GetRendererAssetPath(AssetType.Image, "race", "images/shared.png")));
        // a bare name: the mod's own image, else the default layout's image before the shared one
        Assert.Equal(Full("user/mods/glow/images/shared.png"), Full(Paths.GetRendererAssetPath(AssetType.Image, "race", "Shared")));
        Assert.Equal(Full("theme_default/layouts/race/images/logo.png"), Full(Paths.GetRendererAssetPath(AssetType.Image, "race", "logo.png")));
        Assert.Equal(Full("theme_default/images/logo.png"), Full(Paths.GetRendererAssetPath(AssetType.Image, "standings", "logo")));
        Assert.Null(Paths.GetRendererAssetPath(AssetType.Image, "race", "missing"));
        // The bare name upper matches upper.PNG, so the extension is compared without case.
        Assert.Equal(Full("user/mods/glow/images/upper.PNG"), Full(Paths.GetRendererAssetPath(AssetType.Image, "race", "upper")));
        // no layout: the shared images alone
        Assert.Equal(Full("user/mods/glow/images/shared.png"), Full(Paths.GetRendererAssetPath(AssetType.Image, null, "shared")));
    }

    [Fact]
    public void RendererListsOfLayoutsPublicVarsAndLocalizations()
    {
        // The layout lists give folder paths, reduced here to names. Localizations are listed by
        // name without extension: the default theme has default and english, Glow has english and
        // german.
        var defaultTheme = ObjectManager.ModManager.DefaultNewRendererMod;
        var glow = ThemeFolders.Mod("Glow");

        Assert.Equal(new[] { "race", "standings" }, Paths.GetRendererLayoutsDirectoriesList(defaultTheme).Select(Path.GetFileName).OrderBy(n => n));
        Assert.Equal(new[] { "race" }, Paths.GetRendererLayoutsDirectoriesList(glow).Select(Path.GetFileName));
        Assert.Equal(Full("user/mods/glow/global/public_vars.json"), Full(Paths.GetRendererPublicVarsPath(glow).Single()));
        Assert.Equal(new[] { "default", "english" }, Paths.GetRendererLocalizationsList(defaultTheme).OrderBy(n => n));
        Assert.Equal(new[] { "english", "german" }, Paths.GetRendererLocalizationsList(glow).OrderBy(n => n));

        // With the default theme, english has one path. Under Glow the mod's file follows the
        // default one, while german exists only in the mod.
        Assert.Single(Paths.GetRendererLocalizationPaths("english"));
        ThemeFolders.Activate("Glow");
        Assert.Equal(Full("user/mods/glow/localizations/english.json"), Full(Paths.GetRendererLocalizationPaths("english")[1]));
        Assert.Single(Paths.GetRendererLocalizationPaths("german"));
    }

    [Fact]
    public void FileHelpers()
    {
        // The text is lowercased, the space becomes an underscore and the hyphen is dropped, and
        // empty input throws.
        Assert.Equal("team_a1", Paths.AdaptStringToFileName("Team A-1"));
        Assert.Throws<ArgumentException>(() => Paths.AdaptStringToFileName(""));
        // The suffix goes before the extension of the file name only, and a folder named like the
        // file is left unchanged.
        Assert.Equal("user/temp/logo_dark.png", Paths.AddPrefixToFileName("user/temp/logo.png", "_dark"));
        Assert.Equal("user/logo/logo_dark.png", Paths.AddPrefixToFileName("user/logo/logo.png", "_dark"));

        ThemeFolders.Write("user/temp/copy-from/sub/a.json", "{}");
        ThemeFolders.Write("user/temp/copy-to/sub/a.json", "old");
        // Copies subfolders too and overwrites the existing target file.
        Paths.CopyFiles("user/temp/copy-from", "user/temp/copy-to");
        Assert.Equal("{}", File.ReadAllText("user/temp/copy-to/sub/a.json"));
        Assert.True(Paths.IsFileNonEmpty("user/temp/copy-to/sub/a.json"));
        // Write returns its path, so the zero-length file can be checked straight away.
        Assert.False(Paths.IsFileNonEmpty(ThemeFolders.Write("user/temp/empty.json", "")));

        // The resource is written under a lowercase name and read back as MOD_README, so names
        // match regardless of case. An unknown resource throws an ArgumentException or a subtype.
        Paths.WriteResourceToFile("mod_readme.txt", "user/temp/readme.txt", typeof(PathManager).Assembly);
        Assert.Equal(Paths.ReadResourceData<PathManager>("MOD_README.txt"), File.ReadAllText("user/temp/readme.txt"));
        Assert.Contains("mod", File.ReadAllText("user/temp/readme.txt"));
        Assert.ThrowsAny<ArgumentException>(() => Paths.WriteResourceToFile("missing.txt", "user/temp/x.txt", typeof(PathManager).Assembly));
    }
}
