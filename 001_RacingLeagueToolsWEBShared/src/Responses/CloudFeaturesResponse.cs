/*
 * Response that bundles a user's cloud permissions, the available servers and the user's storages.
 */
using RacingLeagueTools.WEB.Shared.Models;

namespace RacingLeagueTools.WEB.Shared.Responses
{
    public class CloudFeaturesResponse
    {
        public CloudUserPermissions CloudUserPermissions { get; set; }
        public ICollection<CloudServerInfo> ServersAvailable { get; set; }
        public ICollection<CloudStorageInfo> CloudStorages { get; set; }
    }
}
