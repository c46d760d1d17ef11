/*
 * Statistics row with no members beyond Driver; StatisticsData lists rows of this type.
 */
namespace RacingLeagueTools.Renderer.Models.Data {
	public class StatisticsDriver : Driver {
	}
}
