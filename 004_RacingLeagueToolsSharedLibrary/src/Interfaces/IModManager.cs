/*
 * Declares the mod service: the current, default and active render mods, events that carry the
 * affected mod in ModChangedArgs, and calls to list, create, update, archive and remove mods,
 * switch localization, and read layouts and public variables. Init takes a logger and a renderer
 * preference, and the mod name and theme language default to null; the example program passes only
 * the first two.
 */
using RacingLeagueTools.SharedLibrary.Models;
using Serilog;

namespace RacingLeagueTools.SharedLibrary.Interfaces;

public delegate void ModChanged(object sender, ModChangedArgs args);

public class ModChangedArgs : EventArgs
{
    public ModChangedArgs(ModDescription mod)
    {
        Mod = mod;
    }

    /// <summary>
    /// Set only by the constructor, because the property has no setter.
    /// </summary>
    public ModDescription Mod { get; }
}

public interface IModManager
{
    ModDescription CurrentMod { get; set; }
    ModDescription DefaultNewRendererMod { get; }
    ModDescription ActiveRenderMod { get; set; }

    event ModChanged CurrentModChanged;
    event ModChanged CreatedNewMod;

    Task Init(ILogger logger, bool isPreferNewRenderer, string currentModName = null, string themeLanguage = null);
    IList<ModDescription> GetMods();
    void RemoveMod(ModDescription mod);
    Task<bool> ArchiveMod(ModDescription mod);
    Task UpdateMod(ModDescription mod);
    Task<ModDescription> CreateMod(ModDescription mod, CreatingModOptions options);
    Task UpdateModList(string activeLocalization = null, string currentModUniqueName = null);
    void SetCurrentMod(string modUniqueName);
    string GetModUniqueName(ModDescription mod);
    ModDescription GetModByUniqueName(string uniqueName);
    /// <summary>
    /// There are two overloads: this one finds the mod by its unique name, and the next takes the
    /// ModDescription itself.
    /// </summary>
    void UpdateActiveLocalization(string modUniqueName, string localizaton);
    void UpdateActiveLocalization(ModDescription mod, string localization);
    Task<IReadOnlyList<LayoutDescription>> GetLayouts(ModDescription mod);
    Task<Dictionary<string, object>> GetPublicVars(ModDescription mod);
    Task SavePublicVars(ModDescription mod);
}
