/*
 * Has one value, Dark, which is also the default value of zero.
 */
namespace RacingLeagueTools.SharedLibrary.Models;

public enum ThemeStyle
{
    Dark
}
