/*
 * Reads a horizontal alignment from a case-insensitive string. 'center' and 'right' map to their
 * values, and any other text, including 'left', falls back to Left. Writing uses the enum name,
 * which reads back to the same value.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using SixLabors.Fonts;

namespace RacingLeagueTools.Renderer {
	public class HorizontalAlignmentJsonConverter : JsonConverter<HorizontalAlignment> {
		public override HorizontalAlignment Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
			var str = reader.GetString()!.ToLower();
			HorizontalAlignment horAlignment = HorizontalAlignment.Left;

			switch(str) {
				case "center": horAlignment = HorizontalAlignment.Center; break;
				case "right": horAlignment = HorizontalAlignment.Right; break;
			}
			return horAlignment;
		}
		public override void Write(Utf8JsonWriter writer, HorizontalAlignment value, JsonSerializerOptions options) {
			writer.WriteStringValue(value.ToString());
		}
	}
}
