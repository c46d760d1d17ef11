/*
 * Keeps the list of render themes and mods found on disk, picks which one is current, and creates,
 * archives, removes and updates them. UpdateModList is the central refresh: it first unpacks zip
 * archives dropped into the mods folder, then reads description files from the themes and mods
 * folders, adds two built-in default themes, sorts the result, fills each entry's layouts,
 * localizations and public variables, and restores the current mod by its "Author|Name" key. Init
 * sets the logger, renderer preference and theme language that this refresh reads.
 * CurrentModChanged is raised on every SetCurrentMod call, and CreatedNewMod after CreateMod.
 */
using ObjectManager = RacingLeagueTools.SharedLibrary.ObjectManager;
using Serilog;
using RacingLeagueTools.SharedLibrary.Interfaces;
using RacingLeagueTools.SharedLibrary.Models;
using System.Reflection;
using RacingLeagueTools.MainApp.Utils;

namespace RacingLeagueTools.SharedLibrary.Managers;

internal class ModManager : IModManager
{
    private ILogger _logger;

    public const string ModDescriptionFileName = "mod_description.json";
    /// <summary>
    /// The chosen mod; the CurrentMod setter keeps it in step with the IsCurrent flags of the list
    /// entries.
    /// </summary>
    private ModDescription _currentMod;
    /// <summary>
    /// Set from CurrentMod only in Init, so later changes of the current mod do not reach it here.
    /// </summary>
    private ModDescription _activeRenderMod;

    /// <summary>
    /// Decides which of the two built-in default themes is used when no mod is chosen or the saved
    /// key matches nothing.
    /// </summary>
    private bool _isPreferNewRenderer;
    /// <summary>
    /// Language handed to UpdateActiveLocalization for every mod on each refresh; replaced when
    /// UpdateModList gets a non-null localization.
    /// </summary>
    private string _themeLanguage;
    
    public ModDescription CurrentMod
    {
        get => _currentMod;
        // A null value leaves _currentMod null but flags the default theme that matches the
        // renderer preference; Single throws unless the list holds exactly one such default, as it
        // does after UpdateModList.
        set
        {
            _currentMod = value;
            // Every flag is cleared first so the new choice is not left flagged alongside an
            // earlier one.
            foreach (var m in _modDescriptions.Where(m => m.IsCurrent)) m.IsCurrent = false;

            if (value == null)
            {
                if (!_isPreferNewRenderer)
                    _modDescriptions.Single(m => m.IsDefaultTheme && !m.IsNewRenderer).IsCurrent = true;
                else
                    _modDescriptions.Single(m => m.IsDefaultTheme && m.IsNewRenderer).IsCurrent = true;
            }
            else
            {
                // The object is flagged even when it is not an entry of the current list.
                _currentMod.IsCurrent = true;
            }
        }
    }

    /// <summary>
    /// Throws unless exactly one new-renderer default is listed; UpdateModList adds one on each
    /// refresh.
    /// </summary>
    public ModDescription DefaultNewRendererMod =>
        _modDescriptions.Single(m => m.IsDefaultTheme && m.IsNewRenderer);

    public ModDescription ActiveRenderMod
    {
        get => _activeRenderMod;
        set => _activeRenderMod = value;
    }

    public event ModChanged CurrentModChanged;

    protected void OnCurrentModChanged(ModDescription mod)
    {
        CurrentModChanged?.Invoke(this, new ModChangedArgs(mod));
    }

    public event ModChanged CreatedNewMod;

    protected void OnCreatedNewMod(ModDescription mod)
    {
        CreatedNewMod?.Invoke(this, new ModChangedArgs(mod));
    }

    /// <summary>
    /// The preference and logger are stored before the refresh because the default-theme fallback
    /// reads _isPreferNewRenderer and failed description reads log through _logger.
    /// </summary>
    public async Task Init(ILogger logger, bool isPreferNewRenderer,
        string currentModName = null, string themeLanguage = null)
    {
        _isPreferNewRenderer = isPreferNewRenderer;
        _themeLanguage = themeLanguage;
        _logger = logger;
        await UpdateModList(_themeLanguage, currentModName);
        // Assigned after the refresh, so it holds the resolved entry, which is the default theme
        // when currentModName matches nothing.
        ActiveRenderMod = CurrentMod;
    }

