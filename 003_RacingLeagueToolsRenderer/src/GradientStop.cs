/*
 * A gradient color stop: a color and its offset along the gradient, given as a percentage.
 */
using Point = SixLabors.ImageSharp.Point;
using Color = SixLabors.ImageSharp.Color;

namespace RacingLeagueTools.Renderer {
	public class GradientStop {
		public Color Color { get; set; }
		public int Offset { get; set; } // [0;100]
	}
}
