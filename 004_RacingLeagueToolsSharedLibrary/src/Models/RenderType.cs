/*
 * Kinds of graphic: results, standings, lineups and session statistics; RaceResults is zero.
 */
namespace RacingLeagueTools.SharedLibrary.Models;

public enum RenderType
{
    RaceResults,
    QualResults,
    CombinedQualResults,
    DriverStandings,
    TeamStandings,
    Lineups,
    LineupsReserve,
    DriverSessionStatistics
}
