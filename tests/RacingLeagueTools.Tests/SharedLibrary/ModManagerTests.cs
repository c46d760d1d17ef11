/*
 * Exercises the shared ModManager from ObjectManager against the fixture themes that ThemeFolders
 * provides. It covers listing and choosing the current theme, change and creation events, creating
 * mods with each folder structure, refusing bad names, archiving and importing zips, removal
 * rules, localization fallback, default layouts and public variables. Mods are picked by
 * "Author|Name" strings or by ThemeFolders.Mod. Every test changes the same manager and folders,
 * so the class sits in the Themes collection, tests put back what they change, and Dispose
 * reactivates the default theme.
 */
using System.IO.Compression;
using RacingLeagueTools.SharedLibrary;
using RacingLeagueTools.SharedLibrary.Interfaces;
using RacingLeagueTools.SharedLibrary.Models;
using Xunit;

namespace RacingLeagueTools.Tests.SharedLibrary;

[Collection("Themes")]
public class ModManagerTests : IDisposable
{
    private static IModManager Mods => ObjectManager.ModManager;

    public void Dispose() => ThemeFolders.ActivateDefault();

    /// <summary>
    /// Graphic settings are written into an old-renderer mod's render_graphic_settings folder after
    /// creation. The helper waits for its readme.txt before deleting the mod, and new-renderer mods
    /// skip the wait. UpdateModList then refreshes the list.
    /// </summary>
    internal static async Task RemoveAsync(ModDescription mod)
    {
        if (!mod.IsNewRenderer)
            await ThemeFolders.WaitForAsync(Path.Combine(mod.Directory, "render_graphic_settings", "readme.txt"));
        Mods.RemoveMod(mod);
        await Mods.UpdateModList();
    }

    [Fact]
    public async Task InitListsThemesInOrderAndFallsBackToThePreferredDefault()
    {
        var names = Mods.GetMods().Select(m => m.Name)
            .Where(n => n.StartsWith("Default") || n is "Official Blue" or "Glow" or "Neon");
        // Both defaults come first, the old renderer's before the new one's, then the fixture
        // themes in the listed order.
        Assert.Equal(new[] { "Default theme (old renderer)", "Default theme", "Official Blue", "Glow", "Neon" }, names);
        Assert.True(Mods.CurrentMod.IsDefaultTheme && !Mods.CurrentMod.IsNewRenderer);

        try
        {
            // Init with true and a known id makes that mod both current and the active render mod.
            // Exactly one mod is left flagged IsCurrent.
            await Mods.Init(ThemeFolders.Logger, true, "Ann|Neon");
            Assert.Equal("Neon", Mods.CurrentMod.Name);
            Assert.Same(Mods.CurrentMod, Mods.ActiveRenderMod);
            Assert.Single(Mods.GetMods(), m => m.IsCurrent);

            // An unknown id with the same flag falls back to the new-renderer default theme.
            await Mods.Init(ThemeFolders.Logger, true, "Nobody|Unknown");
            Assert.True(Mods.CurrentMod.IsDefaultTheme && Mods.CurrentMod.IsNewRenderer);
        }
        finally
        {
            // Re-initialising with false brings back the old-renderer default that the other tests
            // start from.
            await Mods.Init(ThemeFolders.Logger, false);
        }
    }

    [Fact]
    public void SetCurrentModRaisesCurrentModChanged()
    {
        ModDescription changed = null;
        ModChanged handler = (_, args) => changed = args.Mod;
        Mods.CurrentModChanged += handler;
        try
        {
            Mods.SetCurrentMod("Bob|Glow");
        }
        finally
        {
            Mods.CurrentModChanged -= handler;
        }

        Assert.Equal("Glow", changed.Name);
        Assert.Same(changed, Mods.CurrentMod);
        Assert.True(changed.IsCurrent);
    }

