/*
 * One stint: its tyre type and lap count; drivers expose sequences of these.
 */
namespace RacingLeagueTools.DAL.Entities.Base
{
    public class TyresStint
    {
        public TyresType Tyres { get; set; }
        public int Laps { get; set; }
    }
}
