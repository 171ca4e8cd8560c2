/*
 * Runs the app on the simulated phone through Harness and checks its data sources. Each test joins
 * experiment DEBUG1, switches sources on the Data page with text commands, and then checks two
 * things: the screen the device prints back, and the values the backend stored for each source id.
 * In these tests, source 1 holds accelerometer samples, 2 activity results and 3 GPS fixes.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace trackingapp_appxam.Tests
{
    public class DataSourceTests
    {
        [Fact]
        public void GpsToggledOnCollectsAFixAndStopsWhenToggledOff()
        {
            using (var phone = new Harness())
            {
                phone.Join("DEBUG1");
                phone.Do("tap Data");
                var screen = phone.Do("toggle gps");
                Assert.Contains("row: gps |  (till ", screen);
                Assert.Contains("notification: Tracking app - Collecting data", screen);
                Assert.Contains("job: trackingapp-appxam_wakeup_", phone.Do("jobs"));

                phone.Do("gps 50.85 4.35");
                // Uploads reach the backend after the command returns, so this polls for up to ten
                // seconds instead of checking at once.
                Assert.True(Harness.WaitFor(() => phone.ValuesOf(3).Count == 1));
                Assert.Contains("\"Lat\":50.85", (string)phone.ValuesOf(3)[0]["value"]);

                screen = phone.Do("toggle gps");
                Assert.Contains("row: gps | [off]", screen);
                Assert.DoesNotContain("notification:", screen);
                Assert.DoesNotContain("job:", phone.Do("jobs"));
                // WaitFor cannot show that something never arrives, so after the source is off the
                // test sends a fix, sleeps briefly and checks that the single earlier value is
                // still the only one.
                phone.Do("gps 50.86 4.36");
                Thread.Sleep(500);
                Assert.Single(phone.ValuesOf(3));
            }
        }

        [Fact]
        public void AnActivityResultAndAnAccelerometerBatchReachTheBackend()
        {
            using (var phone = new Harness())
            {
                phone.Join("DEBUG1");
                phone.Do("tap Data");
                phone.Do("toggle activity");
                phone.Do("toggle accelerometer");

                phone.Do("activity STILL:10 WALKING:70 ON_FOOT:20");
                phone.Do("accel 1 2 3 99");
                // The test expects no upload from the first command alone: the second command
                // brings the batch to 100 samples, and only then do values arrive, so index 99 is
                // the last sample.
                Assert.Empty(phone.ValuesOf(1));
                phone.Do("accel 1 2 3");

                Assert.True(Harness.WaitFor(() => phone.ValuesOf(1).Count == 100 && phone.ValuesOf(2).Count == 1));
                Assert.Contains("\"Activity\":\"WALKING\",\"Confidence\":70", (string)phone.ValuesOf(2)[0]["value"]);
                Assert.Contains("\"X\":1.0,\"Y\":2.0,\"Z\":3.0", (string)phone.ValuesOf(1)[99]["value"]);
            }
        }

        [Fact]
        public void AnExpiredSourceStopsOnAFiredWakeup()
        {
            using (var phone = new Harness())
            {
                // Sets the GPS source, at index 2, to start every second and run for 2 seconds, so
                // after the 3-second wait its window has ended when the wakeup job fires.
                phone.ChangeExperiments(e => { e[0]["dataSources"][2]["startCron"] = "* * * * * ?"; e[0]["dataSources"][2]["duration"] = 2; });
                phone.Join("DEBUG1");
                phone.Do("tap Data");
                Assert.Contains("notification:", phone.Do("toggle gps"));

                phone.Do("wait 3");
                var screen = phone.Do("run-jobs");

                Assert.DoesNotContain("notification:", screen);
                // Waits for the fired job to finish, so the fix sent afterwards tests the stopped
                // state rather than a stop still in progress.
                Assert.True(Harness.WaitFor(() => !phone.Do("jobs").Contains("running:")));
                phone.Do("gps 50.85 4.35");
                Thread.Sleep(500);
                Assert.Empty(phone.ValuesOf(3));
            }
        }

        [Fact]
        public void TheMapShowsAMarkerPerGpsPoint()
        {
            using (var phone = new Harness())
            {
                phone.Join("DEBUG1");
                phone.Do("tap Data");
                phone.Do("toggle gps");
                phone.Do("gps 50.85 4.35");
                phone.Do("gps 50.86 4.36");

                var screen = phone.Do("tap View GPS data");

                Assert.Contains("map: 2 markers\nmarker: 50.85, 4.35\nmarker: 50.86, 4.36", screen);
                Assert.Contains("row: gps", phone.Do("back"));
            }
        }

        [Fact]
        public void EndTimesFollowTheCronAndTheDuration()
        {
            using (var phone = new Harness())
            {
                // The accelerometer runs from 08:00 for 36000 s (10 h), and the activity source
                // gets a duration of 0.
                phone.ChangeExperiments(e => { e[0]["dataSources"][0]["startCron"] = "0 0 8 * * ?"; e[0]["dataSources"][0]["duration"] = 36000; e[0]["dataSources"][1]["duration"] = 0; });
                phone.Join("DEBUG1");
                phone.Do("tap Data");
                phone.Do("toggle accelerometer");
                var screen = phone.Do("toggle activity");

                var brussels = TimeZoneInfo.FindSystemTimeZoneById("Europe/Brussels");
                var now = DateTimeOffset.Now;
                // The expected end comes from the 08:00 start in Brussels that is still open. At
                // 12:00, now-10h is 02:00, so today's 08:00 start holds and the end is 18:00. At
                // 20:00, now-10h is 10:00, which is past 08:00, so the next day's 08:00 start is
                // used and the end is 18:00 the next day.
                var day = TimeZoneInfo.ConvertTime(now.AddHours(-10), brussels).Date;
                var start = new DateTimeOffset(day.AddHours(8), brussels.GetUtcOffset(day.AddHours(8)));
                if (start <= now.AddHours(-10)) { start = new DateTimeOffset(day.AddDays(1).AddHours(8), brussels.GetUtcOffset(day.AddDays(1).AddHours(8))); }
                Assert.Contains("row: accelerometer |  (till " + start.AddHours(10).LocalDateTime.ToString("MM/dd HH:mm") + ")", screen);
                // With duration 0 the row is expected to run for a week; only the date is
                // compared, since the exact minute depends on when the toggle ran.
                Assert.Contains("row: activity |  (till " + now.AddDays(7).LocalDateTime.ToString("MM/dd "), screen);
            }
        }

        [Fact]
        public void AnUnknownSourceTypeIsLogged()
        {
            using (var phone = new Harness())
            {
                // Adds a source of a type the app has no collector for, so joining should write
                // the unsupported-type message to the debug log.
                phone.ChangeExperiments(e => e[0]["dataSources"].AsArray().Add(JsonNode.Parse("{\"id\":6,\"type\":\"heartrate\",\"startCron\":\"0 0 * * * ?\",\"duration\":3600}")));
                phone.Join("DEBUG1");
                phone.Do("home");
                phone.Do("open");

                phone.Do("tap Debug");
                phone.Do("type Code heartrate");
                Assert.Contains("Datasource of type heartrate not supported.", phone.Do("tap Refresh log"));
            }
        }
    }
}
