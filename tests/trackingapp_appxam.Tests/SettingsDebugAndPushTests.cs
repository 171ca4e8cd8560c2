/*
 * Drives a simulated phone through the Settings and Debug pages and through push notifications,
 * then checks the screen text and what the backend store received. Each test gets its own Harness,
 * disposed at the end. Do sends one text command and returns the screen. Join logs on with an
 * experiment code. ChangeExperiments edits the backend's experiment definitions after the app has
 * started, so each test can check whether the app picks up the change. Store.Trackers,
 * Store.DataValues and Store.SurveyResults expose what the backend received.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace trackingapp_appxam.Tests
{
    public class SettingsDebugAndPushTests
    {
        [Fact]
        public void ResignWipesTheAppAndTheNextStartShowsTheLogonPage()
        {
            using (var phone = new Harness())
            {
                phone.Join("DEBUG1");
                var screen = phone.Do("tap Settings");
                // The instance shown is the tracker name the backend stored at join, read from the
                // store.
                Assert.Contains("label: Experiment: Debug study \n       Instance: " + (string)phone.Store.Trackers[0]["name"] + "\n       Platform: Android SDK: P", screen);

                Assert.Contains("app not running (data cleared)", phone.Do("tap Resign"));

                // After resigning, a restart shows the logon entry and the permission request
                // again, so the permission state was cleared along with the data.
                screen = phone.Restart();
                Assert.Contains("entry: Experiment code:", screen);
                Assert.Contains("permission request:", screen);
            }
        }

        [Fact]
        public void RefreshConfigShowsASurveyAddedToTheBackend()
        {
            using (var phone = new Harness())
            {
                phone.Join("DEBUG1");
                // Survey 9 exists only on the backend at this point; the app shows it on Home only
                // after Refresh config.
                phone.ChangeExperiments(e => e[0]["surveys"].AsArray().Add(JsonNode.Parse("{\"id\":9,\"name\":\"Added\",\"code\":\"added\",\"experimentId\":1,\"json\":\"{}\"}")));

                phone.Do("tap Settings");
                phone.Do("tap Refresh config");

                Assert.Contains("row: Added", phone.Do("tap Home"));
            }
        }

        [Fact]
        public void OfflineDataIsKeptAndASyncPushDeliversItOnce()
        {
            using (var phone = new Harness())
            {
                phone.Join("DEBUG1");
                phone.Do("tap Debug");
                // Going offline relabels the button, and the assertion relies on that.
                Assert.Contains("button: Set online", phone.Do("tap Set offline"));
                // A debug data value and a survey answer are made while offline.
                phone.Do("tap Insert datavalue");
                phone.Do("tap Home");
                phone.Do("tap Once");
                phone.Do("type mood offline");
                phone.Do("tap Done");
                // Neither reached the backend.
                Assert.Empty(phone.Store.DataValues);
                Assert.Empty(phone.Store.SurveyResults);

                phone.Do("tap Debug");
                phone.Do("tap Set online");
                // Two items are sent: the inserted data value and the survey result.
                Assert.Contains("dialog: Sync result: Persisted 2 items [OK]", phone.Do("tap Sync push"));
                phone.Do("tap OK");

                Assert.Single(phone.ValuesOf(3));
                Assert.Equal("{\"mood\":\"offline\"}", (string)Assert.Single(phone.Store.SurveyResults)["result"]);
                // The second push finds nothing left, so each item is delivered once.
                Assert.Contains("dialog: Sync result: Persisted 0 items [OK]", phone.Do("tap Sync push"));
            }
        }

        [Fact]
        public void TheForegroundServiceSwitchCollectsGpsForSourceThree()
        {
            using (var phone = new Harness())
            {
                phone.Join("DEBUG1");
                phone.Do("tap Debug");
                Assert.Contains("notification: Tracking app - Collecting data", phone.Do("tap Switch foreground service"));
                phone.Do("gps 50.85 4.35");
                // Collection is asynchronous, so the test polls until exactly one value for source
                // 3 appears.
                Assert.True(Harness.WaitFor(() => phone.ValuesOf(3).Count == 1));

                // Switching off removes the notification.
                Assert.DoesNotContain("notification:", phone.Do("tap Switch foreground service"));
                phone.Do("gps 50.86 4.36");
                // The sleep gives a late value time to arrive, so Single fails if the second fix
                // was still collected.
                System.Threading.Thread.Sleep(500);
                Assert.Single(phone.ValuesOf(3));
            }
        }

        [Fact]
        public void WithoutThePermissionGpsDoesNotStartAndTheLogKeepsErrorsOnlyAndFilters()
        {
            using (var phone = new Harness())
            {
                // The location permission is denied before joining, so turning on gps later can
                // only log an error.
                phone.Do("deny");
                phone.Do("type Experiment code DEBUG1");
                phone.Do("tap Join");
                phone.Do("tap Data");
                phone.Do("toggle gps");
                phone.Do("gps 50.85 4.35");
                phone.Do("tap Debug");

                var screen = phone.Do("tap Refresh log");
                Assert.Contains("INFO: Start....", screen);
                // With the toggle on, INFO lines are hidden and the permission ERROR remains.
                screen = phone.Do("toggle Clear log");
                Assert.DoesNotContain("INFO:", screen);
                Assert.Contains("ERROR: App does not have permission ACCESS_FINE_LOCATION", screen);
                phone.Do("toggle Clear log");
                // The code filter shows only lines that match it, which is why Start....
                // disappears.
                phone.Do("type Code Enforce gps");
                screen = phone.Do("tap Refresh log");
                Assert.Contains("INFO: Enforce gps source running", screen);
                Assert.DoesNotContain("Start....", screen);

                // Clear log empties the log, so Start.... stays gone even with the filter reset to
                // empty.
                phone.Do("tap Clear log");
                phone.Do("type Code");
                Assert.DoesNotContain("Start....", phone.Do("tap Refresh log"));
                // No gps value was stored without the permission.
                Assert.Empty(phone.ValuesOf(3));
            }
        }

        [Fact]
        public void StartTrackingAllowsTheSourcesAndShowsTheDataTabUnlessDeclined()
        {
            using (var phone = new Harness())
            {
                // The third data source gets a cron expression that cannot be parsed, which
                // produces the Cron error dialog below.
                phone.ChangeExperiments(e => e[0]["dataSources"][2]["startCron"] = "bad");
                phone.Do("allow");
                // Before joining, a START_TRACKING push leaves the logon page in place.
                Assert.Contains("button: Join", phone.Do("push {\"notificationAction\":\"START_TRACKING\",\"sourceIds\":\"1,2\"}"));
                phone.Join("DEBUG1");

                // Declining keeps the app on Home.
                Assert.Contains("tabs: [Home]", phone.Do("push {\"notificationAction\":\"START_TRACKING\",\"sourceIds\":\"1,2\"} DECLINE"));

                // Accepting switches to the Data tab. Rows for accelerometer and activity show an
                // end time, while gps stays off.
                var screen = phone.Do("push {\"notificationAction\":\"START_TRACKING\",\"sourceIds\":\"3,1,2\"}");
                Assert.Contains("tabs: Home [Data]", screen);
                Assert.Contains("dialog: Cron error: Cron expression bad cannot be parsed", screen);
                Assert.Contains("row: accelerometer |  (till", screen);
                Assert.Contains("row: activity |  (till", screen);
                Assert.Contains("row: gps | [off]", screen);
            }
        }

        [Fact]
        public void NotifySurveyOpensAnOpenInstanceOrSaysItExpired()
        {
            using (var phone = new Harness())
            {
                phone.Join("DEBUG1");

                Assert.Contains("web: How do you feel?", phone.Do("push {\"notificationAction\":\"NOTIFY_SURVEY\",\"survey\":1,\"dt\":1767225600000}"));
                phone.Do("back");
                // The same push for survey 5 gives the expired dialog instead of opening a form.
                Assert.Contains("dialog: Question list expired", phone.Do("push {\"notificationAction\":\"NOTIFY_SURVEY\",\"survey\":5,\"dt\":1767225600000}"));
            }
        }

        [Fact]
        public void AnOutdatedExperimentIsRefreshedAndANotificationWithoutAnActionIsLogged()
        {
            using (var phone = new Harness())
            {
                Assert.Contains("tabs: [Home]", phone.Join("DEBUG1"));
                phone.ChangeExperiments(e => e[0]["surveys"].AsArray().Add(JsonNode.Parse("{\"id\":9,\"name\":\"Added\",\"code\":\"added\",\"experimentId\":1,\"json\":\"{}\"}")));
                // experimentOutdated makes the app fetch the experiment again, so survey 9 appears
                // without Refresh config.
                phone.Do("push {\"notificationAction\":\"NOTIFY_MESSAGE\",\"experimentOutdated\":true}");
                // Going to Data and back redraws Home.
                phone.Do("tap Data");
                Assert.Contains("row: Added", phone.Do("tap Home"));

                // A push with no notificationAction changes nothing on screen but logs an error
                // under the NotificationHandler code.
                Assert.Contains("tabs: [Home]", phone.Do("push {\"survey\":1}"));
                phone.Do("tap Debug");
                phone.Do("type Code NotificationHandler");
                Assert.Contains("ERROR: NotificationHandler error: Notification does not contain data field named 'notificationAction'", phone.Do("tap Refresh log"));
            }
        }
    }
}
