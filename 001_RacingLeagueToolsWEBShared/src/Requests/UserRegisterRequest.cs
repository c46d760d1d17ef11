/*
 * User registration request carrying the email and confirmation code, hardware and OS details,
 * feature flags and an optional pro key.
 */
namespace RacingLeagueTools.WEB.Shared.Requests
{
    public class UserRegisterRequest : BaseRequest
    {
        public string UserName { get; set; }
        public string Email { get; set; }
        public string ConfirmationCode { get; set; }
        public string CpuModel { get; set; }
        public string GpuModel { get; set; }
        public string RamValue { get; set; }
        public string OsVersion { get; set; }
        public bool IsHaveAdvancedFeatures { get; set; }
        public bool IsHaveProFeatures { get; set; }
        public string ProFeaturesKey { get; set; }
    }
}
