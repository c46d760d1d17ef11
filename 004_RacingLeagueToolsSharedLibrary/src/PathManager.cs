/*
 * Resolves where the app reads and writes its files: working directories under the user and app
 * folders, image assets, and renderer layout, option, variable, component and localization files.
 * Each directory property returns its backing field when one is set, otherwise a default built
 * from AppDirectory, UserDirectory or a relative folder. Init stores the settings, creates the
 * image indexator and the working directories, so it must run before UpdateIndex or bare-name
 * image lookups. Lookups consult the active mod from ObjectManager.ModManager and fall back to the
 * default theme or plain image folders. GetPath and GetAvatarPath memoize results in a shared
 * dictionary.
 */
using RacingLeagueTools.Interfaces;
using RacingLeagueTools.SharedLibrary.Models;
using RacingLeagueTools.SharedLibrary.Utils;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace RacingLeagueTools.SharedLibrary;

public class PathManager : IPathManager
{
  #region Properties

  private ILogger _logger;
  /// <summary>
  /// Stays AppDirectory until Init replaces it.
  /// </summary>
  private UserDirectorySource _userDirectorySource = UserDirectorySource.AppDirectory;
  private Dictionary<string, string> _directories = new();
  /// <summary>
  /// Lookup cache shared by GetPath and GetAvatarPath; a null value records a miss, so a later
  /// lookup with caching on returns null without touching the disk.
  /// </summary>
  private Dictionary<string, string> _files = new();

  private string _userDirectory;
  private string _appDirectory;
  private string _documentsDirectory;
  private string _databasesPath;
  private string _backupsPath;
  private string _tempPath;
  private string _logsPath;
  private string _udpDumpsPath;
  private string _startupDataPath;
  private string _startupDataUserPath;
  private string _themesPath;
  private string _modsPath;
  private string _driverBadgesPath;
  private string _driverBadgesUserPath;
  private string _updatePath;
  private string _leaguesPromoLogoPath;
  private string _rendererRootPath;
  /// <summary>
  /// Built by Init; it answers bare image names in GetRendererAssetPath and is rebuilt by
  /// UpdateIndex.
  /// </summary>
  private ImageAssetIndexator _imageAssetIndexator;
  /// <summary>
  /// Cached entries are written on every lookup but only read back when this is true.
  /// </summary>
  private bool _isUseCaching;

  public string AppDirectory => _appDirectory ?? AppDomain.CurrentDomain.BaseDirectory;
  /// <summary>
  /// Without an override, each read calls GetUserDirectory again, which recomputes the path and
  /// creates the directory if it is missing.
  /// </summary>
  public string UserDirectory => _userDirectory ?? GetUserDirectory(_userDirectorySource);
  public string DocumentsDirectory => _documentsDirectory ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
  public bool IsUseDefaultThemeInheritance { get; set; } = true;
  public string AppConfigFile => "app_config.json";
  public string CloudServerInfoFile => "cloud_server.json";
  public string LeagueUserSettingsFile => "leagues_settings.json";
  public string DatabasesPath => _databasesPath ?? Path.Combine(UserDirectory, "databases/");
  public string BackupsPath => _backupsPath ?? Path.Combine(UserDirectory, "backups/");
  public string UpdatePath => _updatePath ?? Path.Combine(AppDirectory, "update/");
  public string TempPath => _tempPath ?? Path.Combine(UserDirectory, "temp/");
  /// <summary>
  /// Relative defaults such as this one resolve against the process working directory, not
  /// AppDirectory.
  /// </summary>
  public string LogsPath => _logsPath ?? "logs/";
  public string LogErrorFilePath => Path.Combine(LogsPath, "errors.log");
  public string UdpDumpPath => _udpDumpsPath ?? Path.Combine(UserDirectory, "udp_dump/");
  public string StartupDataPath => _startupDataPath ?? "startup_data/";
  public string StartupDataUserPath => _startupDataUserPath ?? Path.Combine(UserDirectory, "startup_data/");
  public string ThemesPath => _themesPath ?? "themes/";
  public string ModsPath => _modsPath ?? Path.Combine(UserDirectory, "mods/");  
  public string LeaguesPromoLogoPath => _leaguesPromoLogoPath ?? Path.Combine(AppDirectory, "images/app/leagues_promo/");
  /// <summary>
  /// Null both when no render mod is active and when the active one is the default theme, so
  /// IsModUsed is true only for a non-default mod.
  /// </summary>
  public string ActiveModPath => ObjectManager.ModManager.ActiveRenderMod == null ? null : ObjectManager.ModManager.ActiveRenderMod.IsDefaultTheme ? null : ObjectManager.ModManager.ActiveRenderMod.Directory;

