/*
 * Data holder for one database within a cloud storage, carrying its identifiers, owner and
 * registration flags, the user's credentials, the file password and the league access data.
 */
namespace RacingLeagueTools.WEB.Shared.Models
{
    public class CloudDatabaseInfo
    {
        public string CloudId { get; set; }
        public string PublicCloudId { get; set; }
        public string DatabaseId { get; set; }
        public bool IsOwner { get; set; }
        public bool IsRegisteredUser { get; set; }

        public string UserName { get; set; }
        public string Password { get; set; }
        public bool IsRegistered { get; set; }
        public DateTime? RegisteredDate { get; set; }
        public DateTime? LastRegisteredDate { get; set; }

        public string DatabaseFilePassword { get; set; }

        /// <summary>
        /// Roles and categories are carried as raw bytes, and the main role and permissions as
        /// plain integers.
        /// </summary>
        public byte[] LeagueRolesRaw { get; set; }
        public byte[] LeagueCategoriesRaw { get; set; }
        public int LeagueDatabasePermissions { get; set; }
        public int LeagueMainRoleRaw { get; set; }
        public bool? IsBanned { get; set; }
    }
}
