using RacingLeagueTools.SharedLibrary.Interfaces;

namespace RacingLeagueTools.SharedLibrary.Managers;

/// <summary>
/// Implements IUpdateManager with no members of its own.
/// </summary>
public class UpdateManager : IUpdateManager
{
}