    /// <summary>
    /// UpdateModList clears and refills this same instance, so a list obtained from GetMods keeps
    /// seeing later refreshes.
    /// </summary>
    private IList<ModDescription> _modDescriptions = new List<ModDescription>();

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public IList<ModDescription> GetMods()
    {
        return _modDescriptions;
    }

    /// <summary>
    /// The current mod and the default themes are refused; the folder is deleted recursively, and
    /// the entry stays in the list until the next UpdateModList.
    /// </summary>
    public void RemoveMod(ModDescription mod)
    {
        if (mod.IsCurrent || mod.IsDefaultTheme)
            throw new InvalidOperationException();
        
        var dir = new DirectoryInfo(mod.Directory);
        dir.Delete(true);
    }

    /// <summary>
    /// The zip goes into the user folder, not into ModsPath, which CheckModArchives scans and
    /// empties of zips on the next list update.
    /// </summary>
    public async Task<bool> ArchiveMod(ModDescription mod)
    {
        if (mod.IsDefaultTheme)
            throw new InvalidOperationException();
        
        var dirPath = mod.Directory;
        var filePath = Path.Combine(ObjectManager.PathManager.UserDirectory, ObjectManager.PathManager.AdaptStringToFileName(mod.Author + "_" + mod.Name) + ".zip");
        return await Compressor.CompressFolderAsync(dirPath, filePath);
    }

    /// <summary>
    /// Writes the description into mod.Directory and rebuilds the whole list from disk, so list
    /// entries become new objects; the current mod is looked up again by the key computed from
    /// CurrentMod.
    /// </summary>
    public async Task UpdateMod(ModDescription mod)
    {
        await WriteModDescription(mod);
        await UpdateModList();
    }

    public async Task<ModDescription> CreateMod(ModDescription mod, CreatingModOptions options)
    {
        // Name and author are both needed because they form the folder name and the unique key.
        if (string.IsNullOrEmpty(mod.Name) || string.IsNullOrEmpty(mod.Author))
            throw new InvalidDataException();
        
        // The duplicate check ignores case on both parts, so "blue" by "Ann" clashes with "Blue"
        // by "ann".
        if (_modDescriptions.FirstOrDefault(m =>
                m.Name.ToLower().Equals(mod.Name.ToLower()) && m.Author.ToLower().Equals(mod.Author.ToLower())) !=
            null)
        {
            throw new InvalidOperationException();
        }

        var directory = GetDirectoryNameForMod(mod);
        // A folder can exist without being listed, for example one lacking a description file, or
        // another pair whose adapted name comes out the same.
        if (Directory.Exists(directory))
            throw new InvalidOperationException();

        Directory.CreateDirectory(directory);

        mod.Directory = directory;
        await WriteModDescription(mod);

        // Copying runs on a thread-pool thread; an option not in the switch copies nothing, as
        // NoStructure does.
        await Task.Run(() =>
        {
            switch (options)
            {
                case CreatingModOptions.NoStructure:
                    break;
                case CreatingModOptions.DirectoriesStructure:
                    CopyDirectoriesStructure(directory, mod.IsNewRenderer);
                    break;
                case CreatingModOptions.AssetsFileStructure:
                    CopyOnlyAssetsFilesStructure(directory, mod.IsNewRenderer);
                    break;
                case CreatingModOptions.AllFilesStructure:
                    CopyAllFilesStructure(directory, mod.IsNewRenderer);
                    break;
            }
        });

        // The readme comes from a resource embedded in this assembly.
        ObjectManager.PathManager.WriteResourceToFile("mod_readme.txt",
            Path.Combine(mod.Directory, "readme.txt"),
            Assembly.GetExecutingAssembly());
        
        // The refresh reads the new mod from disk, so the returned object is the caller's instance
        // rather than the list entry.
        await UpdateModList();
        OnCreatedNewMod(mod);
        return mod;
    }

