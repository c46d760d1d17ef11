/*
 * Authentication request that adds a pro key and an advanced-features flag.
 */
namespace RacingLeagueTools.WEB.Shared.Requests
{
    public class AuthRequest : BaseRequest
    {
        public string ProFeaturesKey { get; set; }
        public bool IsHaveAdvancedFeatures { get; set; }
    }
}