    /// <summary>
    /// Each case gives semicolon-separated paths that must exist and paths that must not. For the
    /// old renderer, NoStructure copies neither assets nor fonts, DirectoriesStructure copies
    /// folders but not their files, AssetsFileStructure adds asset files but no font or flag files,
    /// and AllFilesStructure copies everything. The new-renderer cases go from top-level folders,
    /// to images, global and localization files, to every file including layouts and components.
    /// </summary>
    [Theory]
    [InlineData(false, CreatingModOptions.NoStructure, "", "assets;fonts")]
    [InlineData(false, CreatingModOptions.DirectoriesStructure, "assets/common/tyres;fonts;images/flags", "assets/common/bg.png;fonts/Formula1-Bold.ttf")]
    [InlineData(false, CreatingModOptions.AssetsFileStructure, "assets/common/tyres/tyres_soft.png;images/flags", "fonts/Formula1-Bold.ttf;images/flags/United_Kingdom.png")]
    [InlineData(false, CreatingModOptions.AllFilesStructure, "assets/common/bg.png;fonts/Formula1-Bold.ttf;images/flags/United_Kingdom.png", "")]
    [InlineData(true, CreatingModOptions.DirectoriesStructure, "components;fonts;images;global;layouts;localizations", "layouts/race;images/logo.png")]
    [InlineData(true, CreatingModOptions.AssetsFileStructure, "images/logo.png;global/options.json;localizations/english.json;layouts", "layouts/race;components/header.json;fonts/theme.ttf")]
    [InlineData(true, CreatingModOptions.AllFilesStructure, "layouts/race/layer1/layer.json;components/header.json;fonts/theme.ttf", "")]
    public async Task CreateModCopiesTheChosenStructure(bool isNewRenderer, CreatingModOptions options, string present, string absent)
    {
        ModDescription created = null;
        ModChanged handler = (_, args) => created = args.Mod;
        Mods.CreatedNewMod += handler;
        ModDescription mod;
        try
        {
            mod = await Mods.CreateMod(new ModDescription { Name = $"Made {options}", Author = "Tester", VersionRaw = "1.0", IsNewRenderer = isNewRenderer }, options);
        }
        finally
        {
            Mods.CreatedNewMod -= handler;
        }

        Assert.Same(mod, created);
        // The folder name is the author and the name, lowercased and joined by underscores:
        // "Tester" and "Made DirectoriesStructure" give tester_made_directoriesstructure.
        Assert.Equal(Path.Combine(ObjectManager.PathManager.ModsPath, $"tester_made_{options.ToString().ToLower()}"), mod.Directory);
        Assert.Contains(Mods.GetMods(), m => m.Name == mod.Name && m.IsNewRenderer == isNewRenderer);
        Assert.True(File.Exists(Path.Combine(mod.Directory, "mod_description.json")));
        Assert.Contains("mod", File.ReadAllText(Path.Combine(mod.Directory, "readme.txt")));
        foreach (var path in present.Split(';', StringSplitOptions.RemoveEmptyEntries))
            Assert.True(Path.Exists(Path.Combine(mod.Directory, path)), path);
        foreach (var path in absent.Split(';', StringSplitOptions.RemoveEmptyEntries))
            Assert.False(Path.Exists(Path.Combine(mod.Directory, path)), path);

        await RemoveAsync(Mods.GetMods().Single(m => m.Name == mod.Name));
    }

    [Fact]
    public async Task CreateModRefusesMissingNamesAndDuplicates()
    {
        // An empty name or a missing author is invalid data. Neon's own author and name in other
        // letter case is a conflict.
        await Assert.ThrowsAsync<InvalidDataException>(() => Mods.CreateMod(new ModDescription { Name = "", Author = "Tester" }, CreatingModOptions.NoStructure));
        await Assert.ThrowsAsync<InvalidDataException>(() => Mods.CreateMod(new ModDescription { Name = "Nameless" }, CreatingModOptions.NoStructure));
        await Assert.ThrowsAsync<InvalidOperationException>(() => Mods.CreateMod(new ModDescription { Name = "NEON", Author = "ann" }, CreatingModOptions.NoStructure));
        // An existing tester_taken folder blocks creation even though no listed mod owns it. The
        // path is relative to the working directory that holds user/mods.
        Directory.CreateDirectory("user/mods/tester_taken");
        await Assert.ThrowsAsync<InvalidOperationException>(() => Mods.CreateMod(new ModDescription { Name = "Taken", Author = "Tester" }, CreatingModOptions.NoStructure));
        Directory.Delete("user/mods/tester_taken");
    }

