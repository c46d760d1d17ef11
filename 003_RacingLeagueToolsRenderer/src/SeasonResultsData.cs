/*
 * Season results input that adds nothing to Data and uses the base Drivers property as is.
 */
using RacingLeagueTools.DAL.Entities.Base;

namespace RacingLeagueTools.Renderer {
	public class SeasonResultsData : Data {
	}
}
