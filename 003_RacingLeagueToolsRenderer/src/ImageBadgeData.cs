/*
 * Value struct of public fields: header, driver and data strings plus an optional tyre type.
 */
using RacingLeagueTools.DAL.Entities.Base;

namespace RacingLeagueTools.Renderer
{
	public struct ImageBadgeData
	{
		public string Header;
		public string Driver;
		public string Data;
		public TyresType? Tyres;
	}
}
