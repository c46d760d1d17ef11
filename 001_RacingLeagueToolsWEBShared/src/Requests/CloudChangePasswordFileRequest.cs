/*
 * Cloud request that carries a new database file password.
 */
namespace RacingLeagueTools.WEB.Shared.Requests
{
    public class CloudChangePasswordFileRequest : CloudRequest
    {
        public string DatabaseFilePassword { get; set; }
    }
}