  public string DriverBadgesPath => _driverBadgesPath ?? "images/driver_badges/";
  /// <summary>
  /// Reads CurrentMod rather than ActiveRenderMod, and yields null for the default theme.
  /// </summary>
  public string RenderGraphicSettingsPath => ObjectManager.ModManager.CurrentMod.IsDefaultTheme ? null : Path.Combine(ObjectManager.ModManager.CurrentMod.Directory, "render_graphic_settings/");
  public string DriverBadgesUserPath => _driverBadgesUserPath ?? Path.Combine(UserDirectory, "images/driver_badges/");
  public string RendererRootPath => _rendererRootPath ?? Path.Combine(AppDirectory, "theme_default");
  public bool IsModUsed => ActiveModPath != null;

  #endregion

  /// <summary>
  /// Has no awaits, so it finishes synchronously; it returns at once if _userDirectory is already
  /// set.
  /// </summary>
  public async Task Init(ILogger logger, UserDirectorySource userDirectorySource, bool isUseCaching = false)
  {
    if (_userDirectory != null) return;
    _userDirectorySource = userDirectorySource;
    _logger = logger;
    _isUseCaching = isUseCaching;
    _imageAssetIndexator = new ImageAssetIndexator();
    CheckDirectories();
  }

  /// <summary>
  /// Throws a NullReferenceException if called before Init, because the indexator is only created
  /// there.
  /// </summary>
  public async Task UpdateIndex() => _imageAssetIndexator.UpdateIndex();

  /// <summary>
  /// Same lookup as GetPath, but a missing file becomes an InvalidDataException instead of null.
  /// </summary>
  public string GetRequiredPath(string type, string name, params string[] subFolders)
  {
    var fileName = GetPath(type, name, subFolders);
    if (fileName == null)
    {
      throw new InvalidDataException("The required file is not found: " + name + ". Please re-install the app.");
    }
    return fileName;
  }

  /// <summary>
  /// Example: type "flag", name "Great Britain", no subfolders and no mod gives key
  /// "flag\Great_Britain", then checks "images/flags/Great_Britain.png" and returns its full path.
  /// </summary>
  public string GetPath(string type, string name, params string[] subFolders)
  {
    if (name == null) return null;
    // Spaces become underscores before the key is built, so "Great Britain" and "Great_Britain"
    // share one cache entry.
    if (type == "flag") name = AdaptFlagFileName(name);

    // Removes leading and trailing backslashes only; forward slashes are kept.
    name = name.Trim('\\');

    // The key is built from the type, the subfolders and the name before ".png" is appended, so
    // "flag\\X" and a request for "X.png" are cached under different keys.
    var key = type + "\\" + string.Join("\\", subFolders.Append(name));
    var isLockedToMod = false;
    
    // A cached null counts as a hit too, so a recorded miss is returned without checking the file
    // again.
    if (_isUseCaching && _files.ContainsKey(key)) return _files[key];
    // Adding ".png" after the key is built keeps "X" and "X.png" as separate cache entries even
    // though both resolve to the same file.
    if (!Path.HasExtension(name)) name += ".png";
    
    var directory = GetDirectoryPathByType(type);

    // Subfolders extend the relative type directory, e.g. "images/logos" plus "teams" gives
    // "images/logos/teams".
    foreach (var f in subFolders) directory = Path.Combine(directory, f);

    string filePath = null;

    if (ActiveModPath != null)
    {
      // Only the folder name of the active mod is used; the mod path is rebuilt under ThemesPath
      // for official themes and under ModsPath otherwise.
      var modDirectoryName = new DirectoryInfo(ActiveModPath).Name;
      if (ObjectManager.ModManager.CurrentMod.IsOfficialTheme)
        filePath = Path.Combine(ThemesPath, modDirectoryName, directory);
      else filePath = Path.Combine(ModsPath, modDirectoryName, directory);

      // An only_mod_files.txt marker in the mod folder for this type and these subfolders stops
      // the fallback to the default folder below.
      isLockedToMod = IsCheckOnlyModFile(filePath);
      filePath = Path.Combine(filePath, name);
      if (!File.Exists(filePath)) filePath = null;
    }

    // The default folder is tried only when the mod has no file and is not locked to its own
    // files.
    if (filePath == null && (ActiveModPath == null || !isLockedToMod))
    {
      filePath = Path.Combine(directory, name);
    }

    // File.Exists returns false for null, so a locked mod with no match falls through to the miss
    // below.
    if (File.Exists(filePath))
    {
      // Only flag paths are made absolute; other types may be returned relative to the working
      // directory.
      if (type == "flag") filePath = Path.GetFullPath(filePath);
      _files[key] = filePath;
      return filePath;
    }


    // The miss is recorded so that, with caching on, it is not looked up again until
    // ClearFileCache.
    _files[key] = null;
    return null;
  }

