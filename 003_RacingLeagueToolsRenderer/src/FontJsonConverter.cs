/*
 * Reads fonts from strings of the form family;size;style. Three named family strings map to
 * families preloaded in GraphicSettingsProvider, and any other family is created by name. Writing
 * emits the name and size only.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using SixLabors.Fonts;

namespace RacingLeagueTools.Renderer {
	public class FontJsonConverter : JsonConverter<Font> {
		public const string JsonSymbolSepartor = ";";
		/// <summary>
		/// For example: Arial;16;Regular
		/// </summary>
		public override Font? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
			var fontValue = reader.GetString()!;
			var fontValues = fontValue.Split(JsonSymbolSepartor);

			// Size is required: a string without a second part throws at the index, and a
			// non-integer size makes Convert throw a FormatException.
			int size = Convert.ToInt32(fontValues[1]);
			FontStyle style = FontStyle.Regular;
			// Style is optional and unknown words keep Regular. For example, 'Arial;16;BOLD'
			// lowercases to 'bold' and gives Bold.
			if(fontValues.Length > 2) {
				switch(fontValues[2].ToLower()) {
					case "bold": style = FontStyle.Bold; break;
					case "italic": style = FontStyle.Italic; break;
					case "bold_italic": style = FontStyle.BoldItalic; break;
				}
			}

			// Family matching is case-sensitive, unlike the style. The three named families always
			// use Regular and ignore the parsed style.
			switch(fontValues[0]) {
				case "Formula1 Display Regular": return GraphicSettingsProvider.fontF1Regular.CreateFont(size, FontStyle.Regular);
				case "Formula1 Display Wide": return GraphicSettingsProvider.fontF1Wide.CreateFont(size, FontStyle.Regular);
				case "Formula1 Display Bold": return GraphicSettingsProvider.fontF1Bold.CreateFont(size, FontStyle.Regular);
				default: return GraphicSettingsProvider.CreateFontFamily(fontValues[0]).CreateFont(size, style);
			}
		}
		/// <summary>
		/// Omits the style, so reading the written string back yields Regular.
		/// </summary>
		public override void Write(Utf8JsonWriter writer, Font value, JsonSerializerOptions options) => writer.WriteStringValue(value.Name + JsonSymbolSepartor + value.Size.ToString());
	}
}
