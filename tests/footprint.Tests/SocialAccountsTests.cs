/*
 * Drives the social-accounts panel through the simulated phone and checks each change on both the
 * screen and the fake server's per-user account records. Buttons are found by their status image
 * (button_white_ok, button_white_err) and picked by row. Dialogs are answered in the order they
 * open, and the server is read only after the screen shows the result. The tests cover linking,
 * cancelling and confirming a removal, re-authenticating an expired account, and linking from the
 * sign-up flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using footprint.DataModels;
using footprint.Pages;
using Xunit;

namespace footprint.Tests
{
    public class SocialAccountsTests : AppTest
    {
        /// <summary>
        /// The row index and a filter for item text starting with button_white are passed to
        /// number, and its result is what the test taps.
        /// </summary>
        string accountButton(int row) => number(i => i.Text != null && i.Text.StartsWith("button_white"), row);

        /// <summary>
        /// Reads the fake server's raw JSON account records for the session's user, so the tests
        /// check what reached the server rather than what the screen shows.
        /// </summary>
        List<System.Text.Json.Nodes.JsonObject> serverAccounts(Session session) => server.Users[session.fp_user_id].SocialAccounts;

        [Fact]
        public void the_panel_shows_states_links_facebook_removes_twitter_and_marks_the_chart_for_reload()
        {
            var session = onMainPage();
            menu("profile");
            phone.Tap("MANAGE ACCOUNTS");
            seen("MANAGE SOCIAL ACCOUNTS");
            seen("\"alice\"");
            // At least one account already shows the ok state before anything is tapped.
            Assert.Contains(phone.Lines(), l => l.Contains("button_white_ok"));

            phone.Tap(accountButton(1));
            Assert.Contains("Which account do you sign in as?", phone.OpenDialog);
            phone.Answer("alice.fb");
            seen("\"alice.fb\"");
            // Row 1 is stored under platform "1", and Single also proves that linking left exactly
            // one such record.
            var facebook = serverAccounts(session).Single(a => (string)a["social_platform"] == "1");
            Assert.Equal("alice.fb", (string)facebook["user_handle"]);
            Assert.Equal(1, (int)facebook["account_status"]);

            phone.Tap(accountButton(0));
            Assert.Contains("Remove Social Account", phone.OpenDialog);
            phone.Answer("Cancel");
            seen("\"alice\"");
            phone.Tap(accountButton(0));
            phone.Answer("Remove");
            // Lets the removal finish before the screen, the server and local storage are checked.
            phone.settle();
            notSeen("\"alice\"");
            // Removal keeps the record and sets account_status to 0, and the local copy in Storage
            // matches it.
            Assert.Equal(0, (int)serverAccounts(session).Single(a => (string)a["social_platform"] == "0")["account_status"]);
            Assert.Equal(0, Storage.getSocialAccountsData().Single(a => a.social_platform == "0").account_status);

            phone.Tap("accept");
            phone.settle();
            notSeen("MANAGE SOCIAL ACCOUNTS");
            Assert.True(((MainPage)phone.CurrentPage).reloadChart);
        }

        [Fact]
        public void an_expired_account_asks_to_sign_in_again()
        {
            var session = onMainPage();
            // Seeds a record whose token expired in 2020, and blocks until the server holds it so
            // the panel opens in the error state.
            APIServices.SetSocialAccounts(session.fp_user_id, new List<SocialAccountData>
            {
                new SocialAccountData { social_platform = "1", user_handle = "old", user_token = "t", token_expire_date = "2020-01-01 00:00:00" }
            }).GetAwaiter().GetResult();
            menu("profile");
            phone.Tap("MANAGE ACCOUNTS");
            seen("button_white_err");
            phone.Tap(accountButton(1));
            Assert.Contains("Do you want to re-authenticate your facebook account?", phone.OpenDialog);
            // Two dialogs follow in turn: first the re-authenticate prompt, then the sign-in
            // handle.
            phone.Answer("Continue");
            phone.Answer("newer");
            seen("\"newer\"");
            Assert.Equal(1, (int)serverAccounts(session).Single(a => (string)a["social_platform"] == "1")["account_status"]);
        }

        [Fact]
        public void sign_up_links_twitter_from_the_get_started_step()
        {
            start();
            skipOnboarding();
            phone.Tap("Sign up");
            phone.Type("Full Name", "Ann Lee");
            phone.Type("Email", uniqueEmail());
            phone.Type("Password", "secret1");
            phone.Tap("next_arrow");
            seen("GET STARTED");
            phone.Tap("GO");
            seen("MANAGE SOCIAL ACCOUNTS");
            phone.Tap(accountButton(0));
            phone.Answer("alice");
            seen("\"alice\"");
            phone.Tap("accept");
            seen("#MyFootPrintScore  copied");
            phone.Tap("popup_accept");
            seen("SOCIAL INTERESTS");
            Assert.IsType<MainPage>(phone.CurrentPage);
            // The new user's session comes from Storage, and Single proves that sign-up left
            // exactly one account on the server.
            Assert.Equal("alice", (string)serverAccounts(Storage.getSession()).Single()["user_handle"]);
        }
    }
}
