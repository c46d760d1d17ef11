/*
 * Base for drawable elements with CSS-like layout data: an anchor position, margins, paddings, and
 * a fill color or gradient stops. SetMargin sets one side and returns the element so calls can be
 * chained. Subclasses hide SetMargin so that it returns their own type.
 */
using RacingLeagueTools.Renderer.Helpers;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing.Processing;
using System.Collections.Generic;

namespace RacingLeagueTools.Renderer {
	// to archive positioning like CSS
	public class GraphicElement {
		public Point Position { get; set; } // storage of original position, after each operation, positions should be updated at most with Margin shift

		public int MarginLeft { get; set; }
		public int MarginRight { get; set; }
		public int MarginTop { get; set; }
		public int MarginBottom { get; set; }
		public int PaddingLeft { get; set; }
		public int PaddingRight { get; set; }
		public int PaddingTop { get; set; }
		public int PaddingBottom { get; set; }
		public Color Color { get; set; }
		public IList<GradientStop>? GradientStops { get; set; }
		/// <summary>
		/// Leaves Position at the origin and Color at its default value.
		/// </summary>
		public GraphicElement() { }
		public GraphicElement(Point position, Color color) {
			Position = position;
			Color = color;
		}

		/// <summary>
		/// A direction other than the four handled leaves every margin unchanged, and the element
		/// is still returned.
		/// </summary>
		public GraphicElement SetMargin(Direction direction, int value) {
			switch(direction) {
				case Direction.Left: MarginLeft = value; break;
				case Direction.Right: MarginRight = value; break;
				case Direction.Down: MarginBottom = value; break;
				case Direction.Up: MarginTop = value; break;
			}
			return this;
		}
	}
}
