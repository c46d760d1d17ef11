/*
 * Abstract base for the input of a rendered image. It holds league, season and session header
 * texts, weather, the driver list, optional column data, picture flags and driver-selection flags.
 * Subclasses add their own typed driver list and override Drivers to expose it as plain Driver
 * objects.
 */
using RacingLeagueTools.DAL.Entities.Base;

namespace RacingLeagueTools.Renderer {
	public abstract class Data {
		public string LeagueName { get; set; }
		public byte[]? LeagueLogo { get; set; }
		public string SeasonName { get; set; }
		public string MainHeader { get; set; }
		public string? MainHeaderPicturePath { get; set; }
		public string? MainHeaderExtended { get; set; } // "RD - Rapid Diminutives"
		public string? ProgressSeason { get; set; } // "Race 3/15 (20%)"
		public string? ProgressSeasonPercentageDescription { get; set; } // "Race 3 completed (20%)"
		public string? SessionInfo { get; set; } // "Brands Hatch Circuit"
		public string? EventPicturePath { get; set; }
		public string? EventHeader { get; set; } // "INTERLAGOS"
		public string? SessionDuration { get; set; } // "Race duration: 25%"
		public string? WeatherInfo { get; set; } // "Rain [66%]""
		public WeatherType WeatherType { get; set; }

		/// <summary>
		/// Virtual so each result type can serve this list from its own typed collection. The shown
		/// subclasses build a new list on every read, so adding to the returned list changes
		/// nothing that is stored.
		/// </summary>
		public virtual IList<Driver> Drivers { get; set; }

		public string? MainValueHeader { get; set; }
		public string? FooterDescription { get; set; } // Author
		public IList<ColumnDataValues>? ColumnsData { get; set; }
		public bool IsRenderDriverPicture { get; set; } = true;
		public bool IsRenderDriverPictureDescription { get; set; } = true;
		/// <summary>
		/// Only top-1 selection is on by default here; derived constructors switch on more of these
		/// flags.
		/// </summary>
		public bool IsSelectTop1 { get; set; } = true;
		public bool IsSelectTop3 { get; set; } = false;
		public bool IsSelectOutOf10 { get; set; } = false;
		public bool IsSelectReserve { get; set; } = false;
		// Image output properties
		public int OutputImageQuality { get; set; } = 100;
	}
}
