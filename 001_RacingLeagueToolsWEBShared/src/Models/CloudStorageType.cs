/*
 * Cloud storage tiers numbered 0 to 2, each with a display Description.
 */
using System.ComponentModel;

namespace RacingLeagueTools.WEB.Shared.Models
{
    public enum CloudStorageType
    {
        [Description("Standart")]
        Standart = 0,

        [Description("Advanced")]
        Advanced = 1,

        [Description("Pro")]
        Pro = 2
    }
}
