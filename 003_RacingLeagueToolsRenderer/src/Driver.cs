/*
 * One driver row shared by all result kinds: name, team and team color, picture, finishing state,
 * role, position, a main value with its display string, tyres, stints and extra data values.
 * Subclasses add the fields of each report.
 */
using RacingLeagueTools.DAL.Entities;
using RacingLeagueTools.DAL.Entities.Base;

namespace RacingLeagueTools.Renderer {
	public class Driver : IDriverDataValues {
		public string? Team { get; set; }
		public ColorRgb TeamColor { get; set; }
		public string? PicturePath { get; set; }
		public string? PictureDescription { get; set; }
		public string Name { get; set; }
		public string? Badge { get; set; }
		/// <summary>
		/// Defaults to true, so a driver counts as finished unless a caller sets otherwise.
		/// </summary>
		public bool IsFinished { get; set; } = true;
		public DriverRole Role { get; set; }
		public IEnumerable<ImageData>? BadgeIcons { get; set; } = null;
		public string Position { get; set; }
		public int PositionJump { get; set; } // виден только для драйверов позиция которых изменилась с прошлого результата
		public string MainValueString { get; set; }
		public DataValue? MainValue { get; set; } 
		public TyresType? Tyres { get; set; }
		public IList<DataValue>? DataValues { get; set; }
		public IEnumerable<TyresStint>? Stints { get; set; }
	}
}
