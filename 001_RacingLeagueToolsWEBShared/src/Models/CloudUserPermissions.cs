/*
 * Limits on cloud use for one user: how many clouds and users per cloud are allowed, how many are
 * used, and whether public clouds are offered.
 */
namespace RacingLeagueTools.WEB.Shared.Models
{
    public class CloudUserPermissions
    {
        /// <summary>
        /// Nullable, so a null value can mean no tier is specified.
        /// </summary>
        public CloudStorageType? CloudStorageTypeAvailable { get; set; }
        public int DefaultUsersPerCloud { get; set; }
        public int MaximumUsersPerCloud { get; set; }
        public int MaximumNumberClouds { get; set; }
        public int NumberCloudsCreated { get; set; }
        public int NumberCloudsRemaining { get; set; }
        public bool IsPublicCloudAvailable { get; set; }
    }
}
