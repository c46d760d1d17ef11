/*
 * Holds a color as three bytes and turns it into an opaque ImageSharp Color on demand.
 */
using SixLabors.ImageSharp;

namespace RacingLeagueTools.Renderer {
	public struct ColorRgb{
		public byte R, G, B;
		public ColorRgb(byte r, byte g, byte b) {
			R = r; G = g; B = b;
		}
		public Color GetColor()
		{
			return Color.FromRgb(R, G, B);
		}
	}
}
