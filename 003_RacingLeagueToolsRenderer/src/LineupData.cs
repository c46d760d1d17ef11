/*
 * Lineup input holding typed lineup drivers, which Drivers exposes as a new Driver list on each
 * read. It also holds a LineupsBasedType setting.
 */
using System.Collections.Generic;
using System.Linq;

using RacingLeagueTools.DAL.Entities.Base;
using RacingLeagueTools.Renderer.Models.Data;

namespace RacingLeagueTools.Renderer {
	public class LineupData : Data {
		public IList<LineupDriver> DriversData { get; set; }
		public override IList<Driver> Drivers => DriversData.Select(d => (Driver)d).ToList();
		public LineupsBasedType LineupsBasedType { get; set; }
	}
}
