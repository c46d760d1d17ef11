/*
 * Two enums: badge colours Purple and Yellow, and driver roles Primary and Reserve.
 */
namespace RacingLeagueTools.Renderer
{
	public enum BadgeType
	{
		Purple,
		Yellow
	}

	public enum DriverRole
	{
		Primary,
		Reserve
	}
}
