/*
 * Covers the first start and logon: the permission request shown once, the tabs after joining with
 * a known experiment code, and the error dialog for an unknown or empty code. Each test uses its
 * own Harness and reads the screen text and the backend store.
 */
using Xunit;

namespace trackingapp_appxam.Tests
{
    public class StartAndJoinTests
    {
        [Fact]
        public void StartAsksForPermissionsOnceAndShowsTheLogonPage()
        {
            using (var phone = new Harness())
            {
                Assert.Contains("entry: Experiment code:", phone.Screen);
                Assert.Contains("button: Join", phone.Screen);
                Assert.Contains("permission request: android.permission.ACCESS_FINE_LOCATION, android.permission.READ_EXTERNAL_STORAGE", phone.Screen);

                // Allowing once is remembered, so a restart does not ask again.
                phone.Do("allow");
                Assert.DoesNotContain("permission request", phone.Restart());
            }
        }

        [Fact]
        public void JoinShowsTheTabsAndSurvivesARestart()
        {
            using (var phone = new Harness())
            {
                var screen = phone.Join("DEBUG1");

                Assert.Contains("tabs: [Home] Data Settings Debug", screen);
                var tracker = Assert.Single(phone.Store.Trackers);
                // DEBUG1 joins experiment 1, and the backend creates exactly one tracker.
                Assert.Equal(1L, (long)tracker["experimentId"]);
                Assert.Contains("tabs: [Home] Data Settings Debug", phone.Restart());
            }
        }

        [Fact]
        public void APlainExperimentHasNoDebugTab()
        {
            using (var phone = new Harness())
            {
                // The trailing newline makes Settings the last tab, so no Debug tab follows it.
                Assert.Contains("tabs: [Home] Data Settings\n", phone.Join("PLAIN1"));
                Assert.DoesNotContain("View GPS data", phone.Do("tap Data"));
            }
        }

        [Theory]
        [InlineData("NOPE")]
        [InlineData("")]
        public void AnUnknownOrEmptyCodeShowsAnErrorAndStays(string code)
        {
            using (var phone = new Harness())
            {
                var screen = phone.Join(code);

                Assert.Contains("dialog: Error:", screen);
                Assert.Contains("button: Join", screen);
                // A failed join creates no tracker on the backend.
                Assert.Empty(phone.Store.Trackers);
            }
        }
    }
}
