/*
 * Common identity fields that every request type shown here inherits.
 */
namespace RacingLeagueTools.WEB.Shared.Requests
{
    public class BaseRequest
    {
        public string MachineId { get; set; }
        public string ClientId { get; set; }
        public int UserId { get; set; }
        public string UserToken { get; set; }
    }
}
