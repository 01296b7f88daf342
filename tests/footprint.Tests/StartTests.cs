/*
 * Starts the app under different saved-session states and checks which page opens, that the push
 * player id reaches the server, and how the free-trial reminder behaves. Before each trial test,
 * the app's static shown-once flag is reset so that the test starts like a new process.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using footprint.Pages;
using Xunit;

namespace footprint.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void start_without_a_session_opens_login_with_the_onboarding()
        {
            start();
            Assert.IsType<LoginPage>(phone.CurrentPage);
            seen("SOCIAL MEDIA");
            seen("[Email]");
        }

        [Fact]
        public void start_with_a_saved_session_opens_the_main_page_and_sends_the_push_id()
        {
            var session = loggedIn();
            start();
            Assert.IsType<MainPage>(phone.CurrentPage);
            seen("OVERVIEW");
            // The player id is sent in the background, so the test polls for up to five seconds
            // before comparing.
            Assert.True(SpinWait.SpinUntil(() => server.Users[session.fp_user_id].PlayerId != null, 5000));
            Assert.Equal(gb.playerId, server.Users[session.fp_user_id].PlayerId);
        }

        static void freshProcess()
        {
            typeof(App).GetField("MessageHasBeenShown", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        [Fact]
        public void trial_reminder_on_ios_counts_the_days_left_once()
        {
            freshProcess();
            // The extra hour keeps the time left above five whole days while the test runs, so the
            // message says 5.
            loggedIn(s => s.trial_end_date = DateTime.Now.AddDays(5).AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"));
            start();
            seen("You have 5 Days remaining in your free trial period");
            phone.Tap("popup_accept");
            // Sleeping and resuming does not bring the reminder back, because it is shown once per
            // process.
            phone.Sleep();
            phone.Resume();
            phone.settle();
            notSeen("Days remaining");
        }

        /// <summary>
        /// By these cases, 0.5 days left counts as expired, 10.5 reads as 10 days, and both -2 and
        /// 11.5 give no popup.
        /// </summary>
        [Theory]
        [InlineData(-2, null)]
        [InlineData(0.5, "Your free trial has expired")]
        [InlineData(10.5, "You have 10 Days remaining")]
        [InlineData(11.5, null)]
        public void trial_reminder_day_boundaries(double daysLeft, string popup)
        {
            freshProcess();
            loggedIn(s => s.trial_end_date = DateTime.Now.AddDays(daysLeft).ToString("yyyy-MM-dd HH:mm:ss"));
            start();
            phone.settle();
            if (popup == null)
                Assert.DoesNotContain(phone.Lines(), l => l.Contains("free trial"));
            else
                seen(popup);
        }
    }
}
