/*
 * Tests the shared helpers: string lowercasing, truncation and newline trimming, rounding
 * conversions to int, flag listing, visiting a two-dimensional array, reference equality, version
 * parsing and comparison, the JSON converter that stores versions as integers, and the user stored
 * on ObjectManager.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using RacingLeagueTools.SharedLibrary;
using RacingLeagueTools.SharedLibrary.Models;
using RacingLeagueTools.SharedLibrary.Utils;
using Xunit;

namespace RacingLeagueTools.Tests.SharedLibrary;

public class UtilitiesTests
{
    /// <summary>
    /// None is zero, so it is reported as set in any value.
    /// </summary>
    [Flags]
    public enum Options { None = 0, Penalties = 1, Points = 2, Stints = 4 }

    [Fact]
    public void StringExtensions()
    {
        Assert.Equal("driver", "Driver".FirstCharToLowerCase());
        Assert.Equal("d", "D".FirstCharToLowerCase());
        Assert.Null(((string)null).FirstCharToLowerCase());

        // hello world at 8 is cut back to the last whole word, hello, plus the default ellipsis. A
        // string with no space is cut at exactly 8 characters plus the given suffix. A string
        // within the limit is unchanged, and a limit of 0 throws.
        Assert.Equal("hello...", "hello world".TruncateLongStringAtWord(8));
        Assert.Equal("abcdefgh~", "abcdefghijkl".TruncateLongStringAtWord(8, "~"));
        Assert.Equal("short", "short".TruncateLongStringAtWord(8));
        Assert.Throws<ArgumentOutOfRangeException>(() => "x".TruncateLongStringAtWord(0));

        // Only the trailing run of newlines is removed; the leading one stays.
        Assert.Equal("\r\nabc", "\r\nabc\r\n\n".TrimEndEmptyNewLines());
    }

    [Fact]
    public void ConversionsToInt32()
    {
        Assert.Equal(12, "12".TryConvertToInt32());
        // Unparsable text, NaN and 1e12, which lies beyond the int range, all give 0. 2.5 gives 2
        // and 6.6 gives 7, so midpoints go to the even neighbour.
        Assert.Equal(0, "twelve".TryConvertToInt32());
        Assert.Equal(3, (-2.6).TryConvertToInt32());
        Assert.Equal(2, 2.5.TryConvertToInt32());
        Assert.Equal(0, double.NaN.TryConvertToInt32());
        Assert.Equal(7, 6.6f.TryConvertToInt32());
        Assert.Equal(0, float.NaN.TryConvertToInt32());
        Assert.Equal(0, 1e12f.TryConvertToInt32());
    }

    [Fact]
    public void GetFlagsYieldsEverySetMember()
    {
        // Members come in declaration order. Points is not set and is left out.
        Assert.Equal(new Enum[] { Options.None, Options.Penalties, Options.Stints }, (Options.Penalties | Options.Stints).GetFlags());
    }

    [Fact]
    public void ForEachVisitsEveryElementFirstDimensionFastest()
    {
        // For a 2 by 3 array the first index changes fastest: 00, 10, 01 and so on. An array with
        // zero rows calls the action never, so the count stays 6.
        var array = new int[2, 3];
        var visited = new List<string>();
        array.ForEach((a, position) => visited.Add($"{position[0]}{position[1]}"));

        Assert.Equal(new[] { "00", "10", "01", "11", "02", "12" }, visited);
        new int[0, 3].ForEach((a, position) => visited.Add("empty"));
        Assert.Equal(6, visited.Count);
    }

    [Fact]
    public void ReferenceEqualityIgnoresEqualValues()
    {
        // Named in full because the framework has a type with the same name. new string gives two
        // distinct instances with equal content, and null hashes to 0.
        var comparer = new RacingLeagueTools.SharedLibrary.Utils.ReferenceEqualityComparer();
        var text = new string('a', 3);

        Assert.True(comparer.Equals(text, text));
        Assert.False(comparer.Equals(text, new string('a', 3)));
        Assert.Equal(0, comparer.GetHashCode(null));
    }

    [Fact]
    public void VersionsParseAndCompare()
    {
        Assert.Equal("1.0", new VersionDescription(null).ToString());
        Assert.Equal("2.0", new VersionDescription("2.x").ToString());
        Assert.Equal("1.2.3", new VersionDescription("1.2.3").ToString());
        Assert.Equal("1.2.3.4", new VersionDescription("1.2.3.4.5").ToString());
        Assert.Equal(1234, new VersionDescription("1.2.3.4").IntegerValue);

        var older = new VersionDescription("1.2");
        var newer = new VersionDescription("1.10");
        Assert.True(newer > older);
        Assert.True(older < newer);
        Assert.False(older > new VersionDescription("1.2"));
        Assert.True(older.Compare(new VersionDescription("1.2.0.1"), older) > 0);
        Assert.Equal(1, older.Compare(older, null));
        Assert.Equal(-1, older.Compare(null, older));
    }

    public class Versioned
    {
        [JsonConverter(typeof(VersionIntJsonConverter))]
        public int Version { get; set; }
    }

    /// <summary>
    /// 1.5 reads as 15 and 2 as 20, while empty or non-numeric text falls back to 10. Writing 15
    /// produces 1.5 again.
    /// </summary>
    [Theory]
    [InlineData("\"1.5\"", 15)]
    [InlineData("\"2\"", 20)]
    [InlineData("\"\"", 10)]
    [InlineData("\"beta\"", 10)]
    public void VersionNumbersReadFromText(string json, int expected)
    {
        Assert.Equal(expected, System.Text.Json.JsonSerializer.Deserialize<Versioned>($"{{\"Version\": {json}}}").Version);
    }

    [Fact]
    public void VersionNumbersReadBackWhatIsWritten()
    {
        var json = System.Text.Json.JsonSerializer.Serialize(new Versioned { Version = 15 });
        Assert.Equal("{\"Version\":\"1.5\"}", json);
        Assert.Equal(15, System.Text.Json.JsonSerializer.Deserialize<Versioned>(json).Version);
    }

    [Fact]
    public void InitUserReplacesTheStoredUser()
    {
        // The second call replaces both the id and the name.
        ObjectManager.InitUser(7, "steward");
        ObjectManager.InitUser(8, "owner");

        Assert.Equal(8, ObjectManager.UserId);
        Assert.Equal("owner", ObjectManager.UserName);
    }
}
