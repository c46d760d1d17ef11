/*
 * Weather kinds, set on RaceResultsData in the example; Clear is zero, the default.
 */
namespace RacingLeagueTools.DAL.Entities.Base
{
    public enum WeatherType
    {
        Clear,
        LightCloud,
        Overcast,
        LightRain,
        HeavyRain,
        Storm
    }
}
