/*
 * Reads a vertical alignment from a case-insensitive string. 'top' and 'bottom' map to their
 * values, and anything else, including 'center', gives Center. Writing uses the enum name, which
 * reads back to the same value.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using SixLabors.Fonts;

namespace RacingLeagueTools.Renderer {
	public class VerticalAlignmentJsonConverter : JsonConverter<VerticalAlignment> {
		public override VerticalAlignment Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
			var str = reader.GetString()!.ToLower();
			VerticalAlignment verticalAlignment = VerticalAlignment.Center;

			switch(str) {
				case "top": verticalAlignment = VerticalAlignment.Top; break;
				case "bottom": verticalAlignment = VerticalAlignment.Bottom; break;
			}
			return verticalAlignment;
		}
		public override void Write(Utf8JsonWriter writer, VerticalAlignment value, JsonSerializerOptions options) {
			writer.WriteStringValue(value.ToString());
		}
	}
}
