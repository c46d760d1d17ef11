/*
 * Lineup row: a Driver with one optional extra text value, ExtData1.
 */
namespace RacingLeagueTools.Renderer.Models.Data {
	public class LineupDriver : Driver {
		public string? ExtData1 { get; set; }
	}
}
