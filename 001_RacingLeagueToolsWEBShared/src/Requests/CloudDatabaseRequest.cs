/*
 * Cloud request that adds a database identifier and its password.
 */
namespace RacingLeagueTools.WEB.Shared.Requests
{
    public class CloudDatabaseRequest : CloudRequest
    {
        public string DatabaseId { get; set; }
        public string Password { get; set; }
    }
}
