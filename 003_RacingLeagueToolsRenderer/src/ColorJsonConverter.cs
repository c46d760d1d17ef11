/*
 * Converts ImageSharp colors to and from JSON strings. Reading strips any leading '#' characters
 * and parses the rest as hex. Writing puts a single '#' in front of the hex form.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using SixLabors.ImageSharp;

namespace RacingLeagueTools.Renderer {
	public class ColorJsonConverter : JsonConverter<Color> {
		public override Color Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
			var hex = reader.GetString()!.TrimStart('#');
			return Color.ParseHex(hex);
		}
		public override void Write(Utf8JsonWriter writer, Color value, JsonSerializerOptions options) => writer.WriteStringValue("#" + value.ToHex());
	}
}