    [Fact]
    public async Task UpdateModWritesTheDescription()
    {
        var neon = ThemeFolders.Mod("Neon");
        neon.Description = "Bright colours";
        await Mods.UpdateMod(neon);

        Assert.Contains("Bright colours", File.ReadAllText("user/mods/neon/mod_description.json"));
        Assert.Equal("Bright colours", ThemeFolders.Mod("Neon").Description);
    }

    private static void Zip(string file, IDictionary<string, string> entries)
    {
        using var zip = ZipFile.Open(file, ZipArchiveMode.Create);
        foreach (var (name, content) in entries)
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write(content);
        }
    }

    private static string Description(string name, string version) => $"{{\"Name\": \"{name}\", \"Author\": \"Ann\", \"Version\": \"{version}\"}}";

    [Fact]
    public async Task ArchivedAndDroppedZipsAreImportedOrUpgradeOnlyToAHigherVersion()
    {
        // Archives go into user/ as author_name.zip. The built-in new-renderer default cannot be
        // archived.
        Assert.True(await Mods.ArchiveMod(ThemeFolders.Mod("Neon")));
        Assert.True(File.Exists("user/ann_neon.zip"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => Mods.ArchiveMod(Mods.DefaultNewRendererMod));

        // Four zips are dropped into user/mods. The first is a 2.0 Neon that should replace the
        // installed one, the second a 0.5 neon in other letter case that should not. The third is
        // a mod nested one folder deep under top/, and the fourth has an entry that climbs out of
        // its folder.
        Zip("user/mods/neon_v2.zip", new Dictionary<string, string> { ["mod_description.json"] = Description("Neon", "2.0"), ["assets/common/extra.png"] = "png" });
        Zip("user/mods/neon_old.zip", new Dictionary<string, string> { ["mod_description.json"] = Description("neon", "0.5"), ["assets/common/older.png"] = "png" });
        Zip("user/mods/imported.zip", new Dictionary<string, string> { ["top/mod_description.json"] = Description("Imported", "1.0"), ["top/assets/common/bg.png"] = "png" });
        Zip("user/mods/climbing.zip", new Dictionary<string, string> { ["mod_description.json"] = Description("Climber", "1.0"), ["../../escaped.txt"] = "x" });
        await Mods.UpdateModList();

        // The list update consumes every dropped zip except the climbing one, the lower version
        // included, though that version's files are not applied.
        Assert.DoesNotContain(Directory.GetFiles("user/mods", "*.zip"), f => !f.EndsWith("climbing.zip"));
        Assert.True(File.Exists("user/mods/neon/assets/common/extra.png"));
        Assert.False(File.Exists("user/mods/neon/assets/common/older.png"));
        var imported = ThemeFolders.Mod("Imported");
        Assert.True(File.Exists(Path.Combine(imported.Directory, "assets/common/bg.png")));
        // The climbing archive is left in place, its mod is not listed, and nothing escapes into
        // user/.
        Assert.True(File.Exists("user/mods/climbing.zip"));
        Assert.DoesNotContain(Mods.GetMods(), m => m.Name == "Climber");
        Assert.False(File.Exists("user/escaped.txt"));
        Assert.True(File.Exists("user/ann_neon.zip"), "the archive outlives a list update");

        File.Delete("user/mods/climbing.zip");
        File.Delete("user/ann_neon.zip");
        // An imported mod gets no graphic settings written, so there is nothing to wait for.
        Mods.RemoveMod(imported);
        await Mods.UpdateModList();
    }

    [Fact]
    public async Task RemoveModRefusesTheCurrentMod()
    {
        // Write returns the path of the file it created, which is checked at the end to confirm
        // removal deleted it.
        var copy = ThemeFolders.Write("user/mods/spare/mod_description.json", Description("Spare", "1.0"));
        await Mods.UpdateModList();
        ThemeFolders.Activate("Spare");
        // The current mod cannot be removed, so Spare is deactivated before its real removal
        // below.
        Assert.Throws<InvalidOperationException>(() => Mods.RemoveMod(Mods.CurrentMod));

        ThemeFolders.ActivateDefault();
        // The new-renderer default is refused too, and the renderer root folder survives the
        // attempt.
        Assert.Throws<InvalidOperationException>(() => Mods.RemoveMod(Mods.DefaultNewRendererMod));
        Assert.True(Directory.Exists(ObjectManager.PathManager.RendererRootPath));
        Mods.RemoveMod(ThemeFolders.Mod("Spare"));
        Assert.False(File.Exists(copy));
    }

    [Fact]
    public void LocalizationIsTheRequestedElseEnglishElseDefault()
    {
        var glow = ThemeFolders.Mod("Glow");
        // The requested name is stored lowercased. French, which Glow lacks, falls back to
        // english, and Neon, which holds only default, gets default for any request.
        Mods.UpdateActiveLocalization(glow, "German");
        Assert.Equal("german", glow.ActiveLocalization);
        Mods.UpdateActiveLocalization("Bob|Glow", "French");
        Assert.Equal("english", glow.ActiveLocalization);

        var neon = ThemeFolders.Mod("Neon");
        Assert.Equal(new[] { "default" }, neon.Localizations);
        Mods.UpdateActiveLocalization(neon, "German");
        Assert.Equal("default", neon.ActiveLocalization);
    }

    [Fact]
    public async Task NewRendererModTakesDefaultLayoutsForRenderTypesItLacks()
    {
        var glow = ThemeFolders.Mod("Glow");
        // Glow's list shows two layouts, yet GetLayouts reads only one, and switching
        // IsUseDefaultLayouts off leaves one, so the standings entry comes from the defaults. Neon
        // covers eight render types.
        Assert.Equal(new[] { "DriverStandings:standings", "RaceResults:race" },
            glow.Layouts.Select(l => $"{l.RenderType}:{l.DirectoryName}").OrderBy(l => l));
        Assert.Equal("Glow race", glow.Layouts.Single(l => l.RenderType == RenderType.RaceResults).LayoutName);
        Assert.Single(await Mods.GetLayouts(glow));
        Assert.Equal(8, ThemeFolders.Mod("Neon").Layouts.Select(l => l.RenderType).Distinct().Count());

        glow.IsUseDefaultLayouts = false;
        await Mods.UpdateMod(glow);
        Assert.Single(ThemeFolders.Mod("Glow").Layouts);
        // Fetched again after the update, then the flag is restored so later tests see Glow as the
        // fixture made it.
        glow = ThemeFolders.Mod("Glow");
        glow.IsUseDefaultLayouts = true;
        await Mods.UpdateMod(glow);
    }

    [Fact]
    public async Task PublicVarsAreReadAndSaved()
    {
        var glow = ThemeFolders.Mod("Glow");
        // The fixture gives "from" as "mod" in Glow and as "default" in the default theme.
        Assert.Equal("mod", glow.PublicProperties["from"].ToString());
        Assert.Equal("default", (await Mods.GetPublicVars(Mods.DefaultNewRendererMod))["from"].ToString());

        glow.PublicProperties["accent"] = "red";
        await Mods.SavePublicVars(glow);
        var saved = await Mods.GetPublicVars(glow);
        Assert.Equal("red", saved["accent"].ToString());
        // Saving adds accent without losing the existing from value.
        Assert.Equal("mod", saved["from"].ToString());
    }
}

/// <summary>
/// Outside the theme fixture, so the app folder holds only the folders the build ships.
/// </summary>
public class ShippedFoldersTests
{
    [Fact]
    public async Task CreateModWorksOnTheShippedFolders()
    {
        await Host.InitAsync();
        // For each renderer kind, every structure option except NoStructure must give the new mod
        // the top-level folders the build ships.
        foreach (var (isNewRenderer, folders) in new[] { (false, "assets;fonts;images"), (true, "components;fonts;images;global;layouts;localizations") })
        {
            foreach (var options in new[] { CreatingModOptions.DirectoriesStructure, CreatingModOptions.AssetsFileStructure, CreatingModOptions.AllFilesStructure })
            {
                var mod = await ObjectManager.ModManager.CreateMod(new ModDescription { Name = $"Shipped {isNewRenderer} {options}", Author = "Tester", VersionRaw = "1.0", IsNewRenderer = isNewRenderer }, options);
                foreach (var folder in folders.Split(';'))
                    Assert.True(Directory.Exists(Path.Combine(mod.Directory, folder)), folder);
                // Removal goes through the shared helper, so old-renderer mods finish receiving
                // graphic settings before they are deleted.
                await ModManagerTests.RemoveAsync(mod);
            }
        }
    }
}
