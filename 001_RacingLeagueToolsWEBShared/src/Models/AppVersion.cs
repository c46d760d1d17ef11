/*
 * Declares an empty model class; it carries no properties or behaviour.
 */
namespace RacingLeagueTools.WEB.Shared.Models
{
    public class AppVersion
    {
    }
}