  private string AdaptFlagFileName(string fileName)
  {
    return fileName.Replace(" ", "_");
  }

  /// <summary>
  /// Maps the type to a logo subfolder under images/logos and throws ArgumentException for any
  /// other type; names are tried in order and the first file found wins.
  /// </summary>
  public string GetLogoPath(string type, params string[] fileNames)
  {
    string filePath = null;
    string typeFolder = null;
    switch (type)
    {
      case "game": typeFolder = "games"; break;
      case "championship": typeFolder = "championships"; break;
      case "circuit": typeFolder = "circuits"; break;
      case "car_class": typeFolder = "classes"; break;
      case "car": typeFolder = "cars"; break;
      case "team": typeFolder = "teams"; break;
      case "vendor": typeFolder = "vendors"; break;
      default: throw new ArgumentException();
    }

    foreach (var fileName in fileNames)
    {
      // Null and empty names are skipped, so callers can pass optional candidates.
      if (string.IsNullOrEmpty(fileName))
      {
        continue;
      }

      List<string> fileNamesPossibleNames = new List<string>();
      fileNamesPossibleNames.Add(fileName);
      // A dotted name also gets an underscore variant, e.g. "F1.23" is tried as "F1.23.png" and
      // then as "F1_23.png".
      if (fileName.Contains('.')) fileNamesPossibleNames.Add(fileName.Replace(".", "_"));

      foreach (var name in fileNamesPossibleNames)
      {
        // Appending ".png" here matters because "F1.23" already has the extension ".23", so
        // GetPath would not add one.
        var fnn = name + ".png";

        filePath =
            GetPath(
              "logo", fnn, typeFolder);
        if (filePath != null)
          return Path.GetFullPath(filePath);
      }
    }

    return null;
  }

  /// <summary>
  /// Avatars are read only from the user directory; there is no mod lookup, and misses are not
  /// cached.
  /// </summary>
  public string GetAvatarPath(string name)
  {
    if (string.IsNullOrEmpty(name)) return null;
    name += ".png";
    var key = "avatar_" + name;
    // A cache hit returns the path as it was combined, while a fresh hit below returns its full
    // form.
    if (_isUseCaching && _files.ContainsKey(key)) return _files[key];

    var filePath = Path.Combine(GetDirectoryPathByType("driver_avatar"), name);
    if (File.Exists(filePath))
    {
      _files[key] = filePath;
      return Path.GetFullPath(filePath);
    }
    else return null;
  }

  /// <summary>
  /// Every type except driver_avatar maps to a relative folder; an unlisted type throws
  /// ArgumentException.
  /// </summary>
  private string GetDirectoryPathByType(string type)
  {
    switch (type)
    {
      case "flag":
        return "images/flags";
      case "logo":
        return "images/logos";
      case "driver_badge":
        return "images/driver_badges";
      case "race_results":
        return "assets/race_results";
      case "driver_avatar":
        return Path.Combine(UserDirectory, "images/driver_avatars/");
      case "assets_common":
        return "assets/common";
      case "tyres":
        return "assets/common/tyres";
      case "fonts":
        return "fonts";
      case "weather":
        return "assets/common/weather";
      case "lineups":
        return "assets/lineups";
      case "standings":
        return "assets/standings";
      case "standings_teams":
        return "assets/standings_teams";
      case "statistics":
        return "assets/statistics";
    }
    throw new ArgumentException();
  }

