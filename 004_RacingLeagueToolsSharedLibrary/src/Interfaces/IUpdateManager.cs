/*
 * Declares an empty interface, which UpdateManager implements without adding members.
 */
namespace RacingLeagueTools.SharedLibrary.Interfaces;

public interface IUpdateManager
{
}
