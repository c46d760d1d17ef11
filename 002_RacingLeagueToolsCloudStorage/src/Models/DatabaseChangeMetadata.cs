/*
 * Records one change to a cloud database: its version, method, action and the user who made it, as
 * kept in CloudDbMetadata.LastChanges.
 */
using RacingLeagueTools.WEB.Shared.Models;
using System;

namespace RacingLeagueTools.CloudStorage.Models
{
    [Serializable]
    public class DatabaseChangeMetadata
    {
        public int Version { get; set; }
        public DatabaseChangeMethod Method { get; set; }
        public string Action { get; set; }
        public string UserName { get; set; }
        public int UserId { get; set; }
    }
}