    private async Task WriteModDescription(ModDescription mod)
    {
        var path = Path.Combine(mod.Directory, ModDescriptionFileName);
        await JsonSerializer.SerializeAsync(mod, path);
    }

    /// <summary>
    /// Creates empty folders only: old-renderer folders mirror AppDirectory, and new-renderer ones
    /// come from RendererRootPath with only the top folder of each made.
    /// </summary>
    private void CopyDirectoriesStructure(string destinationDirectory, bool isNewRenderer)
    {
        if (!isNewRenderer)
        {
            CopyDirectoryStructure("assets", destinationDirectory);
            CopyDirectoryStructure("fonts", destinationDirectory);
            CopyDirectoryStructure("images", destinationDirectory);
        }
        else
        {
            CopyDirectoryStructureNewRenderer("components", destinationDirectory, false);
            CopyDirectoryStructureNewRenderer("fonts", destinationDirectory, false);
            CopyDirectoryStructureNewRenderer("images", destinationDirectory, false);
            CopyDirectoryStructureNewRenderer("global", destinationDirectory, false);
            CopyDirectoryStructureNewRenderer("layouts", destinationDirectory, false);
            CopyDirectoryStructureNewRenderer("localizations", destinationDirectory, false);
        }
    }

    /// <summary>
    /// Copies files for assets (old renderer) or images, global and localizations (new renderer),
    /// and only folders for the rest.
    /// </summary>
    private void CopyOnlyAssetsFilesStructure(string destinationDirectory, bool isNewRenderer)
    {
        if (!isNewRenderer)
        {
            CopyDirectoryStructure("fonts", destinationDirectory);
            CopyDirectoryStructure("images", destinationDirectory);
            CopyDirectoryFilesStructure("assets", destinationDirectory);
        }
        else
        {
            CopyDirectoryStructureNewRenderer("components", destinationDirectory, false);
            CopyDirectoryStructureNewRenderer("fonts", destinationDirectory, false);
            CopyDirectoryFilesStructureNewRenderer("images", destinationDirectory);
            CopyDirectoryFilesStructureNewRenderer("global", destinationDirectory);
            CopyDirectoryStructureNewRenderer("layouts", destinationDirectory, false);
            CopyDirectoryFilesStructureNewRenderer("localizations", destinationDirectory);
        }
    }

    /// <summary>
    /// Copies every file of every listed folder, with its full subfolder tree.
    /// </summary>
    private void CopyAllFilesStructure(string destinationDirectory, bool isNewRenderer)
    {
        if (!isNewRenderer)
        {
            CopyDirectoryFilesStructure("fonts", destinationDirectory);
            CopyDirectoryFilesStructure("images", destinationDirectory);
            CopyDirectoryFilesStructure("assets", destinationDirectory);
        }
        else
        {
            CopyDirectoryFilesStructureNewRenderer("components", destinationDirectory);
            CopyDirectoryFilesStructureNewRenderer("fonts", destinationDirectory);
            CopyDirectoryFilesStructureNewRenderer("images", destinationDirectory);
            CopyDirectoryFilesStructureNewRenderer("global", destinationDirectory);
            CopyDirectoryFilesStructureNewRenderer("layouts", destinationDirectory);
            CopyDirectoryFilesStructureNewRenderer("localizations", destinationDirectory);
        }
    }

