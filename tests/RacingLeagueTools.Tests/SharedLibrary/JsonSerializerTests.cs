/*
 * Checks the project's JsonSerializer. Null properties are left out when writing, files with
 * comments and trailing commas still read, and a missing file or blank string gives null.
 */
using Xunit;
using Serializer = RacingLeagueTools.SharedLibrary.JsonSerializer;

namespace RacingLeagueTools.Tests.SharedLibrary;

public class JsonSerializerTests
{
    public class Settings
    {
        public string Name { get; set; }
        public string Note { get; set; }
        public int Count { get; set; }
    }

    [Fact]
    public async Task FileRoundTripsWithoutNullValues()
    {
        var file = Path.GetTempFileName();
        try
        {
            await Serializer.SerializeAsync(new Settings { Name = "Monza", Count = 3 }, file);
            Assert.DoesNotContain("Note", File.ReadAllText(file));

            var read = await Serializer.DeserializeAsync<Settings>(file);
            Assert.Equal("Monza", read.Name);
            Assert.Equal(3, read.Count);
            Assert.Null(read.Note);

            // A line comment and a trailing comma, as in a hand-edited settings file.
            File.WriteAllText(file, "{ // hand-edited\n \"Name\": \"Spa\", }");
            Assert.Equal("Spa", (await Serializer.DeserializeAsync<Settings>(file)).Name);
        }
        finally
        {
            File.Delete(file);
        }
        // Runs after the file is deleted: a missing file yields null rather than throwing.
        Assert.Null(await Serializer.DeserializeAsync<Settings>(file));
    }

    [Fact]
    public void StringIsDeserializedAndBlankTextGivesNull()
    {
        Assert.Equal(7, Serializer.DeserializeFromString<Settings>("{\"Count\": 7, /* c */}").Count);
        Assert.Null(Serializer.DeserializeFromString<Settings>("  "));
    }
}