  /// <summary>
  /// AppDirectory gives the relative "user/" folder and WindowsDocuments a folder under My
  /// Documents; any other source leaves the result empty.
  /// </summary>
  private string GetUserDirectory(UserDirectorySource userDirectorySource)
  {
    var result = string.Empty;

    switch (userDirectorySource)
    {
      case UserDirectorySource.AppDirectory:
        result = "user/";
        break;
      case UserDirectorySource.WindowsDocuments:
        result = Path.Combine(DocumentsDirectory, "RacingLeagueTools/");
        break;
    }

    // Runs on every call, so each UserDirectory read also ensures the folder exists.
    CheckDirectoryExists(result);
    return result;
  }

  public void CheckDirectoryExists(string directory)
  {
    if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
  }

  public bool CheckFileExists(string file) => File.Exists(file);

  /// <summary>
  /// Only the file name changes; folders with the same text keep their names.
  /// </summary>
  public string AddPrefixToFileName(string fullFilePath, string prefix)
  {
    // Despite the method name, the text goes after the file name and before the extension, e.g.
    // "a/b/report.png" with "_2" gives "a/b/report_2.png".
    string pureFileName = Path.GetFileNameWithoutExtension(fullFilePath);
    return Path.Combine(Path.GetDirectoryName(fullFilePath), pureFileName + prefix + Path.GetExtension(fullFilePath));
  }

  /// <summary>
  /// Creates each working directory if it is missing, including the avatar folder, then removes the
  /// app's updater folder.
  /// </summary>
  public void CheckDirectories()
  {
    if (!Directory.Exists(DatabasesPath)) Directory.CreateDirectory(DatabasesPath);
    if (!Directory.Exists(BackupsPath)) Directory.CreateDirectory(BackupsPath);
    if (!Directory.Exists(TempPath)) Directory.CreateDirectory(TempPath);
    if (!Directory.Exists(LogsPath)) Directory.CreateDirectory(LogsPath);
    if (!Directory.Exists(StartupDataUserPath)) Directory.CreateDirectory(StartupDataUserPath);
    if (!Directory.Exists(ModsPath)) Directory.CreateDirectory(ModsPath);
    if (!Directory.Exists(DriverBadgesUserPath)) Directory.CreateDirectory(DriverBadgesUserPath);
    if (!Directory.Exists(UpdatePath)) Directory.CreateDirectory(UpdatePath);
    if (!Directory.Exists(GetDirectoryPathByType("driver_avatar"))) Directory.CreateDirectory(GetDirectoryPathByType("driver_avatar"));

    // Failures while deleting the updater folder are swallowed, so a locked file there does not
    // stop startup.
    var updaterDirectory = Path.Combine(AppDirectory, "updater");
    if (Directory.Exists(updaterDirectory))
    {
      try
      {
        Directory.Delete(updaterDirectory, true);
      }
      catch
      {
        // ignored
      }
    }
  }

  private bool IsCheckOnlyModFile(string directory)
  {
    // Only the marker file's presence matters; its contents are not read.
    var listFileName = Path.Combine(directory, "only_mod_files.txt");
    return File.Exists(listFileName);
  }

  public void WriteResourceToFile(string resourceName, string fileName, Assembly assembly)
  {
    // SingleOrDefault throws InvalidOperationException when more than one resource name ends with
    // resourceName.
    var name = assembly.GetManifestResourceNames()
        .SingleOrDefault(str => str.EndsWith(resourceName));

    using (var s = assembly.GetManifestResourceStream(name))
    {
      if (s == null)
        throw new InvalidOperationException("resource " + resourceName + " not found");

      // FileMode.Create truncates an existing file, so a failed copy can leave it partly written;
      // copy errors are logged and thrown on.
      using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
      {
        try
        {
          s?.CopyTo(fs);
        }
        catch (Exception e)
        {
          Log.Error(e, "writing resource {0} to file {1}", resourceName, fileName);
          throw;
        }
      }
    }
  }

