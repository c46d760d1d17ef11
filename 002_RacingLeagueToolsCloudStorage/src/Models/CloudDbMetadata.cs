/*
 * Holds one MongoDB document describing a cloud-stored league database: its ids and credentials,
 * league and user details, the stored file's size and id, the latest modification and recent
 * changes, and the client app version. It has no behaviour; the driver maps each public property
 * to a field.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using RacingLeagueTools.WEB.Shared.Models;
using System;
using System.Collections.Generic;

namespace RacingLeagueTools.CloudStorage.Models
{
    [Serializable]
    public class CloudDbMetadata
    {
        /// <summary>
        /// BsonId makes this ObjectId the document's _id, separate from the string ids CloudId and
        /// PublicCloudId.
        /// </summary>
        [BsonId]
        public ObjectId Id { get; set; }
        public string CloudId { get; set; }
        public string PublicCloudId { get; set; }
        public CloudStorageType CloudStorageType { get; set; }
        public string DatabaseId { get; set; }
        public string DatabasePassword { get; set; }
        public string LeagueId { get; set; }
        public string LeagueName { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public int OwnerId { get; set; }
        public string OwnerName { get; set; }
        public bool IsOwner { get; set; }
        public byte[] LeagueRolesRaw { get; set; }
        public int LeagueMainRoleRaw { get; set; }
        public string LeaguePermissionsRaw { get; set; }
        public string LeagueCategoriesRaw { get; set; }
        public long DatabaseFileSize { get; set; }
        /// <summary>
        /// ObjectId is a value type, so instead of null a record created without a file holds
        /// ObjectId.Empty until one is assigned.
        /// </summary>
        public ObjectId DatabaseFileId { get; set; } = ObjectId.Empty;
        /// <summary>
        /// Nullable, so a record with no recorded modification stores null rather than a default
        /// date.
        /// </summary>
        public DateTime? DatabaseLastModified { get; set; }
        public DatabaseChangeMethod DatabaseLastModifiedMethod { get; set; }
        public int DatabaseLastModifiedVersion { get; set; }
        public int DatabaseLastModifiedAltVersion { get; set; }
        public string DatabaseLastModifiedHash { get; set; }
        public int DatabaseLastModifiedUserId { get; set; }
        public string LastAction { get; set; }
        /// <summary>
        /// No initializer is given, so this stays null until a caller assigns a collection.
        /// </summary>
        public ICollection<DatabaseChangeMetadata> LastChanges { get; set; }
        public DateTime? LastConnection { get; set; }
        public int AppVersionNumber { get; set; }
        /// <summary>
        /// Stored as the enum name rather than its number, so stored values read as text and do not
        /// shift if enum members are reordered.
        /// </summary>
        [BsonRepresentation(MongoDB.Bson.BsonType.String)]
        public AppReleaseType AppReleaseType { get; set; }
        public string ImportantMessage { get; set; }
    }
}
