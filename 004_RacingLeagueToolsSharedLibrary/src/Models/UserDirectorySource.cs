/*
 * The user-directory choice IPathManager.Init takes; the example program passes AppDirectory.
 */
namespace RacingLeagueTools.SharedLibrary.Models;

public enum UserDirectorySource
{
    AppDirectory,
    WindowsDocuments
}
