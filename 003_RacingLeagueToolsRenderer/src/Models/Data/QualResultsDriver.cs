/*
 * Qualifying row with no members beyond Driver; QualResultsData lists rows of this type.
 */
namespace RacingLeagueTools.Renderer.Models.Data {
	public class QualResultsDriver : Driver {
	}
}
