/*
 * Three license levels, from no features (0) up to pro features (2).
 */
namespace RacingLeagueTools.WEB.Shared
{
    public enum LicenseType
    {
        NoFeatures = 0,
        AdvancedFeatures = 1,
        ProFeatures = 2
    }
}
