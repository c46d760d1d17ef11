/*
 * Derives from BaseRequest rather than CloudRequest, so it declares its own CloudId alongside the
 * user credentials.
 */
namespace RacingLeagueTools.WEB.Shared.Requests
{
    public class CloudUserRegisterRequest : BaseRequest
    {
        public bool IsPublic { get; set; }
        public string CloudId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
