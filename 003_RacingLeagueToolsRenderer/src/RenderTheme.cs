/*
 * Theme choices for rendering, with one value, Default, which carries a Description attribute text
 * label.
 */
using System.ComponentModel;

namespace RacingLeagueTools.Renderer
{
	public enum RenderTheme
	{
		[Description("Default")]
		Default
	}
}
