/*
 * Standings row that adds wins, silvers, bronzes, fast laps and starts to Driver, all stored as
 * display strings.
 */
namespace RacingLeagueTools.Renderer {
	public class StandingsDriver : Driver {
		public string Wins { get; set; }
		public string Silvers { get; set; }
		public string Bronzes { get; set; }
		public string FastLaps { get; set; }
		public string Starts { get; set; }
	}
}
