/*
 * Race results input and its driver row. The data adds badge data for the fastest lap, the driver
 * of the day and previous wins, plus flags for rendering penalties, fastest lap and points. Each
 * RaceResultsDriver carries its fastest lap with tyres and lap number, points, three penalty texts
 * and its own selection flags.
 */
using System.Collections.Generic;
using System.Linq;

using RacingLeagueTools.DAL.Entities.Base;

namespace RacingLeagueTools.Renderer {
	public class RaceResultsData : Data {
		public IList<RaceResultsDriver> DriversData { get; set; }
		public override IList<Driver> Drivers => DriversData.Select(d => (Driver)d).ToList();
		public ImageBadgeData? FastLapInfo { get; set; }
		public ImageBadgeData? DriverDayInfo { get; set; }
		public List<ImageBadgeData>? PrevWinsInfo { get; set; }
		/// <summary>
		/// Base initializers run before this body, so these assignments turn on the top-3 and
		/// out-of-10 flags that default to false in Data.
		/// </summary>
		public RaceResultsData() {
			IsSelectTop1 = true;
			IsSelectTop3 = true;
			IsSelectOutOf10 = true;
		}
		public bool IsRenderTimePenalties { get; set; } = true;
		public bool IsRenderFastestLap { get; set; } = true;
		public bool IsRenderPoints { get; set; } = true;
	}

	public class RaceResultsDriver : Driver{
		public string? FastestLap { get; set; }
		public TyresType? FastestLapTyres { get; set; }
		public int FastestLapNumLap { get; set; }
		public string? Points { get; set; }
		public string? PenaltyGame { get; set; }
		public string? PenaltyStewards { get; set; }
		public string? PenaltyTeam { get; set; }
		public bool IsTimePenaltySelected { get; set; } = false;
		public bool IsFastesLapSelected { get; set; } = false;
		public bool IsPointsSelected { get; set; } = false;
	}
}
