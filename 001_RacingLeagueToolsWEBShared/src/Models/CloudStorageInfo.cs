/*
 * Data holder for one cloud storage: its names and identifiers, the file password, the storage
 * tier, the registration time, and the databases that belong to it.
 */
using System;
using System.Collections.Generic;

namespace RacingLeagueTools.WEB.Shared.Models
{
    public class CloudStorageInfo
    {
        public string Name { get; set; }
        public string CloudId { get; set; }
        public string PublicCloudId { get; set; }
        public int PublicAccessCategories { get; set; }
        public string DatabaseFilePassword { get; set; }
        public string LeagueName { get; set; }
        public string LeagueId { get; set; }
        public CloudStorageType CloudStorageType { get; set; }
        public DateTime RegisteredDate { get; set; }


        /// <summary>
        /// The counts are separate properties, so they can be sent without filling the Databases
        /// collection.
        /// </summary>
        public ICollection<CloudDatabaseInfo> Databases { get; set; }
        public int DatabasesCount { get; set; }
        public int DatabasesRegisteredCount { get; set; }
        public string OwnerDatabasePassword { get; set; }
        public int PublicUsersRequestsCount { get; set; }
    }
}
