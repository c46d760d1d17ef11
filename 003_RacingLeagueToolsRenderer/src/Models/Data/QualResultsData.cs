/*
 * Qualifying results input: typed drivers exposed as a new Driver list on each read, plus an
 * IsCombined flag that defaults to false.
 */
using System.Collections.Generic;
using System.Linq;

namespace RacingLeagueTools.Renderer.Models.Data {
	public class QualResultsData : RacingLeagueTools.Renderer.Data {
		public IList<QualResultsDriver> DriversData { get; set; }
		public override IList<Driver> Drivers => DriversData.Select(d => (Driver)d).ToList();
		public bool IsCombined { get; set; } = false;
	}
}
