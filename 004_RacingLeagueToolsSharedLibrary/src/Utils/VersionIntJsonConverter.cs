using System;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace RacingLeagueTools.SharedLibrary.Utils;

public class VersionIntJsonConverter : JsonConverter<int>
{
    public override int Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A non-string token makes GetString throw outside the try, so that exception reaches the
        // caller.
        string stringVersion = reader.GetString();

        if (string.IsNullOrEmpty(stringVersion))
            return 10;

        try
        {
            // The first digit group is the whole part and the groups after it the fraction, and the
            // result is scaled by ten: "1.5" gives 15, "2" gives 20. When no digits are found or
            // the number overflows, the catch falls back to 10.
            var matches = Regex.Matches(stringVersion, @"\d+");

            StringBuilder sVersion = new();

            for (var i = 0; i < matches.Count; i++)
            {
                if (i == 1)
                    sVersion.Append('.');
                sVersion.Append(matches[i].Value);
            }

            var version = Convert.ToDouble(sVersion.ToString(), CultureInfo.InvariantCulture);

            return Convert.ToInt32(Math.Floor(version * 10));
        }
        catch { }

        return 10;
    }

    public override void Write(Utf8JsonWriter writer, int version, JsonSerializerOptions options)
    {
        // Example: 15 is written as "1.5".
        writer.WriteStringValue((version / 10.0f).ToString("0.0", CultureInfo.InvariantCulture));
    }
}
