/*
 * Declares the path service. It has read-only properties for fixed folder and file locations,
 * lookups that build a path from a type, a name and sub-folders, and file and directory checks. It
 * also reads and writes embedded resources and has renderer lookups keyed by layout directory,
 * optional layer name or ModDescription. Init takes a logger, a UserDirectorySource and a caching
 * flag that defaults to false. The example program calls it before GraphicSettingsProvider and the
 * mod manager are initialised.
 */
using RacingLeagueTools.SharedLibrary.Models;
using Serilog;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace RacingLeagueTools.Interfaces;

public interface IPathManager
{
  string AppDirectory { get; }
  string UserDirectory { get; }
  string DocumentsDirectory { get; }
  bool IsUseDefaultThemeInheritance { get; set; }
  string AppConfigFile { get; }
  string CloudServerInfoFile { get; }
  string LeagueUserSettingsFile { get; }
  string DatabasesPath { get; }
  string BackupsPath { get; }
  string UpdatePath { get; }
  string TempPath { get; }
  string LogsPath { get; }
  string LogErrorFilePath { get; }
  string UdpDumpPath { get; }
  string StartupDataPath { get; }
  string StartupDataUserPath { get; }
  string ThemesPath { get; }
  string ModsPath { get; }
  string LeaguesPromoLogoPath { get; }
  string ActiveModPath { get; }
  string DriverBadgesPath { get; }
  string RenderGraphicSettingsPath { get; }
  string DriverBadgesUserPath { get; }
  string RendererRootPath { get; }
  bool IsModUsed { get; }

  Task Init(ILogger logger, UserDirectorySource userDirectorySource, bool isUseCaching = false);
  Task UpdateIndex();
  /// <summary>
  /// Both take any number of sub-folder names after the name; a call that passes none gives an
  /// empty array.
  /// </summary>
  string GetRequiredPath(string type, string name, params string[] subFolders);
  string GetPath(string type, string name, params string[] subFolders);
  string GetLogoPath(string type, params string[] fileNames);
  string GetAvatarPath(string name);
  void CheckDirectoryExists(string directory);
  bool CheckFileExists(string file);
  string AddPrefixToFileName(string fullFilePath, string prefix);
  void CheckDirectories();
  void WriteResourceToFile(string resourceName, string fileName, Assembly assembly);
  string ReadResourceData<TSource>(string embeddedFileName) where TSource : class;
  string AdaptStringToFileName(string rawName);
  void ClearFileCache();
  bool IsFileNonEmpty(string path);
  bool IsFullPath(string path);
  void CopyFiles(string origDirectory, string targetDirectory);
  bool IsCurrentThemeMeetsNewRenderer();
  /// <summary>
  /// layerName defaults to null here and in GetRendererVarsPaths and GetRendererBlockPath, so
  /// callers may leave it out.
  /// </summary>
  IList<string> GetRendererOptionPaths(string optionFile, string layoutDirectory, string layerName = null);
  IReadOnlyList<string> GetRendererVarsPaths(string layoutDirectory, string layerName = null);
  string GetRendererComponentPath(string componentName);
  string GetRendererBlockPath(string layoutDirectory, string renderFile, string layerName = null);
  /// <summary>
  /// assetType is one of the two AssetType values, Image or Font.
  /// </summary>
  string GetRendererAssetPath(AssetType assetType, string layoutDirectory, string assetName);
  IReadOnlyList<string> GetRendererLayersList(string layoutDirectoryName);
  /// <summary>
  /// These two take a whole ModDescription, unlike the layout-directory lookups around them.
  /// </summary>
  IReadOnlyList<string> GetRendererLayoutsDirectoriesList(ModDescription mod);
  IReadOnlyList<string> GetRendererPublicVarsPath(ModDescription mod);
  string GetRendererLayoutFullPath(string layoutDirectory);
  IReadOnlyList<string> GetRendererLocalizationsList(ModDescription mod);
  IReadOnlyList<string> GetRendererLocalizationPaths(string localizationName);
}
