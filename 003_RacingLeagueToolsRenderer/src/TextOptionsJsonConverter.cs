/*
 * Reads text options from strings of the form 'horizontal;vertical', lowercasing the whole input
 * first. An unknown horizontal word gives Left and an unknown vertical word gives Center. The
 * result is built on GraphicSettingsProvider.defaultFont.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using SixLabors.Fonts;

namespace RacingLeagueTools.Renderer {
	public class TextOptionsJsonConverter : JsonConverter<TextOptions> {
		public const string JsonSymbolSepartor = ";";
		public override TextOptions? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
			var array = reader.GetString()!.ToLower().Split(JsonSymbolSepartor);

			HorizontalAlignment horAlignment = HorizontalAlignment.Left;
			VerticalAlignment verAlignment = VerticalAlignment.Center;

			switch(array[0]) {
				case "center": horAlignment = HorizontalAlignment.Center; break;
				case "right": horAlignment = HorizontalAlignment.Right; break;
			}
			// A second part is required: a string without ';' throws at this index. For example,
			// 'Right;Top' gives Right and Top.
			switch(array[1]) {
				case "top": verAlignment = VerticalAlignment.Top; break;
				case "center": break;
				case "bottom": verAlignment = VerticalAlignment.Bottom; break;
			}

			// The font in these options always comes from the default font, not from an element's
			// Font.
			var textOptions = new TextOptions(GraphicSettingsProvider.defaultFont) {
				HorizontalAlignment = horAlignment,
				VerticalAlignment = verAlignment
			};
			return textOptions;
		}
		/// <summary>
		/// Writes the enum names, such as 'Center;Bottom', which the reader accepts after
		/// lowercasing.
		/// </summary>
		public override void Write(Utf8JsonWriter writer, TextOptions value, JsonSerializerOptions options) => writer.WriteStringValue(value.HorizontalAlignment.ToString() + JsonSymbolSepartor + value.VerticalAlignment.ToString());
	}
}
