/*
 * Converts between DateTime values and Unix time in milliseconds and formats timestamps for
 * display. It also parses cron expressions with an optional time zone and lists their firing times
 * within a range.
 */
using Quartz;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace trackingapp_appxam.Services
{
    public static class Utils
    {
        public static long CurrentUnixTime => DateTimeToUnixTime(DateTime.Now);

        public static long DateTimeToUnixTime(DateTime dt)
        {
            // The input is converted to UTC first. For example, a local time one hour after the
            // epoch in a UTC+1 zone gives 0.
            return Convert.ToInt64((dt.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))).TotalMilliseconds);
        }

        public static long DateTimeOffsetToUnixTime(DateTimeOffset dto)
        {
            return DateTimeToUnixTime(dto.UtcDateTime);
        }

        public static DateTime UnixTimeToDateTime(long ts)
        {
            var res = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            res = res.Add(TimeSpan.FromMilliseconds(ts));
            return res.ToLocalTime();
        }

        public static string FormatDateTime(long ts)
        {
            // 0 is treated as unset and shown as a dash.
            if (ts == 0)
                return "-";

            return UnixTimeToDateTime(ts).ToString("MM/dd HH:mm");
        }

        public static CronExpression ParseCron(string expression, string timezone)
        {
            try
            {
                var cron = new CronExpression(expression);
                if (!string.IsNullOrWhiteSpace(timezone))
                    cron.TimeZone = TimeZoneInfo.FindSystemTimeZoneById(timezone);

                return cron;
            }
            catch (Exception e)
            {
                // A bad expression or an unknown time zone id shows an alert and yields null, so
                // callers must check the result.
                Application.Current.MainPage.DisplayAlert("Cron error", $"Cron expression {expression} cannot be parsed: {e.Message}", "OK");
                // don't await this, intended.
                return null;
            }
        }

        // Returns times in interval (], so not the start time.
        public static IEnumerable<DateTimeOffset> GetCronTimesBetween(CronExpression expression, DateTimeOffset start, DateTimeOffset end)
        {
            DateTimeOffset? nextTime = start;
            while (true)
            {
                // Each search starts after the previous hit. For example, an hourly cron from
                // 10:00 to 12:00 yields 11:00 and 12:00, because a time equal to end passes the
                // check. A null next time ends the sequence.
                nextTime = expression.GetNextValidTimeAfter((DateTimeOffset)nextTime);
                if (nextTime == null || (DateTimeOffset)nextTime > end)
                    break;

                yield return (DateTimeOffset)nextTime;
            }
        }
    }
}
