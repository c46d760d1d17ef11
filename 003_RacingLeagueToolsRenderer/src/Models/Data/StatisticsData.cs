/*
 * Statistics input whose Drivers property returns the typed rows as a new Driver list on each
 * read.
 */
using System.Collections.Generic;
using System.Linq;

namespace RacingLeagueTools.Renderer.Models.Data {
	public class StatisticsData : RacingLeagueTools.Renderer.Data {
		public IList<StatisticsDriver> DriversData { get; set; }
		public override IList<Driver> Drivers => DriversData.Select(d => (Driver)d).ToList();
	}
}
