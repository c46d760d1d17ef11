/*
 * Creates a mod and checks the graphic settings templates it receives. It then writes a
 * race-results override that widens the host by 300 pixels and changes the driver name font, and
 * compares renders made before and after activating the mod. The Themes collection keeps it from
 * running alongside the other theme-switching tests. Dispose returns to the default theme even
 * when an assertion fails.
 */
using System.Text.Json.Nodes;
using RacingLeagueTools.SharedLibrary;
using RacingLeagueTools.SharedLibrary.Models;
using RacingLeagueTools.Tests.SharedLibrary;
using Xunit;

namespace RacingLeagueTools.Tests.Renderer;

[Collection("Themes")]
public class ThemeGraphicSettingsTests : IDisposable
{
    public void Dispose() => ThemeFolders.ActivateDefault();

    [Fact]
    public async Task NewModGetsTemplatesAndItsSettingsOverrideTheDefaults()
    {
        var mod = await ObjectManager.ModManager.CreateMod(new ModDescription { Name = "Wide", Author = "Tester", VersionRaw = "1.0" }, CreatingModOptions.NoStructure);
        var templates = Path.Combine(mod.Directory, "render_graphic_settings", "templates");
        await ThemeFolders.WaitForAsync(Path.Combine(mod.Directory, "render_graphic_settings", "readme.txt"));
        foreach (var name in new[] { "base", "raceresults", "driverstandings", "teamstandings", "lineup", "statistics" })
            Assert.True(File.Exists(Path.Combine(templates, $"render_{name}.json")), name);

        // Rendered before the override file exists and before the mod is active, to serve as the
        // baseline.
        var defaults = await RenderedImage.RenderAsync(GraphicsData.RaceResults());

        var host = JsonNode.Parse(File.ReadAllText(Path.Combine(templates, "render_base.json")))!["ImageElements"]!["host"]!;
        host["PaddingRight"] = host["PaddingRight"]!.GetValue<int>() + 300;
        // Uses the race results template's driverName when it has one, otherwise the base
        // template's.
        var driverName = JsonNode.Parse(File.ReadAllText(Path.Combine(templates, "render_raceresults.json")))!["TextElements"]!["driverName"]
            ?? JsonNode.Parse(File.ReadAllText(Path.Combine(templates, "render_base.json")))!["TextElements"]!["driverName"]!;
        driverName["Font"] = "Formula1-Bold;20";
        var overrides = new JsonObject
        {
            ["ImageElements"] = new JsonObject { ["host"] = host.DeepClone() },
            ["TextElements"] = new JsonObject { ["driverName"] = driverName.DeepClone() }
        };
        File.WriteAllText(Path.Combine(mod.Directory, "render_graphic_settings", "render_raceresults.json"), overrides.ToJsonString());

        ThemeFolders.Activate("Wide");
        var themed = await RenderedImage.RenderAsync(GraphicsData.RaceResults());

        Assert.Equal(defaults.Image.Width + 300, themed.Image.Width);
        Assert.True(themed.Ink(0) < defaults.Ink(0), "the smaller driver name font");

        // The mod is deactivated first because RemoveMod refuses the current mod.
        ThemeFolders.ActivateDefault();
        ObjectManager.ModManager.RemoveMod(ThemeFolders.Mod("Wide"));
        await ObjectManager.ModManager.UpdateModList();
    }
}
