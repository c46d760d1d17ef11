/*
 * Supporter tiers numbered 0 to 3, from no support to pro; each tier has a readable Description
 * label for display.
 */
using System.ComponentModel;

namespace RacingLeagueTools.WEB.Shared
{
    /// <summary>
    /// Licenses for supporters
    /// </summary>
    public enum SupporterLicense
    {
        [Description("No supporter")]
        NoSupporter = 0,

        [Description("Supporter")]
        Supporter = 1,

        [Description("Advanced supporter")]
        AdvancedSupporter = 2,

        [Description("Pro supporter")]
        ProSupporter = 3
    }
}
