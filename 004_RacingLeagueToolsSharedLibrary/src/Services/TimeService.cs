/*
 * Supplies the current time as the local clock plus an offset learned from an NTP server, cut to
 * whole seconds, and converts dates between UTC and the user's chosen zone. Init can start a
 * background lookup: SynchronizeWithNetworkTime runs GetNetworkOffset on another task and waits up
 * to five seconds, and the offset it stores is what every Current* property adds. Until that
 * lookup finishes, or if it fails, the offset is zero and the clock is the plain system clock.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using GuerrillaNtp;
using RacingLeagueTools.DAL.Entities.Base;
using RacingLeagueTools.SharedLibrary.Interfaces;

namespace RacingLeagueTools.SharedLibrary.Services
{
    public class TimeService : ITimeService
    {
        /// <summary>
        /// Временной offset сетевого времени.
        /// </summary>
        private TimeSpan _offsetNetworkTime = TimeSpan.Zero;

        /// <summary>
        /// Макисмально допустимый интервал поиска сетевого времени.
        /// </summary>
        private readonly TimeSpan _maxSynchTimeInterval = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Текущая дата со смещением от сетевого времени.
        /// </summary>
        public DateTimeOffset CurrentDateTime => ClearifyDateTimeOffset(DateTimeOffset.Now + _offsetNetworkTime);

        public DateTime CurrentDateTimeLocal { get
            {
                // CurrentDateTime is already whole seconds. The DateTime constructor in
                // ClearifyDateTime gives Unspecified kind, so the kind is set again on the next
                // line.
                var dt = ClearifyDateTime(CurrentDateTime.LocalDateTime);
                return DateTime.SpecifyKind(dt, DateTimeKind.Local);
            } }
        public DateTime CurrentDateTimeUtc { get
            {
                var dt = ClearifyDateTime(CurrentDateTime.UtcDateTime);
                return DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            } }

        /// <summary>
        /// Seconds since the Unix epoch, taken from the corrected clock, so this value moves with
        /// the network offset.
        /// </summary>
        public long CurrentDateTimeUtcUnix => CurrentDateTime.ToUnixTimeSeconds();

        /// <summary>
        /// Сетевой time offset.
        /// </summary>
        public TimeSpan OffsetNetworkTime => _offsetNetworkTime; 
        
        public DateTimeOffset GetDateTimeFromUnixTime(long unixTime) => DateTimeOffset.FromUnixTimeSeconds(unixTime);
        /// <summary>
        /// FromUnixTimeSeconds returns offset zero, so its DateTime already holds the UTC reading
        /// and only the kind is changed.
        /// </summary>
        public DateTime GetDateTimeUtcFromUnixTime(long unixTime) => DateTime.SpecifyKind(GetDateTimeFromUnixTime(unixTime).DateTime, DateTimeKind.Utc);



        /// <summary>
        /// Инициализация объекта, запуск синхронизации с сетевым временем в фоне.
        /// </summary>
        public Task Init(bool isUseNtpService = true)
        {
            if (!isUseNtpService)
                return Task.CompletedTask;

            try
            {
                // Not awaited: Init returns a completed task at once. The try covers only starting
                // the task, not the lookup itself.
                Task.Run(() => SynchronizeWithNetworkTime(_maxSynchTimeInterval));
            }
            catch
            {
            }

            return Task.CompletedTask;
        }


        /// <summary>
        /// Конвертировать дату, которая указана без учета временной зоны, в глобальную дату.
        /// </summary>
        public DateTime ConvertUtcDateToTimeZoneUser(DateTime date, TimeZoneUser timeZone)
        {
            switch (timeZone)
            {
                case TimeZoneUser.Gmt:
                    return DateTime.SpecifyKind(date, DateTimeKind.Utc);
                case TimeZoneUser.Local:
                    // ToLocalTime treats an Unspecified input as UTC, which matches the zone-less
                    // date this method takes.
                    return DateTime.SpecifyKind(date.ToLocalTime(), DateTimeKind.Local);
                case TimeZoneUser.Cet:
                    // Cet is a fixed one-hour shift: 10:00 becomes 11:00, returned with
                    // Unspecified kind.
                    return DateTime.SpecifyKind(date.AddHours(1), DateTimeKind.Unspecified);
                default:
                    throw new ArgumentOutOfRangeException(nameof(timeZone));
            }
        }

        /// <summary>
        /// Конвертировать дату из временной зоны в Utc время.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public DateTime ConvertTimeZoneUserToUtcDate(DateTime date, TimeZoneUser timeZone)
        {
            switch (timeZone)
            {
                case TimeZoneUser.Gmt:
                    return DateTime.SpecifyKind(date, DateTimeKind.Utc);
                case TimeZoneUser.Local:
                    // ToUniversalTime treats an Unspecified input as local time.
                    return DateTime.SpecifyKind(date.ToUniversalTime(), DateTimeKind.Utc);
                case TimeZoneUser.Cet:
                    // This is the inverse of the Cet case in ConvertUtcDateToTimeZoneUser: 11:00
                    // becomes 10:00, marked Utc.
                    return DateTime.SpecifyKind(date.AddHours(-1), DateTimeKind.Utc);
                default:
                    throw new ArgumentOutOfRangeException(nameof(timeZone));
            }
        }

        #region Utils

        /// <summary>
        /// Попытаться получить смещение от сетевого времени.
        /// </summary>
        private TimeSpan GetNetworkOffset()
        {
            TimeSpan result = TimeSpan.Zero;
            try
            {
                // Uses the first address DNS returns and the standard NTP port 123. Any resolve or
                // query failure lands in the catch and gives a zero offset.
                using var client = new NtpClient(Dns.GetHostAddresses("pool.ntp.org")[0], 123);
                result = client.GetCorrectionOffset();
            }
            catch
            {
                result = TimeSpan.Zero;
            }

            return result;
        }

        /// <summary>
        /// Синхронизировать системное время с сетевым.
        /// </summary>
        private void SynchronizeWithNetworkTime(TimeSpan maxWaitInterval)
        {
            try
            {
                var task = Task.Factory.StartNew(() =>
                {
                    _offsetNetworkTime = GetNetworkOffset();
                });

                // Returns after at most maxWaitInterval. A slower lookup keeps running and may
                // still assign the offset later.
                task.Wait(maxWaitInterval);
            }
            catch (AggregateException ae)
            {
                // Wait wraps a fault of the task in an AggregateException, so the first inner
                // exception is rethrown unwrapped.
                throw ae.InnerExceptions[0];
            }

        }

        /// <summary>
        /// Убрать лишние миллисекунды из даты.
        /// </summary>
        private DateTime ClearifyDateTime(DateTime dateTime)
        {
            // Drops sub-second ticks: 12:00:05.780 becomes 12:00:05.
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }

        /// <summary>
        /// Убрать лишние миллисекунды из даты со смещением.
        /// </summary>
        private DateTimeOffset ClearifyDateTimeOffset(DateTimeOffset dateTime)
        {
            // Keeps the original offset while dropping sub-second ticks.
            return new DateTimeOffset(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Offset);
        }

        #endregion
    }
}
