/*
 * Checks the static WebHelpers utilities with xUnit against fixed expected results: email
 * validation, random string, number and id generation, machine id comparison and password hashing.
 */
using RacingLeagueTools.WEB.Shared;
using Xunit;

namespace RacingLeagueTools.Tests.WebShared;

public class WebHelpersTests
{
    /// <summary>
    /// A trailing dot after the domain or a missing at sign must fail, as must the empty string.
    /// </summary>
    [Theory]
    [InlineData("driver@league.com", true)]
    [InlineData("driver@league.com.", false)]
    [InlineData("driver at league", false)]
    [InlineData("", false)]
    public void IsValidEmail(string email, bool expected)
    {
        Assert.Equal(expected, WebHelpers.IsValidEmail(email));
    }

    [Fact]
    public void UniqueStringsHaveTheAskedLength()
    {
        Assert.Equal(5, WebHelpers.GenerateUniqueString(5).Length);
        var longer = WebHelpers.GenerateUniqueString(60);
        Assert.Equal(60, longer.Length);
        // Two 60-character draws must differ, so generation cannot be fixed.
        Assert.NotEqual(longer, WebHelpers.GenerateUniqueString(60));
    }

    [Fact]
    public void UniqueNumbersAreDigitsOnly()
    {
        Assert.Matches("^[0-9]{12}$", WebHelpers.GenerateUniqueNumber(12));
    }

    [Fact]
    public void CloudIdsAreFourLettersOrDigits()
    {
        // Twenty draws raise the chance of catching a character outside uppercase letters and
        // digits.
        for (var i = 0; i < 20; i++)
            Assert.Matches("^[A-Z0-9]{4}$", WebHelpers.GenerateRandomCloudId());
    }

    /// <summary>
    /// The ids read as three six-character blocks: two matching blocks pass, one does not, a
    /// shorter target fails, and a null first id passes.
    /// </summary>
    [Theory]
    [InlineData("AAAAAABBBBBBCCCCCC", "AAAAAABBBBBBXXXXXX", true)]
    [InlineData("AAAAAABBBBBBCCCCCC", "XXXXXXBBBBBBCCCCCC", true)]
    [InlineData("AAAAAABBBBBBCCCCCC", "AAAAAAXXXXXXYYYYYY", false)]
    [InlineData("AAAAAABBBBBBCCCCCC", "AAAAAABBBBBBCCCCC", false)]
    [InlineData(null, "AAAAAABBBBBBCCCCCC", true)]
    public void MachineIdsMatchOnTwoOfThreeParts(string init, string target, bool expected)
    {
        Assert.Equal(expected, WebHelpers.CompareMachineUniqueId(init, target));
    }

    [Fact]
    public void HashPasswordIsLowerCaseHexSha256()
    {
        // The expected value is the standard SHA-256 digest of "abc" in lowercase hex.
        Assert.Equal("ba7636373b41d9e2f21ad155e806639ad2ece9a3b7841b1c721466f4d865d212", WebHelpers.HashPassword("abc"));
    }
}
