namespace RacingLeagueTools.WEB.Shared.Models
{
    /// <summary>
    /// Where a cloud storage server is and how to sign in to it.
    /// </summary>
    public class CloudServerInfo
    {
        public string Prefix { get; set; }
        public string Host { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