  /// <summary>
  /// Picks the first resource in TSource's assembly whose name ends with embeddedFileName, ignoring
  /// case; First throws InvalidOperationException if none matches.
  /// </summary>
  public string ReadResourceData<TSource>(string embeddedFileName) where TSource : class
  {
    var assembly = typeof(TSource).GetTypeInfo().Assembly;
    var resourceName = assembly.GetManifestResourceNames()
        .First(s => s.EndsWith(embeddedFileName, StringComparison.CurrentCultureIgnoreCase));
    using (var stream = assembly.GetManifestResourceStream(resourceName))
    {
      if (stream == null)
      {
        throw new InvalidOperationException("Could not load manifest resource stream.");
      }
      using (var reader = new StreamReader(stream))
      {
        return reader.ReadToEnd();
      }
    }
  }

  /// <summary>
  /// Example: "Red Bull-Racing 2" becomes "Red_Bull-Racing_2", the hyphen is dropped, and ToLower
  /// gives "red_bullracing_2".
  /// </summary>
  public string AdaptStringToFileName(string rawName)
  {
    // Null or empty input throws, but input made only of other symbols, such as "!!", yields an
    // empty string.
    if (string.IsNullOrEmpty(rawName)) throw new ArgumentException();

    rawName = rawName.Replace(" ", "_");

    var result = new string((
            from c in rawName
            where char.IsLetter(c) || c == '_' || char.IsDigit(c)
            select c)
          .ToArray());

    return result.ToLower();
  }

  /// <summary>
  /// Cache keys do not include the active mod, so entries keep the mod that was active at lookup
  /// time until this clears them.
  /// </summary>
  public void ClearFileCache()
  {
    _files.Clear();
  }

  public bool IsFileNonEmpty(string path)
  {
    // FileInfo.Length throws FileNotFoundException for a missing file, which is why the callers
    // here check File.Exists first.
    FileInfo fileinfo = new FileInfo(path);
    return fileinfo.Length > 0;
  }

  public bool IsFullPath(string path)
  {
    // Requires a real root: "C:\img\a.png" passes, but "\img\a.png" fails because its root is just
    // the separator, and "img/a.png" fails because it is not rooted.
    return !String.IsNullOrWhiteSpace(path)
           && path.IndexOfAny(Path.GetInvalidPathChars().ToArray()) == -1
           && Path.IsPathRooted(path)
           && !Path.GetPathRoot(path).Equals(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal);
  }

  /// <summary>
  /// Each source path is mapped by replacing the origDirectory text with targetDirectory;
  /// subfolders are created first so every copy has a target folder, and existing files are
  /// overwritten.
  /// </summary>
  public void CopyFiles(string origDirectory, string targetDirectory)
  {
    foreach (string dirPath in Directory.GetDirectories(origDirectory, "*",
        SearchOption.AllDirectories))
    {
      Directory.CreateDirectory(dirPath.Replace(origDirectory, targetDirectory));
    }

    foreach (string newPath in Directory.GetFiles(origDirectory, "*.*",
        SearchOption.AllDirectories))
    {
      File.Copy(newPath, newPath.Replace(origDirectory, targetDirectory), true);
    }
  }

  /// <summary>
  /// The default theme always meets it; a mod meets it only if it has a layouts folder.
  /// </summary>
  public bool IsCurrentThemeMeetsNewRenderer()
  {
    if (ActiveModPath == null) return true;
    return Directory.Exists(Path.Combine(ActiveModPath, "layouts"));
  }

  /// <summary>
  /// Order runs from most general to most specific: default global, layout and layer, then mod
  /// global, layout and layer. Missing or empty files are skipped, so a mod with inheritance on and
  /// a layer can yield up to six paths.
  /// </summary>
  public IList<string> GetRendererOptionPaths(string optionFile, string layoutDirectory, string layerName = null)
  {
    var result = new List<string>();
    // Default files are included when no mod is used, or when inheritance is on.
    if (!IsModUsed || IsUseDefaultThemeInheritance)
    {
      var rootDefaultDirectory = RendererRootPath;
      var globalOption = Path.Combine(rootDefaultDirectory, "global", optionFile);
      if (File.Exists(globalOption) && IsFileNonEmpty(globalOption))
        result.Add(globalOption);

      globalOption = Path.Combine(rootDefaultDirectory, layoutDirectory, optionFile);
      if (File.Exists(globalOption) && IsFileNonEmpty(globalOption)) result.Add(globalOption);

      if (layerName != null)
      {
        globalOption = Path.Combine(rootDefaultDirectory, layoutDirectory, layerName, optionFile);
        if (File.Exists(globalOption) && IsFileNonEmpty(globalOption)) result.Add(globalOption);
      }
    }

    if (IsModUsed)
    {
      var rootModDirectory = ActiveModPath;
      var themeOption = Path.Combine(rootModDirectory, "global", optionFile);

      if (File.Exists(themeOption) && IsFileNonEmpty(themeOption))
        result.Add(themeOption);

      themeOption = Path.Combine(rootModDirectory, layoutDirectory, optionFile);
      if (File.Exists(themeOption) && IsFileNonEmpty(themeOption)) result.Add(themeOption);

      if (layerName != null)
      {
        themeOption = Path.Combine(rootModDirectory, layoutDirectory, layerName, optionFile);
        if (File.Exists(themeOption) && IsFileNonEmpty(themeOption)) result.Add(themeOption);
      }
    }

    return result;
  }