    private void CopyDirectoryStructure(string sourceDirectory, string destinationDirectory)
    {
        // Lists subfolders at any depth; GetDirectories throws if the source folder is missing
        // under AppDirectory.
        var dirs = Directory.GetDirectories(Path.Combine(ObjectManager.PathManager.AppDirectory, sourceDirectory), "*",
            SearchOption.AllDirectories);

        // Appending a separator makes GetDirectoryName return the source name itself, e.g.
        // "fonts/" gives "fonts". The top folder is created even when it has no subfolders.
        Directory.CreateDirectory(Path.Combine(destinationDirectory, Path.GetDirectoryName(sourceDirectory + '/')));
        // The path relative to AppDirectory keeps the source prefix, e.g. AppDirectory/fonts/bold
        // becomes destination/fonts/bold.
        foreach (var dir in dirs)
            Directory.CreateDirectory(Path.Combine(destinationDirectory,
                Path.GetRelativePath(ObjectManager.PathManager.AppDirectory, dir)));
    }
    /// <summary>
    /// With the default true the whole subfolder tree is recreated; with false only the top folder
    /// is made.
    /// </summary>
    private void CopyDirectoryStructureNewRenderer(string sourceDirectory, string destinationDirectory, bool isForceSubDirectories = true)
    {
        var dirs = Directory.GetDirectories(Path.Combine(ObjectManager.PathManager.RendererRootPath, sourceDirectory), "*",
            SearchOption.AllDirectories);

        Directory.CreateDirectory(Path.Combine(destinationDirectory, Path.GetDirectoryName(sourceDirectory + '/')));
        if (!isForceSubDirectories) return;
        foreach (var dir in dirs)
            Directory.CreateDirectory(Path.Combine(destinationDirectory,
                Path.GetRelativePath(ObjectManager.PathManager.RendererRootPath, dir)));
    }

    /// <summary>
    /// Folders are made first because File.Copy does not create missing target folders; without
    /// overwrite it throws when a target file exists.
    /// </summary>
    private void CopyDirectoryFilesStructure(string sourceDirectory, string destinationDirectory)
    {
        CopyDirectoryStructure(sourceDirectory, destinationDirectory);

        var files = Directory.GetFiles(Path.Combine(ObjectManager.PathManager.AppDirectory, sourceDirectory), "*",
            SearchOption.AllDirectories);

        foreach (var f in files)
            File.Copy(f, Path.Combine(destinationDirectory,
                Path.GetRelativePath(ObjectManager.PathManager.AppDirectory, f)));
    }
    /// <summary>
    /// Same as the old-renderer copy but rooted at RendererRootPath, always with the full subfolder
    /// tree.
    /// </summary>
    private void CopyDirectoryFilesStructureNewRenderer(string sourceDirectory, string destinationDirectory)
    {
        CopyDirectoryStructureNewRenderer(sourceDirectory, destinationDirectory);

        var files = Directory.GetFiles(Path.Combine(ObjectManager.PathManager.RendererRootPath, sourceDirectory), "*",
            SearchOption.AllDirectories);

        foreach (var f in files)
            File.Copy(f, Path.Combine(destinationDirectory,
                Path.GetRelativePath(ObjectManager.PathManager.RendererRootPath, f)));
    }

    public async Task UpdateModList(string activeLocalization = null,
        string currentModUniqueName = null)
    {
        if (activeLocalization != null)
            _themeLanguage = activeLocalization;
        
        // Archives are unpacked first so the mods they hold appear in this refresh.
        await CheckModArchives();

        _modDescriptions.Clear();
        if (currentModUniqueName == null)
            currentModUniqueName = GetModUniqueName(CurrentMod);
        var newMods = await GetModDescriptions();
        newMods.Add(GetDefaultThemeDescription(false));
        newMods.Add(GetDefaultThemeDescription(true));
        // Official themes first, then higher Priority, then name, author and newest version; the
        // old-renderer default (100) thus sorts before the new one (99).
        newMods = newMods.OrderByDescending(m => m.IsOfficialTheme).ThenByDescending(m => m.Priority)
            .ThenBy(m => m.Name).ThenBy(m => m.Author).ThenByDescending(m => m.Version.IntegerValue).ToList();
        foreach (var m in newMods)
            _modDescriptions.Add(m);

        // A mod using default layouts reads the new-renderer default's Layouts, which this loop
        // fills when it reaches that entry.
        foreach (var m in _modDescriptions)
        {
            await UpdateModLayouts(m);
            UpdateModLocalizations(m);
            await UpdateModPublicVars(m);
        }

        // Falls back to a default theme when the key matches no entry.
        SetCurrentMod(currentModUniqueName);
    }

