/*
 * Options IModManager.CreateMod takes; NoStructure is zero, so it is the default.
 */
namespace RacingLeagueTools.SharedLibrary.Models;

public enum CreatingModOptions
{
    NoStructure,
    DirectoriesStructure,
    AssetsFileStructure,
    AllFilesStructure
}
