/*
 * Zones ITimeService converts UTC dates to and from; Gmt is zero, the default.
 */
namespace RacingLeagueTools.DAL.Entities.Base
{
    public enum TimeZoneUser
    {
        Gmt,
        Local,
        Cet
    }
}
