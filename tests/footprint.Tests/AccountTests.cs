/*
 * End-to-end account flows driven through the app's screens against the in-memory server. Each
 * test starts the app, taps and types through the `phone` helper, and waits for on-screen text
 * with `seen` and `notSeen`. It then checks three places: the server's `Users` for what was
 * created or deleted, the app's `Storage` for the saved session, and the navigation stack for
 * which page the user ended on. Error texts such as "Wrong email or password." are the server's
 * own replies shown unchanged.
 */
using System.Linq;
using footprint.Pages;
using Xunit;

namespace footprint.Tests
{
    public class AccountTests : AppTest
    {
        [Fact]
        public void sign_up_checks_fields_makes_the_account_and_goes_through_get_started_to_main_page()
        {
            start();
            skipOnboarding();
            phone.Tap("Sign up");
            string email = uniqueEmail();
            phone.Type("Full Name", "Ann Lee");
            phone.Type("Email", email);
            phone.Tap("next_arrow");
            // The password was left empty, so the app stops before calling the server and shows
            // its own field message.
            seen("Please check the password field and try again.");
            // Besides the popup, the rendered screen must show the "error" image at that position,
            // next to the field that failed.
            Assert.Contains(phone.Lines(), l => l.Contains("Image \"error\" (309,331"));
            phone.Tap("popup_accept");

            phone.Type("Password", "secret1");
            phone.Tap("next_arrow");
            seen("GET STARTED");
            // Single also proves that exactly one account with this email exists; the email from
            // uniqueEmail keeps other tests' accounts out of the match.
            var user = server.Users.Values.Single(u => u.Email == email);
            Assert.Equal("Ann Lee", user.Name);
            // The session the app saved must carry the id the server assigned, or later calls
            // would name another user.
            Assert.Equal(user.Id, Storage.getSession().fp_user_id);

            phone.Tap("GO");
            seen("MANAGE SOCIAL ACCOUNTS");
            phone.Tap("accept");
            // Accepting the social accounts step copies the hashtag and confirms it with a popup
            // before the overview opens.
            seen("#MyFootPrintScore  copied");
            Assert.Equal("#MyFootPrintScore", Phone.Platform.Clipboard);
            phone.Tap("popup_accept");
            seen("OVERVIEW");
            Assert.IsType<MainPage>(phone.CurrentPage);
            // After sign-up the login page must be gone from the stack, so going back cannot land
            // on it.
            Assert.DoesNotContain(phone.App.MainPage.Navigation.NavigationStack, page => page is LoginPage);
        }

        [Fact]
        public void terms_open_from_the_sign_up_text_and_close()
        {
            start();
            skipOnboarding();
            phone.Tap("Sign up");
            phone.Tap("You also accept usage terms and privacy policy.");
            seen("Privacy");
            notSeen("LOGOUT");
            // next_arrow closes the terms page, and settle lets the page transition finish before
            // the checks.
            phone.Tap("next_arrow");
            phone.settle();
            notSeen("Privacy");
            seen("SIGN UP");
        }

        [Fact]
        public void log_in_shows_the_servers_message_for_a_wrong_password_then_opens_main_page()
        {
            var session = signedUp(password: "secret1");
            linkTwitter(session);
            start();
            skipOnboarding();
            // A malformed address is rejected by the app itself, before any request is sent.
            phone.Type("Email", "not-an-email");
            phone.Tap("GO");
            seen("Please check the email field and try again.");
            phone.Tap("popup_accept");

            phone.Type("Email", session.user_email);
            phone.Type("Password", "wrong");
            phone.Tap("GO");
            seen("Wrong email or password.");
            phone.Tap("popup_accept");

            // Showing the password makes the typed text visible on screen, quoted, as "wrong".
            phone.Tap("ico_showpass");
            seen("\"wrong\"");

            phone.Type("Password", "secret1");
            phone.Tap("GO");
            seen("OVERVIEW");
            Assert.IsType<MainPage>(phone.CurrentPage);
            Assert.Equal(session.fp_user_id, Storage.getSession().fp_user_id);
            // linkTwitter gave this account the handle "alice", and logging in must reload the
            // linked accounts into Storage.
            Assert.Equal("alice", Storage.getSocialAccountsData().Single().user_handle);
        }

