/*
 * Checks the main page's chart area on a signed-in user with a linked account: the medal and
 * interest labels, the DAYS/WEEKS/MONTHS period cycle driven by arrow taps and by swipes on the
 * chart, the recent-post card, the server's one-time warning, the level-up screen, and the log-out
 * of a user the server does not know.
 */
using System.Linq;
using footprint.Pages;
using Xunit;

namespace footprint.Tests
{
    public class ChartTests : AppTest
    {
        [Fact]
        public void chart_shows_level_interests_and_switches_days_weeks_months()
        {
            onMainPage();
            seen("medal_gold");
            seen("\"Music\"");
            seen("\"Travel\"");
            seen("\"DAYS\"");
            // Screen numbers count from 1, so the chart's list index is shifted by one before it
            // is used as a swipe target.
            string chart = (phone.Items().FindIndex(i => i.Element is MySkChart) + 1).ToString();
            // The right arrow steps DAYS, WEEKS, MONTHS and then wraps back to DAYS; the left
            // arrow steps backwards and wraps from DAYS to MONTHS.
            phone.Tap("arrowright");
            seen("\"WEEKS\"");
            phone.Tap("arrowright");
            seen("\"MONTHS\"");
            phone.Tap("arrowright");
            seen("\"DAYS\"");
            phone.Tap("arrowleft");
            seen("\"MONTHS\"");
            // A left swipe on the chart moves forward like the right arrow, here MONTHS to DAYS,
            // and a right swipe moves back.
            phone.Swipe(chart, "left");
            seen("\"DAYS\"");
            phone.Swipe(chart, "right");
            seen("\"MONTHS\"");
        }

        [Fact]
        public void latest_post_card_opens_after_confirming_or_is_dismissed()
        {
            onMainPage();
            seen("RECENT ACTIVITY");
            phone.Tap("OPEN");
            // OPEN does not leave the app directly; it first asks for confirmation.
            Assert.Contains("Open Twitter ?", phone.OpenDialog);
            phone.Answer("yes");
            phone.Tap("DISMISS");
            phone.settle();
            notSeen("RECENT ACTIVITY");
        }

        [Fact]
        public void the_servers_warning_shows_once_without_a_linked_account()
        {
            // The warning was already shown and accepted while reaching the main page, so
            // switching views must not bring it back.
            var session = onMainPageWithoutAccount();
            menu("twitter");
            seen("TWITTER");
            menu("interests");
            seen("OVERVIEW");
            notSeen("Link a social account");
        }

        [Fact]
        public void a_risen_level_shows_the_level_up_screen_until_accepted()
        {
            var session = onMainPageWithoutAccount();
            // Without a linked account the level is BRONZE; linking one and resuming the app
            // raises it, which must show the level-up screen.
            seen("BRONZE");
            linkTwitter(session);
            phone.Resume();
            seen("Congratulations");
            phone.Tap("accept");
            phone.settle();
            notSeen("Congratulations");
            seen("GOLD");
        }

        [Fact]
        public void an_unknown_user_is_logged_out()
        {
            // The saved session carries an id the server has no user for.
            loggedIn(s => s.fp_user_id = "no-such-user");
            start();
            seen("User not found.");
            phone.Tap("popup_accept");
            seen("SOCIAL MEDIA");
            Assert.IsType<LoginPage>(phone.CurrentPage);
            // After the popup the app is back on the log-in page and the saved session has been
            // cleared.
            Assert.Null(Storage.getSession());
        }
    }
}
