/*
 * Result of a pro key check: whether it is accepted, exists or has expired, the days left, and a
 * message.
 */
namespace RacingLeagueTools.WEB.Shared.Responses
{
    public class ProFeaturesKeyResponse
    {
        public bool IsAccept { get; set; }
        public bool IsExists { get; set; }
        public bool IsExpired { get; set; }
        public string Key { get; set; }
        public int DaysLeft { get; set; }
        public string Message { get; set; }
    }
}
