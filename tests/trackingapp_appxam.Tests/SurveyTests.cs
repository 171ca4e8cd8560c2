/*
 * Checks the Home list of open survey instances after joining DEBUG1. It also checks that
 * submitting a survey through its web form sends the answer to the backend and removes the survey
 * from the list, even after a restart.
 */
using System.Linq;
using Xunit;

namespace trackingapp_appxam.Tests
{
    public class SurveyTests
    {
        [Fact]
        public void TheTodoListHoldsTheOpenSurveyInstances()
        {
            using (var phone = new Harness())
            {
                var screen = phone.Join("DEBUG1");

                // The Once survey lists a date, and neither row is marked Expired.
                Assert.Contains("row: Once | - 01/01", screen);
                Assert.Contains("row: Cron | - ", screen);
                Assert.DoesNotContain("Expired", screen);
            }
        }

        [Fact]
        public void AFilledInSurveyReachesTheBackendAndLeavesTheList()
        {
            using (var phone = new Harness())
            {
                phone.Join("DEBUG1");

                Assert.Contains("web: How do you feel?", phone.Do("tap Once"));
                phone.Do("type mood fine");
                var screen = phone.Do("tap Done");

                Assert.Contains("tabs: [Home]", screen);
                Assert.DoesNotContain("row: Once", screen);
                var result = Assert.Single(phone.Store.SurveyResults);
                Assert.Equal("{\"mood\":\"fine\"}", (string)result["result"]);
                // The result is linked to survey 1 and stores the typed answer as JSON.
                Assert.Equal(1L, (long)result["experimentSurveyId"]);
                // A restart does not bring the answered survey back.
                Assert.DoesNotContain("row: Once", phone.Restart());
            }
        }
    }
}
