/*
 * Request to check a pro features key, with an access id, user name and league.
 */
namespace RacingLeagueTools.WEB.Shared.Requests
{
    public class ProFeaturesKeyRequest : BaseRequest
    {
        public string Key { get; set; }
        public string AccessId { get; set; }
        public string UserName { get; set; }
        public string LeagueName { get; set; }
    }
}
