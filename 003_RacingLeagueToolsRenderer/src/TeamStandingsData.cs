/*
 * Team standings input built from StandingsDriver rows. The constructor sets top-1 selection, and
 * Drivers returns the rows as a new Driver list on each read.
 */
using System.Collections.Generic;
using System.Linq;

namespace RacingLeagueTools.Renderer {
	public class TeamStandingsData : Data {
		public TeamStandingsData() {
			IsSelectTop1 = true;
		}
		public IList<StandingsDriver> DriversData { get; set; }
		public override IList<Driver> Drivers => DriversData.Select(d => (Driver)d).ToList();
	}
}
