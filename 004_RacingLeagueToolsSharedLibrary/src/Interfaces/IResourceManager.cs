/*
 * Declares an empty interface; implementing it requires no members at all.
 */
namespace RacingLeagueTools.Interfaces;

public interface IResourceManager
{
}