  /// <summary>
  /// Follows the same layering as GetRendererOptionPaths, adding global_vars.json first and
  /// public_vars.json last within each root.
  /// </summary>
  public IReadOnlyList<string> GetRendererVarsPaths(string layoutDirectory, string layerName = null)
  {
    var result = new List<string>();
    if (!IsModUsed || IsUseDefaultThemeInheritance)
    {
      var rootDefaultDirectory = RendererRootPath;

      var varFilePath = Path.Combine(rootDefaultDirectory, "global", "global_vars.json");
      if (File.Exists(varFilePath) && IsFileNonEmpty(varFilePath)) result.Add(varFilePath);

      varFilePath = Path.Combine(rootDefaultDirectory, layoutDirectory, "vars.json");
      if (File.Exists(varFilePath) && IsFileNonEmpty(varFilePath)) result.Add(varFilePath);

      if (layerName != null)
      {
        varFilePath = Path.Combine(rootDefaultDirectory, layoutDirectory, layerName, "vars.json");
        if (File.Exists(varFilePath) && IsFileNonEmpty(varFilePath)) result.Add(varFilePath);
      }
      varFilePath = Path.Combine(rootDefaultDirectory, "global", "public_vars.json");
      if (File.Exists(varFilePath) && IsFileNonEmpty(varFilePath)) result.Add(varFilePath);
    }

    if (IsModUsed)
    {
      var rootModDirectory = ActiveModPath;

      var globalVarsFilePath = Path.Combine(rootModDirectory, "global", "global_vars.json");
      if (File.Exists(globalVarsFilePath) && IsFileNonEmpty(globalVarsFilePath)) result.Add(globalVarsFilePath);

      globalVarsFilePath = Path.Combine(rootModDirectory, layoutDirectory, "vars.json");
      if (File.Exists(globalVarsFilePath) && IsFileNonEmpty(globalVarsFilePath)) result.Add(globalVarsFilePath);

      if (layerName != null)
      {
        globalVarsFilePath = Path.Combine(rootModDirectory, layoutDirectory, layerName, "vars.json");
        if (File.Exists(globalVarsFilePath) && IsFileNonEmpty(globalVarsFilePath)) result.Add(globalVarsFilePath);
      }
      globalVarsFilePath = Path.Combine(rootModDirectory, "global", "public_vars.json");
      if (File.Exists(globalVarsFilePath) && IsFileNonEmpty(globalVarsFilePath)) result.Add(globalVarsFilePath);
    }

    return result;
  }

  /// <summary>
  /// A non-empty mod component wins; otherwise the default one is used, and null means neither
  /// exists or both are empty.
  /// </summary>
  public string GetRendererComponentPath(string componentName)
  {
    string path = null;
    if (IsModUsed)
    {
      var themeComponentDirectory = Path.Combine(ActiveModPath, "components");
      var themeComponentFile = Path.Combine(themeComponentDirectory, componentName + ".json");
      if (File.Exists(themeComponentFile) && IsFileNonEmpty(themeComponentFile))
      {
        path = themeComponentFile;

      }

    }
    if (path == null)
    {
      var rootDefaultDirectory = Path.Combine(RendererRootPath, "components");
      var defaultComponentFile = Path.Combine(rootDefaultDirectory, componentName + ".json");
      if (File.Exists(defaultComponentFile) && IsFileNonEmpty(defaultComponentFile))
      {
        path = defaultComponentFile;
      }
    }
    return path;
  }

