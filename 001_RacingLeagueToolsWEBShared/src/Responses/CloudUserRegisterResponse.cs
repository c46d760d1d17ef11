/*
 * Response to a cloud user registration, giving the server, identifiers and passwords.
 * PublicAccessCategories is a string here, while CloudStorageInfo holds an integer.
 */
using RacingLeagueTools.WEB.Shared.Models;

namespace RacingLeagueTools.WEB.Shared.Responses
{
    public class CloudUserRegisterResponse
    {
        public CloudServerInfo ServerInfo { get; set; }
        public string CloudId { get; set; }
        public string DatabaseId { get; set; }
        public string Password { get; set; }
        public string DatabaseFilePassword { get; set; }
        public string PublicAccessCategories { get; set; }
    }
}
