/*
 * Tests TimeService, with each test building its own instance. They cover the clock without
 * network time, Unix seconds to and from DateTime, conversion between user time zones, and an
 * unreachable time server leaving the offset at zero.
 */
using RacingLeagueTools.DAL.Entities.Base;
using RacingLeagueTools.SharedLibrary.Services;
using Xunit;

namespace RacingLeagueTools.Tests.SharedLibrary;

public class TimeServiceTests
{
    [Fact]
    public async Task WithoutNtpTheClockIsTheMachinesInWholeSeconds()
    {
        var service = new TimeService();
        // Init(false) skips network time, so the offset stays zero and readings are the machine
        // clock cut to whole seconds. Millisecond is therefore 0, and a two-second tolerance
        // covers the truncation.
        await service.Init(false);

        Assert.Equal(TimeSpan.Zero, service.OffsetNetworkTime);
        var utc = service.CurrentDateTimeUtc;
        var local = service.CurrentDateTimeLocal;
        Assert.Equal(DateTimeKind.Utc, utc.Kind);
        Assert.Equal(DateTimeKind.Local, local.Kind);
        Assert.Equal(0, utc.Millisecond);
        Assert.True((DateTime.UtcNow - utc).Duration() < TimeSpan.FromSeconds(2));
        Assert.True((DateTime.Now - local).Duration() < TimeSpan.FromSeconds(2));
        Assert.True(Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - service.CurrentDateTimeUtcUnix) < 2);
    }

    [Fact]
    public void UnixTimeConvertsBothWays()
    {
        var service = new TimeService();
        // The UTC result is checked against a fixed value and its Kind. The other method returns a
        // value whose ToUnixTimeSeconds gives the same count back.
        var date = service.GetDateTimeUtcFromUnixTime(1700000000);

        Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), date);
        Assert.Equal(DateTimeKind.Utc, date.Kind);
        Assert.Equal(1700000000, service.GetDateTimeFromUnixTime(1700000000).ToUnixTimeSeconds());
    }

    [Fact]
    public void UserTimeZonesConvertBothWays()
    {
        var service = new TimeService();
        var utc = new DateTime(2024, 1, 10, 12, 0, 0, DateTimeKind.Utc);

        // For a January noon UTC, Gmt leaves the time unchanged and Cet gives 13:00, and
        // converting 13:00 back yields noon again. Local follows the machine zone with Kind Local.
        // The undefined value 9 throws in both directions.
        Assert.Equal(utc, service.ConvertUtcDateToTimeZoneUser(utc, TimeZoneUser.Gmt));
        Assert.Equal(new DateTime(2024, 1, 10, 13, 0, 0), service.ConvertUtcDateToTimeZoneUser(utc, TimeZoneUser.Cet));
        Assert.Equal(utc, service.ConvertTimeZoneUserToUtcDate(new DateTime(2024, 1, 10, 13, 0, 0), TimeZoneUser.Cet));
        var local = service.ConvertUtcDateToTimeZoneUser(utc, TimeZoneUser.Local);
        Assert.Equal(DateTimeKind.Local, local.Kind);
        Assert.Equal(utc.ToLocalTime(), local);
        Assert.Equal(utc, service.ConvertTimeZoneUserToUtcDate(local, TimeZoneUser.Local));
        Assert.Throws<ArgumentOutOfRangeException>(() => service.ConvertUtcDateToTimeZoneUser(utc, (TimeZoneUser)9));
        Assert.Throws<ArgumentOutOfRangeException>(() => service.ConvertTimeZoneUserToUtcDate(utc, (TimeZoneUser)9));
    }

    [Fact]
    public async Task UnreachableTimeServerLeavesAZeroOffset()
    {
        var service = new TimeService();
        await service.Init(true);
        // The wait gives any background query time to finish before the offset is checked.
        await Task.Delay(500);

        Assert.Equal(TimeSpan.Zero, service.OffsetNetworkTime);
        Assert.Equal(DateTimeKind.Utc, service.CurrentDateTimeUtc.Kind);
    }
}
