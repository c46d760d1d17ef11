/*
 * Release channels ordered from alpha (0) to stable (3), each carrying a lowercase Description
 * label.
 */
using System.ComponentModel;

namespace RacingLeagueTools.WEB.Shared.Models
{
    public enum AppReleaseType
    {
        [Description("alpha")]
        Alpha = 0,
        [Description("preview")]
        Preview = 1,
        [Description("beta")]
        Beta = 2,
        [Description("stable")]
        Stable = 3
    }
}
