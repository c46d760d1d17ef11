/*
 * Request to create a cloud storage, naming the storage and league, choosing a server and setting
 * the file password.
 */
namespace RacingLeagueTools.WEB.Shared.Requests
{
    public class CloudRegisterRequest : BaseRequest
    {
        public string StorageName { get; set; }
        public string LeagueName { get; set; }
        public string LeagueId { get; set; }
        public int CloudServerId { get; set; }
        public string DatabaseFilePassword { get; set; }
    }
}
