/*
 * Response for a single storage, with its permissions and server details.
 */
using RacingLeagueTools.WEB.Shared.Models;

namespace RacingLeagueTools.WEB.Shared.Responses
{
    public class CloudStorageResponse
    {
        public CloudStorageInfo CloudStorageInfo { get; set; }
        public CloudUserPermissions CloudUserPermissions { get; set; }
        public CloudServerInfo CloudServerInfo { get; set; }
    }
}