        [Fact]
        public void log_in_without_a_linked_account_shows_the_get_started_step()
        {
            var session = signedUp(password: "secret1");
            start();
            skipOnboarding();
            phone.Type("Email", session.user_email);
            phone.Type("Password", "secret1");
            phone.Tap("GO");
            // With no linked account, login stops at the get-started step and stays on LoginPage
            // instead of opening MainPage.
            seen("GET STARTED");
            Assert.IsType<LoginPage>(phone.CurrentPage);
        }

        [Fact]
        public void forgot_password_checks_the_email_resets_and_the_mailed_password_logs_in()
        {
            var session = signedUp(password: "secret1");
            linkTwitter(session);
            start();
            skipOnboarding();
            phone.Tap("Forgot password");
            phone.Type("Enter your email", "nobody@mail.example");
            phone.Tap("Reset");
            seen("There is no account with this email.");
            phone.Tap("popup_accept");

            phone.Type("Enter your email", session.user_email);
            phone.Tap("Reset");
            seen("Temporary password has been sent to your email.");
            string mail = mails.Last(m => m.Contains(session.user_email));
            // The mail ends with the temporary password, which has no spaces (eight lowercase hex
            // digits from four random bytes), so its last word is the password.
            string temporary = mail.Split(' ').Last();
            phone.Tap("accept");
            phone.settle();
            notSeen("Temporary password");

            phone.Type("Email", session.user_email);
            phone.Type("Password", temporary);
            phone.Tap("GO");
            seen("OVERVIEW");
        }
    
        [Fact]
        public void delete_account_checks_the_password_deletes_and_returns_to_login()
        {
            var session = onMainPage();
            menu("profile");
            phone.Tap("Delete Account");
            seen("Deleting Account");
            phone.Tap("Delete Account");
            seen("Please enter a valid password to confirm");
            phone.Tap("popup_accept");

            phone.Type(passwordField(), "wrong");
            phone.Tap("Delete Account");
            seen("Wrong password.");
            phone.Tap("popup_accept");
            // A refused deletion must leave the account on the server.
            Assert.True(server.Users.ContainsKey(session.fp_user_id));

            phone.Type(passwordField(), "secret1");
            phone.Tap("Delete Account");
            seen("Your account has been deleted.");
            phone.Tap("popup_accept");
            seen("SOCIAL MEDIA");
            Assert.IsType<LoginPage>(phone.CurrentPage);
            Assert.False(server.Users.ContainsKey(session.fp_user_id));
            Assert.Null(Storage.getSession());
        }

        /// <summary>
        /// Finds the first Entry at or after the "Enter password to confirm" label in phone.Items()
        /// and returns its index plus one, as text. That text is what phone.Type is given in place
        /// of a field name. The label must be present; otherwise FindIndex gets -1 as its start and
        /// throws.
        /// </summary>
        string passwordField()
        {
            var items = phone.Items();
            int label = items.FindIndex(i => i.Text == "Enter password to confirm");
            return (items.FindIndex(label, i => i.Element is Xamarin.Forms.Entry) + 1).ToString();
        }

        [Fact]
        public void settings_tabs_links_and_log_out_after_confirming()
        {
            var session = onMainPage();
            menu("settings");
            phone.Tap("App version");
            // ToString(3) shows major.minor.build, the form the version row must display.
            seen(typeof(App).Assembly.GetName().Version.ToString(3));
            phone.Tap("FEEDBACK");
            // waitPrinted finds the line printed when the app opens a link, so the feedback row
            // must open a mailto address.
            Assert.NotNull(waitPrinted("[browser] mailto:"));
            phone.Tap("VISIT SITE");
            Assert.NotNull(waitPrinted("[browser] https://vendor.example/"));

            phone.Tap("LOGOUT");
            Assert.Contains("Do you want to logout?", phone.OpenDialog);
            // Answering no must leave the user on MainPage, still logged in.
            phone.Answer("no");
            Assert.IsType<MainPage>(phone.CurrentPage);
            phone.Tap("LOGOUT");
            phone.Answer("yes");
            seen("SOCIAL MEDIA");
            Assert.IsType<LoginPage>(phone.CurrentPage);
            Assert.Null(Storage.getSession());

            // Logging in again and out a second time checks that logout still works after a fresh
            // session.
            skipOnboarding();
            phone.Type("Email", session.user_email);
            phone.Type("Password", "secret1");
            phone.Tap("GO");
            seen("OVERVIEW");
            menu("settings");
            phone.Tap("LOGOUT");
            Assert.Contains("Do you want to logout?", phone.OpenDialog);
            phone.Answer("yes");
            seen("SOCIAL MEDIA");
            Assert.Null(Storage.getSession());
        }
    }
}