    /// <summary>
    /// A blank or unknown key selects the default theme for the renderer preference; the file cache
    /// is cleared and the event raised every time, even when the mod is unchanged.
    /// </summary>
    public void SetCurrentMod(string modUniqueName)
    {
        var mod = GetModByUniqueName(modUniqueName);
        if (mod == null)
            SetDefaultTheme();
        else
            CurrentMod = mod;
        ObjectManager.PathManager.ClearFileCache();
        OnCurrentModChanged(CurrentMod);
    }

    private void SetDefaultTheme()
    {
        if (_isPreferNewRenderer)
            CurrentMod = _modDescriptions.Single(m =>
                m.IsDefaultTheme && m.IsNewRenderer);
        else
            CurrentMod = _modDescriptions.Single(m =>
                m.IsDefaultTheme && !m.IsNewRenderer);
    }

    /// <summary>
    /// Built each refresh as new objects; only the new-renderer default points at RendererRootPath,
    /// and the old-renderer one gets no directory.
    /// </summary>
    private ModDescription GetDefaultThemeDescription(bool isNewRenderer)
    {
        if (isNewRenderer)
        {
            return new ModDescription
            {
                Name = "Default theme", Author = "Caldavel", VersionRaw = "1.0", IsOfficialTheme = true,
                IsDefaultTheme = true, IsNewRenderer = true, ThemeStyle = ThemeStyle.Dark, 
                Directory = ObjectManager.PathManager.RendererRootPath, 
                DirectoryFullPath = ObjectManager.PathManager.RendererRootPath,
                Priority = 99
            };
        }
        else
        {
            return new ModDescription
            {
                Name = "Default theme (old renderer)", Author = "Caldavel", VersionRaw = "1.0", IsOfficialTheme = true,
                IsDefaultTheme = true, IsNewRenderer = false, ThemeStyle = ThemeStyle.Dark, Priority = 100
            };
        }
    }

    /// <summary>
    /// Official themes come from ThemesPath, user mods from ModsPath; folders without a readable
    /// description are skipped. Path.Combine with AppDirectory returns Directory unchanged when
    /// Directory is already absolute.
    /// </summary>
    private async Task<IList<ModDescription>> GetModDescriptions()
    {
        var modDescriptions = new List<ModDescription>();

        if (Directory.Exists(ObjectManager.PathManager.ThemesPath))
        {
            var themes = Directory.GetDirectories(ObjectManager.PathManager.ThemesPath);
            foreach (var theme in themes)
            {
                var dir = Path.Combine(ObjectManager.PathManager.ThemesPath, new DirectoryInfo(theme).Name);
                var desc = await GetModDescription(dir);
                if (desc == null)
                {
                    continue;
                }

                desc.Directory = dir;
                desc.DirectoryFullPath = Path.Combine(ObjectManager.PathManager.AppDirectory, desc.Directory);
                desc.IsOfficialTheme = true;
                modDescriptions.Add(desc);
            }
        }

        if (Directory.Exists(ObjectManager.PathManager.ModsPath))
        {
            var themes = Directory.GetDirectories(ObjectManager.PathManager.ModsPath);
            foreach (var theme in themes)
            {
                var dir = Path.Combine(ObjectManager.PathManager.ModsPath,
                    new DirectoryInfo(theme).Name);
                var desc = await GetModDescription(dir);
                if (desc == null)
                {
                    continue;
                }

                desc.Directory = dir;
                desc.DirectoryFullPath = Path.Combine(ObjectManager.PathManager.AppDirectory, desc.Directory);
                desc.IsOfficialTheme = false;
                modDescriptions.Add(desc);
            }
        }

        return modDescriptions;
    }

