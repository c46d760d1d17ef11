/*
 * Two values, Team and Driver; Team is zero and so the default.
 */
namespace RacingLeagueTools.DAL.Entities.Base
{
    public enum LineupsBasedType
    {
        Team,
        Driver
    }
}
