/*
 * Four directions with fixed integer values 0 to 3, so casts to and from int keep their meaning.
 */
namespace RacingLeagueTools.Renderer.Helpers
{
	public enum Direction
	{
		Left = 0,

		Right = 1,

		Up = 2,

		Down = 3
	}
}
