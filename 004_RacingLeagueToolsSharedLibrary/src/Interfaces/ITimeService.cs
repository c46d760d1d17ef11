/*
 * Declares the clock service: the current time as offset, local, UTC and Unix values, the
 * network-time offset, Unix-time conversions, and conversions between UTC and a TimeZoneUser in
 * both directions. Init's NTP flag defaults to true.
 */
using System;
using System.Threading.Tasks;
using RacingLeagueTools.DAL.Entities.Base;

namespace RacingLeagueTools.SharedLibrary.Interfaces
{
    public interface ITimeService
    {
        DateTimeOffset CurrentDateTime { get; }
        DateTime CurrentDateTimeLocal { get; }
        DateTime CurrentDateTimeUtc { get; }
        long CurrentDateTimeUtcUnix { get; }
        TimeSpan OffsetNetworkTime { get; }

        DateTimeOffset GetDateTimeFromUnixTime(long unixTime);
        DateTime GetDateTimeUtcFromUnixTime(long unixTime);
        Task Init(bool isUseNtpService = true);
        DateTime ConvertUtcDateToTimeZoneUser(DateTime date, TimeZoneUser timeZone);
        DateTime ConvertTimeZoneUserToUtcDate(DateTime date, TimeZoneUser timeZone);
    }
}
