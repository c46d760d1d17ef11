/*
 * Database request that also carries league roles and categories as raw bytes plus integer
 * permission values.
 */
namespace RacingLeagueTools.WEB.Shared.Requests
{
    public class CloudDatabasePermissionsRequest : CloudDatabaseRequest
    {
        public byte[] LeagueRolesRaw { get; set; }
        public int LeagueRoleMainRaw { get; set; }
        public int LeaguePermissions { get; set; }
        public byte[] LeagueCategoriesRaw { get; set; }
    }
}
