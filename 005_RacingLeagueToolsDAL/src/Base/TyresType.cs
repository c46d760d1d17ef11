/*
 * Tyre compounds for stints and fastest laps; Soft is zero, the default.
 */
namespace RacingLeagueTools.DAL.Entities.Base
{
    public enum TyresType
    {
        Soft,
        Medium,
        Hard,
        Inter,
        Wet
    }
}
