/*
 * An image placed on the canvas, with alignment and sizing values on top of the GraphicElement
 * layout data. Fluent setters change the position, image or margin and return the same instance
 * for chaining. Copy makes a new element with every layout value but no image, so an image is
 * attached to each copy separately. Dispose releases only the image the element currently holds.
 */
using SixLabors.ImageSharp;
using SixLabors.Fonts;
using RacingLeagueTools.Renderer.Helpers;
using SixLabors.ImageSharp.Drawing.Processing;
using System.Text.Json.Serialization;

namespace RacingLeagueTools.Renderer {
	public class ImageElement : GraphicElement, IDisposable {
		/// <summary>
		/// Excluded from JSON, so a deserialized element starts without an image.
		/// </summary>
		[JsonIgnore]
		public Image Image { get; set; }
		public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Left;
		public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Top;
		/// <summary>
		/// All four sizing values default to 0.
		/// </summary>
		public int ScaleWidth { get; set; } = 0;
		public int ScaleHeight { get; set; } = 0;
		public int DesiredWidth { get; set; } = 0;
		public int DesiredHeight { get; set; } = 0;

		public ImageElement() { }
		public ImageElement(Image image) {
			Image = image;
		}

		public ImageElement SetImage(Image image) {
			Image = image;
			return this;
		}

		public ImageElement SetPosition(Point position) {
			Position = position;
			return this;
		}
		/// <summary>
		/// Builds a new element from every layout field but leaves Image unset. GradientStops is
		/// shared by reference, so changing that list through one element affects its copies.
		/// </summary>
		public object Clone() {
			return new ImageElement() {
				Position = Position,
				MarginLeft = MarginLeft,
				MarginRight = MarginRight,
				MarginTop = MarginTop,
				MarginBottom = MarginBottom,
				PaddingLeft = PaddingLeft,
				PaddingRight = PaddingRight,
				PaddingTop = PaddingTop,
				PaddingBottom = PaddingBottom,
				HorizontalAlignment = HorizontalAlignment,
				VerticalAlignment = VerticalAlignment,
				DesiredWidth = DesiredWidth,
				DesiredHeight = DesiredHeight,
				Color = Color,
				ScaleWidth = ScaleWidth,
				ScaleHeight = ScaleHeight,
				GradientStops = GradientStops
			};
		}
		/// <summary>
		/// Typed wrapper over Clone.
		/// </summary>
		public ImageElement Copy() {
			return (ImageElement)Clone();
		}

		public ImageElement SetPositionX(int x) {
			Position = new Point(x, Position.Y);
			return this;
		}
		public ImageElement SetPositionY(int y) {
			Position = new Point(Position.X, y);
			return this;
		}
		/// <summary>
		/// Add methods shift one coordinate and Set methods replace it. For example, Position (10,
		/// 20) with AddPositionX(5) gives (15, 20).
		/// </summary>
		public ImageElement AddPositionX(int x) {
			Position = new Point(Position.X + x, Position.Y);
			return this;
		}
		public ImageElement AddPositionY(int y) {
			Position = new Point(Position.X, Position.Y + y);
			return this;
		}
		/// <summary>
		/// Hides the base method so chained calls keep the ImageElement type. The cast holds
		/// because the base returns this.
		/// </summary>
		public new ImageElement SetMargin(Direction direction, int value) {
			return (ImageElement)base.SetMargin(direction, value);
		}

		/// <summary>
		/// Copies carry no image, so disposing one element disposes another's image only if the
		/// same Image was set on both.
		/// </summary>
		public void Dispose() {
			Image?.Dispose();
		}
	}
}
