/*
 * Base for requests that target one cloud through its CloudId.
 */
namespace RacingLeagueTools.WEB.Shared.Requests
{
    public class CloudRequest : BaseRequest
    {
        public string CloudId { get; set; }
    }
}