  /// <summary>
  /// Looks in the mod layouts when a mod is used and falls back to the default layouts if the file
  /// is missing there; unlike the other lookups, empty files are not skipped.
  /// </summary>
  public string GetRendererBlockPath(string layoutDirectory, string renderFile, string layerName = null)
  {
    string directoryPath;

    if (!IsModUsed)
    {
      directoryPath = Path.Combine(RendererRootPath, "layouts", layoutDirectory);
    }
    else
    {
      directoryPath = Path.Combine(ActiveModPath, "layouts", layoutDirectory);
    }
    if (layerName != null) directoryPath = Path.Combine(directoryPath, layerName);

    var layoutFilePath = Path.Combine(directoryPath, renderFile);

    if (!File.Exists(layoutFilePath) && IsModUsed)
    {
      directoryPath = Path.Combine(RendererRootPath, "layouts", layoutDirectory);
      if (layerName != null) directoryPath = Path.Combine(directoryPath, layerName);
      layoutFilePath = Path.Combine(directoryPath, renderFile);
    }

    if (File.Exists(layoutFilePath)) return layoutFilePath;
    else return null;
  }

  public string GetRendererAssetPath(AssetType assetType, string layoutDirectory, string assetName)
  {
    if (string.IsNullOrWhiteSpace(assetName)) return null;

    string path = null;

    // Starts as "fonts", so every non-image asset type uses the fonts folder.
    var assetDirectory = "fonts";

    switch (assetType)
    {
      case AssetType.Image:
        break;
      case AssetType.Font:
        assetDirectory = "fonts";
        break;
    }

    // For fonts the default file is checked first and the mod file, if present, overrides it.
    if (assetType != AssetType.Image)
    {
      var defaultFontDirectory = Path.Combine(RendererRootPath, assetDirectory);
      var assetFilePath = Path.Combine(defaultFontDirectory, assetName);
      if (File.Exists(assetFilePath)) path = assetFilePath;

      if (IsModUsed)
      {
        defaultFontDirectory = Path.Combine(ActiveModPath, assetDirectory);
        assetFilePath = Path.Combine(defaultFontDirectory, assetName);
        if (File.Exists(assetFilePath)) path = assetFilePath;
      }

    }
    else
    {
      // A full path is returned as given, without checking that it exists.
      if (IsFullPath(assetName)) return assetName;

      // A relative path with separators gets ".png" unless it already mentions .png, .jpg or
      // .jpeg, and is then checked in the mod before the default theme.
      if (assetName.Contains('\\') || assetName.Contains('/'))
      {
        var isWithoutImageExtension = true;
        if (assetName.Contains(".png", StringComparison.InvariantCultureIgnoreCase)) isWithoutImageExtension = false;
        if (assetName.Contains(".jpg", StringComparison.InvariantCultureIgnoreCase)) isWithoutImageExtension = false;
        if (assetName.Contains(".jpeg", StringComparison.InvariantCultureIgnoreCase)) isWithoutImageExtension = false;
        if (isWithoutImageExtension) assetName += ".png";

        if (IsModUsed)
        {
          var assetModFilePath = Path.Combine(ActiveModPath, assetName);
          if (File.Exists(assetModFilePath)) return assetModFilePath;
        }

        var defaultAssetFilePath = Path.Combine(RendererRootPath, assetName);
        if (File.Exists(defaultAssetFilePath)) return defaultAssetFilePath;
      }
      else
      {
        // A bare name is resolved by the image indexator for this layout, so it needs Init to have
        // run.
        return _imageAssetIndexator.GetAsset(assetName, layoutDirectory);
      }
    }

    return path;
  }

  public IReadOnlyList<string> GetRendererLayersList(string layoutDirectoryName)
  {
    var result = new List<string>();

    var blocksDefaultDirectory = Path.Combine(RendererRootPath, "layouts");
    if (IsModUsed) blocksDefaultDirectory = Path.Combine(ActiveModPath, "layouts");

    blocksDefaultDirectory = Path.Combine(blocksDefaultDirectory, layoutDirectoryName);

    // Falls back to the default layout when the mod lacks it; if that is also missing,
    // GetDirectories throws DirectoryNotFoundException.
    if (!Directory.Exists(blocksDefaultDirectory)) blocksDefaultDirectory = Path.Combine(RendererRootPath, "layouts", layoutDirectoryName);

    var root = new DirectoryInfo(blocksDefaultDirectory);

    foreach (var firstLayerDirectory in root.GetDirectories().OrderBy(d => d.Name))
    {
      // A subfolder counts as a layer when any file name in it contains "layer.json", ignoring
      // case; results are sorted by folder name.
      var isLayer = firstLayerDirectory.GetFiles().Any(f => f.Name.Contains("layer.json", StringComparison.InvariantCultureIgnoreCase));
      if (!isLayer)
        continue;

      result.Add(firstLayerDirectory.Name);
    }
    return result.ToArray();
  }

