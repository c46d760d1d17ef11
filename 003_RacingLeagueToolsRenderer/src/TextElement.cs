/*
 * Text to draw, with its font, its layout options and the CSS-like layout data of GraphicElement.
 * Fluent setters change the text, position or margin and return the same instance for chaining.
 * Copy gives a separate element that can be adjusted for each row.
 */
using RacingLeagueTools.Renderer.Helpers;
using SixLabors.Fonts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing.Processing;

namespace RacingLeagueTools.Renderer {
	public class TextElement : GraphicElement, ICloneable {
		public Font Font { get; set; }
		public TextOptions TextOptions { get; set; }
		public string Text { get; set; }

		public TextElement SetText(string text) {
			Text = text;
			return this;
		}
		/// <summary>
		/// The parameterless and text-only constructors leave Font and TextOptions null until they
		/// are set.
		/// </summary>
		public TextElement() { }
		public TextElement(string txt) {
			Text = txt;
		}
		/// <summary>
		/// Passes position and color to GraphicElement and sets font, options and text here.
		/// </summary>
		public TextElement(Point position, Color color, Font font, TextOptions textOptions, string text) : base(position, color) {
			Font = font;
			TextOptions = textOptions;
			Text = text;
		}
		/// <summary>
		/// Copies every layout field. TextOptions goes into a new instance, so alignment changes on
		/// a copy do not reach the original, while Font and GradientStops are shared by reference.
		/// </summary>
		public object Clone() {
			return new TextElement( ) {
				Position = Position,
				MarginLeft = MarginLeft,
				MarginRight = MarginRight,
				MarginTop = MarginTop,
				MarginBottom = MarginBottom,
				PaddingLeft = PaddingLeft,
				PaddingRight = PaddingRight,
				PaddingTop = PaddingTop,
				PaddingBottom = PaddingBottom,
				Color = Color,
				Font = Font,
				TextOptions = TextOptions == null ? null : new TextOptions(TextOptions),
				Text = Text,
				GradientStops = GradientStops
			} ;
		}
		public TextElement Copy() {
			return (TextElement)Clone();
		}

		public TextElement SetPosition(Point position) {
			Position = position;
			return this;
		}

		public TextElement SetPositionX(int x) {
			Position = new Point(x, Position.Y);
			return this;
		}
		public TextElement SetPositionY(int y) {
			Position = new Point(Position.X, y);
			return this;
		}
		/// <summary>
		/// For example, Position (100, 40) with AddPositionY(30) gives (100, 70).
		/// </summary>
		public TextElement AddPositionX(int x) {
			Position = new Point(Position.X + x, Position.Y);
			return this;
		}
		public TextElement AddPositionY(int y) {
			Position = new Point(Position.X, Position.Y + y);
			return this;
		}
		/// <summary>
		/// Hides the base method so chained calls keep the TextElement type; the cast holds because
		/// the base returns this.
		/// </summary>
		public new TextElement SetMargin(Direction direction, int value) {
			return (TextElement)base.SetMargin(direction, value);
		}
	}
}
