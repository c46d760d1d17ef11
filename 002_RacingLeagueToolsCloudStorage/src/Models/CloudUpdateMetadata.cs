/*
 * Describes an app release or message entry kept in MongoDB, adding a date, message flags and
 * text, links and a release type to AppVersion.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using RacingLeagueTools.WEB.Shared.Models;
using System;
using System.Text.Json.Serialization;

namespace RacingLeagueTools.CloudStorage.Models
{
    [Serializable]
    public class CloudUpdateMetadata : AppVersion
    {
        public DateTime Date { get; set; }
        public bool IsMessage { get; set; }
        public bool IsImportantMessage { get; set; }
        public int MessageId { get; set; }
        public string MessageText { get; set; }
        public string MainLink { get; set; }
        public string MainLinkDescription { get; set; }
        public string DonwloadLink { get; set; }
        /// <summary>
        /// ReleaseTypeCloud is written by name both in JSON and in BSON, so the API and the
        /// database use the same text form.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        [BsonRepresentation(MongoDB.Bson.BsonType.String)]
        public AppReleaseType ReleaseTypeCloud { get; set; }
        [BsonId]
        public ObjectId Id { get; set; }
    }
}