    private async Task<ModDescription> GetModDescription(string directory)
    {
        // The three names are tried in this order and the first existing file decides; if it fails
        // to parse, null is returned without trying the later names.
        var fileNames = new[] { "theme_description.json", ModDescriptionFileName, "description.json" };
        foreach (var file in fileNames)
        {
            var path = Path.Combine(directory, file);
            if (File.Exists(path))
            {
                try
                {
                    var desc = await JsonSerializer.DeserializeAsync<ModDescription>(path);
                    return desc;
                }
                catch (Exception e)
                {
                    _logger.Error(e, "json deserialize (mod description {0})", path);
                    return null;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Uses the same adapted "Author_Name" as the zip name in ArchiveMod.
    /// </summary>
    private string GetDirectoryNameForMod(ModDescription mod)
    {
        return Path.Combine(ObjectManager.PathManager.ModsPath,
            ObjectManager.PathManager.AdaptStringToFileName(mod.Author + "_" + mod.Name));
    }

    private async Task CheckModArchives()
    {
        // Only zips at the top of ModsPath are handled, one after another; ExtractModArchive logs
        // its own failures.
        var files = Directory.GetFiles(ObjectManager.PathManager.ModsPath, "*.zip", SearchOption.TopDirectoryOnly);
        if (files.Length == 0)
            return;

        foreach (var f in files)
        {
            // DirectoryInfo.Name gives the file name with its extension, which ExtractModArchive
            // combines with ModsPath again.
            await ExtractModArchive(new DirectoryInfo(f).Name);
        }
    }

    private async Task ExtractModArchive(string fileName)
    {
        var archiveFullFileName = Path.Combine(ObjectManager.PathManager.ModsPath, fileName);
        var archiveName = Path.GetFileNameWithoutExtension(fileName);
        try
        {
            // Unpacks into TempPath/<archive name>_tmp, removing leftovers from an earlier run
            // first.
            var pathToExtract = Path.Combine(ObjectManager.PathManager.TempPath, archiveName + "_tmp");
            if (Directory.Exists(pathToExtract))
                Directory.Delete(pathToExtract, true);

            await using (var stream = File.OpenRead(archiveFullFileName))
            {
                await Compressor.DecompressArchiveAsync(stream, pathToExtract);
            }

            var tmpModFolder = pathToExtract;
            var modDesc = await GetModDescription(tmpModFolder);
            // The description may sit at the archive root or inside one single top folder, e.g. a
            // zip holding only Blue/mod_description.json.
            if (modDesc == null)
            {
                var dirs = Directory.GetDirectories(pathToExtract);
                if (dirs.Length == 1)
                {
                    tmpModFolder = dirs[0];
                    modDesc = await GetModDescription(tmpModFolder);
                }
            }

            if (modDesc != null)
            {
                var currentModDescs = await GetModDescriptions();
                // Matched by name alone, ignoring case, against both official themes and mods; an
                // equal or older version is not copied, but the archive is still removed.
                var existMod = currentModDescs.FirstOrDefault(m =>
                    m.Name.Equals(modDesc.Name, StringComparison.InvariantCultureIgnoreCase));
                if (existMod != null)
                {
                    if (modDesc.Version > existMod.Version)
                    {
                        ObjectManager.PathManager.CopyFiles(tmpModFolder, existMod.DirectoryFullPath);
                    }
                }
                else
                {
                    // The target is the description's Directory or the archive name; when taken,
                    // "_" plus the version text is appended.
                    var newModFolder = Path.Combine(ObjectManager.PathManager.ModsPath, modDesc.Directory ?? archiveName);
                    if (Directory.Exists(newModFolder))
                        newModFolder = Path.Combine(ObjectManager.PathManager.ModsPath,
                            (modDesc.Directory ?? archiveName) + "_" + modDesc.Version.ToString());
                    // Rejects names that resolve outside ModsPath, such as one starting with "..".
                    if (!IsInsideDirectory(ObjectManager.PathManager.ModsPath, newModFolder))
                        throw new InvalidOperationException("mod's folder " + newModFolder + " is outside of mods folder");
                    if (Directory.Exists(newModFolder))
                        throw new InvalidOperationException("mod's folder " + newModFolder + " already exists");

                    Directory.CreateDirectory(newModFolder);
                    ObjectManager.PathManager.CopyFiles(tmpModFolder, newModFolder);
                }
            }

            // Reached only without an exception; otherwise the zip stays in place and is tried
            // again on the next refresh.
            Directory.Delete(pathToExtract, true);
            File.Delete(archiveFullFileName);
        }
        catch (Exception e)
        {
            _logger?.Error(e, "extract mod archive {0}", fileName);
        }
    }

    private static bool IsInsideDirectory(string baseDirectory, string path)
    {
        var basePath = Path.GetFullPath(baseDirectory);
        // The trailing separator stops a sibling such as "mods2" from counting as inside "mods".
        if (!basePath.EndsWith(Path.DirectorySeparatorChar) && !basePath.EndsWith(Path.AltDirectorySeparatorChar))
            basePath += Path.DirectorySeparatorChar;
        var fullPath = Path.GetFullPath(path);
        // The path must be strictly longer, so ModsPath itself is not counted as inside; case is
        // ignored.
        return fullPath.Length > basePath.Length &&
               fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The old renderer gets eight fixed placeholder layouts. For the new renderer,
    /// IsUseDefaultLayouts first adds the default theme's layouts for render types the mod lacks,
    /// then the mod's own layouts follow.
    /// </summary>
    private async Task UpdateModLayouts(ModDescription mod)
    {
        mod.Layouts = new List<LayoutDescription>();
        if (!mod.IsNewRenderer)
        {
            AddLayout(mod.Layouts, RenderType.RaceResults);
            AddLayout(mod.Layouts, RenderType.QualResults);
            AddLayout(mod.Layouts, RenderType.CombinedQualResults);
            AddLayout(mod.Layouts, RenderType.DriverStandings);
            AddLayout(mod.Layouts, RenderType.TeamStandings);
            AddLayout(mod.Layouts, RenderType.Lineups);
            AddLayout(mod.Layouts, RenderType.LineupsReserve);
            AddLayout(mod.Layouts, RenderType.DriverSessionStatistics);
        }
        else
        {
            var layouts = await GetLayouts(mod);
            if (mod.IsUseDefaultLayouts)
            {
                var defaultTheme = _modDescriptions.First(d => d.IsDefaultTheme && d.IsNewRenderer);
                foreach (var l in defaultTheme.Layouts)
                {
                    if (layouts.FirstOrDefault(userLayout => userLayout.RenderType == l.RenderType) == null)
                        mod.Layouts.Add(l);
                }
            }
            
            foreach (var layout in layouts)
            {
                mod.Layouts.Add(layout);
            }
        }
    }

    public string GetModUniqueName(ModDescription mod)
    {
        if (mod == null) return null;
        // Case-sensitive key, e.g. "Ann|Blue"; GetModByUniqueName compares exactly, unlike the
        // duplicate check in CreateMod.
        return mod.Author + "|" + mod.Name;
    }

    public ModDescription GetModByUniqueName(string uniqueName)
    {
        if (string.IsNullOrWhiteSpace(uniqueName)) return null;
        return _modDescriptions.FirstOrDefault(m => GetModUniqueName(m) == uniqueName);
    }

    public void UpdateActiveLocalization(string modUniqueName, string localizaton)
    {
        var mod = GetModByUniqueName(modUniqueName);
        if (mod != null)
            UpdateActiveLocalization(mod, localizaton);
    }

    /// <summary>
    /// Later matches win: the requested language beats "english", which beats "default"; with none
    /// found ActiveLocalization is left as it was. For ["default","English","German"], "german"
    /// gives German and null gives English.
    /// </summary>
    public void UpdateActiveLocalization(ModDescription mod, string localization)
    {
        var l = mod.Localizations.FirstOrDefault(l => l == "default");
        if (l != null)
            mod.ActiveLocalization = l;

        l = mod.Localizations.FirstOrDefault(l => l.ToLowerInvariant() == "english");
        if (l != null)
            mod.ActiveLocalization = l;

        if (localization != null)
        {
            l = mod.Localizations.FirstOrDefault(l => l.ToLowerInvariant() == localization.ToLowerInvariant());
            if (l != null)
                mod.ActiveLocalization = l;
        }
    }

    /// <summary>
    /// The old renderer, and new-renderer mods without localizations, get the single entry
    /// "default".
    /// </summary>
    private void UpdateModLocalizations(ModDescription mod)
    {
        var list = new List<string>();
        if (!mod.IsNewRenderer)
        {
            list.Add("default");
        }
        else
        {
            var localizations = ObjectManager.PathManager.GetRendererLocalizationsList(mod);
            if (!localizations.Any())
            {
                list.Add("default");
            }
            else
            {
                foreach (var localization in localizations)
                    list.Add(localization);
            }
        }

        mod.Localizations = list;
        UpdateActiveLocalization(mod, _themeLanguage);
    }

    private async Task UpdateModPublicVars(ModDescription mod)
    {
        // The old renderer has no public variables, so it gets an empty dictionary.
        if (!mod.IsNewRenderer)
        {
            mod.PublicProperties = new Dictionary<string, object>();
        }
        else
        {
            mod.PublicProperties = await GetPublicVars(mod);
        }
    }

    public async Task<IReadOnlyList<LayoutDescription>> GetLayouts(ModDescription mod)
    {
        var layouts = new List<LayoutDescription>();

        // Each layout folder needs layout_description.json; folders without it are skipped.
        var layoutDirs = ObjectManager.PathManager.GetRendererLayoutsDirectoriesList(mod);
        foreach (var l in layoutDirs)
        {
            var descFile = Path.Combine(l, "layout_description.json");
            if (!File.Exists(descFile))
            {
                continue;
            }

            var desc = await JsonSerializer.DeserializeAsync<LayoutDescription>(descFile);
            // Appending "/" makes GetDirectoryName return the folder path, so GetFileName yields
            // its last name, e.g. ".../layouts/race" gives "race".
            desc.DirectoryName = Path.GetFileName(Path.GetDirectoryName(l + "/"));
            desc.DirectoryFullPath = l;
            layouts.Add(desc);
        }

        return layouts;
    }

    /// <summary>
    /// Files are merged in list order, so a key in a later file overwrites the same key from an
    /// earlier one.
    /// </summary>
    public async Task<Dictionary<string, object>> GetPublicVars(ModDescription mod)
    {
        var res = new Dictionary<string, object>();
        var files = ObjectManager.PathManager.GetRendererPublicVarsPath(mod);
        foreach (var file in files)
        {
            var vars = await JsonSerializer.DeserializeAsync<Dictionary<string, object>>(file);
            foreach (var item in vars)
            {
                res[item.Key] = item.Value;
            }
        }

        return res;
    }

    /// <summary>
    /// Nothing is written when there are no properties; otherwise the whole dictionary goes into
    /// the last file, the one whose values win in GetPublicVars.
    /// </summary>
    public async Task SavePublicVars(ModDescription mod)
    {
        if (mod.PublicProperties.Count == 0)
            return;
        
        var files = ObjectManager.PathManager.GetRendererPublicVarsPath(mod);
        var file = files.LastOrDefault();
        if (file != null)
        {
            await JsonSerializer.SerializeAsync(mod.PublicProperties, file);
        }
    }

    /// <summary>
    /// Placeholder with no directory or layout name and index 0, used for the old renderer's fixed
    /// layouts.
    /// </summary>
    internal static void AddLayout(IList<LayoutDescription> descriptions, RenderType renderType)
    {
        descriptions.Add(new LayoutDescription
            { RenderType = renderType, DirectoryName = null, LayoutName = null, Index = 0 });
    }
}
