/*
 * Cloud request carrying the public access categories as an integer.
 */
namespace RacingLeagueTools.WEB.Shared.Requests
{
    public class PublicCloudRequest : CloudRequest
    {
        public int PublicAccessCategores { get; set; }
    }
}