  /// <summary>
  /// Uses the given mod, not the active one, and returns full paths; a missing layouts folder gives
  /// an empty list.
  /// </summary>
  public IReadOnlyList<string> GetRendererLayoutsDirectoriesList(ModDescription mod)
  {
    var result = new List<string>();
    var layoutsDirectoryPath = Path.Combine(RendererRootPath, "layouts");
    if (!mod.IsDefaultTheme) layoutsDirectoryPath = Path.Combine(mod.Directory, "layouts");
    if (Directory.Exists(layoutsDirectoryPath))
    {
      foreach (var directory in new DirectoryInfo(layoutsDirectoryPath).GetDirectories())
      {
        result.Add(directory.FullName);
      }
    }
    return result.ToArray();
  }

  /// <summary>
  /// Returns at most one path, from the given mod or from the default theme, never both.
  /// </summary>
  public IReadOnlyList<string> GetRendererPublicVarsPath(ModDescription mod)
  {
    var result = new List<string>();
    var varsDefaultDirectory = Path.Combine(RendererRootPath, "global");
    if (!mod.IsDefaultTheme) varsDefaultDirectory = Path.Combine(mod.Directory, "global");
    var varFilePath = Path.Combine(varsDefaultDirectory, "public_vars.json");
    if (File.Exists(varFilePath) && IsFileNonEmpty(varFilePath))
      result.Add(varFilePath);

    return result;
  }

  /// <summary>
  /// Builds the path without checking that it exists and without falling back to the default theme.
  /// </summary>
  public string GetRendererLayoutFullPath(string layoutDirectory)
  {
    var blocksDefaultDirectory = Path.Combine(RendererRootPath, "layouts");
    if (IsModUsed) blocksDefaultDirectory = Path.Combine(ActiveModPath, "layouts");

    return Path.Combine(blocksDefaultDirectory, layoutDirectory);
  }

  public IReadOnlyList<string> GetRendererLocalizationsList(ModDescription mod)
  {
    List<string> result = new List<string>();

    var defaultDirectory = Path.Combine(RendererRootPath, "localizations");
    if (!mod.IsDefaultTheme) defaultDirectory = Path.Combine(mod.Directory, "localizations");

    if (!Directory.Exists(defaultDirectory)) return result.ToImmutableList();

    DirectoryInfo info = new System.IO.DirectoryInfo(defaultDirectory);
    foreach (FileInfo file in info.GetFiles())
    {
      // Matching uses Contains, so "en.json" gives "en" and a file like "en.json.bak" gives
      // "en.json".
      if (!file.Name.Contains(".json")) continue;
      result.Add(Path.GetFileNameWithoutExtension(file.Name));
    }

    return result.ToImmutableList();
  }

  /// <summary>
  /// Default first, then the mod file, so both can be returned with the mod one last.
  /// </summary>
  public IReadOnlyList<string> GetRendererLocalizationPaths(string localizationName)
  {
    List<string> result = new List<string>();

    var localizationDefaultDirectory = Path.Combine(RendererRootPath, "localizations");
    var localizationFilePath = Path.Combine(localizationDefaultDirectory, localizationName + ".json");
    if (File.Exists(localizationFilePath) && IsFileNonEmpty(localizationFilePath))
    {
      result.Add(localizationFilePath);
    }
    if (IsModUsed)
    {
      localizationDefaultDirectory = Path.Combine(ActiveModPath, "localizations");
      localizationFilePath = Path.Combine(localizationDefaultDirectory, localizationName + ".json");
      if (File.Exists(localizationFilePath) && IsFileNonEmpty(localizationFilePath))
      {
        if (IsFileNonEmpty(localizationFilePath)) result.Add(localizationFilePath);
      }
    }

    return result.ToImmutableList();
  }
}
