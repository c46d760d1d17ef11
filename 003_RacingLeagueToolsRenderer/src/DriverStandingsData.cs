/*
 * Driver standings input whose constructor turns on top-1 and top-3 selection. Drivers returns the
 * typed standings rows as a new Driver list on each read, and throws if DriversData is null.
 */
using System.Collections.Generic;
using System.Linq;

namespace RacingLeagueTools.Renderer {
	public class DriverStandingsData : Data {
		public DriverStandingsData() {
			IsSelectTop1 = true;
			IsSelectTop3 = true;
		}
		public IList<StandingsDriver> DriversData { get; set; }
		public override IList<Driver> Drivers => DriversData.Select(d => (Driver)d).ToList();
		public bool IsSeparateReserves { get; set; }
	}
}
