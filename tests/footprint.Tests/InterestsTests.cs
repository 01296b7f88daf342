/*
 * Drives the interests screen. Picks are made by typing into the search field and confirming a
 * result, with at most five allowed. Next keeps the user on the screen and sends nothing until
 * there are at least three picks. When the server refuses a save, its message is shown and Next
 * can be tried again with the picks kept. Each check reads the SELECTED counter or the interests
 * the in-process server holds.
 */
using System.Linq;
using Xunit;

namespace footprint.Tests
{
    public class InterestsTests : AppTest
    {
        /// <summary>
        /// Types SEARCH into the search field, selects the first result named NAME and confirms the
        /// add dialog.
        /// </summary>
        void pick(string search, string name)
        {
            phone.Type("Start typing here..", search);
            phone.Select(name, 0);
            Assert.Contains("Do you want to add as interest?", phone.OpenDialog);
            phone.Answer("yes");
        }

        [Fact]
        public void with_fewer_than_three_picks_the_screen_opens_and_next_sends_them()
        {
            var session = loggedInOutOfReminder();
            linkTwitter(session);
            start();
            seen("SOCIAL INTERESTS");
            seen("You have not selected categories");
            phone.Tap("search");
            seen("\"Music\"");
            // Ten categories are listed, counted as elements inside a category cell or bound to a
            // string array.
            Assert.Equal(10, phone.Items().Count(i => i.Element.Parent is footprint.Pages.CategoryCell || i.Element.BindingContext is string[]));

            pick("song", "Music");
            seen("SELECTED(1/5)");
            pick("cook", "Food");
            // With only two picks Next stays on the screen, and the assertion below shows nothing
            // reached the server.
            phone.Tap("next");
            seen("SELECTED(2/5)");
            Assert.Empty(server.Users[session.fp_user_id].Interests);
            phone.Tap("search");
            pick("gadget", "Technology");
            seen("SELECTED(3/5)");
            phone.Tap("search");
            pick("film", "Movies");
            pick("novel", "Books");
            // The fifth pick completes the set and offers a dialog; Review keeps the screen open.
            Assert.Contains("All Done", phone.OpenDialog);
            phone.Answer("Review");
            seen("SELECTED(5/5)");

            phone.Tap("search");
            pick("gym", "Fitness");
            // A sixth pick is refused; two dialogs follow, the full notice and then the review
            // offer again.
            Assert.Contains("Interests full", phone.OpenDialog);
            phone.Answer("ok");
            phone.Answer("Review");

            // The second cancel_blue icon on screen is the one that removes Food, as the checks
            // below show.
            phone.Tap(number(i => i.Text == "cancel_blue", 1));
            seen("SELECTED(4/5)");
            notSeen("\"Food\"");

            phone.Tap("next");
            phone.settle();
            seen("\"OVERVIEW\"");
            // The server now holds exactly the four remaining picks' ids.
            Assert.Equal(new[] { "1", "5", "7", "8" }, server.Users[session.fp_user_id].Interests);
            seen("\"Technology\"");
        }
    
        [Fact]
        public void picks_the_server_refuses_show_its_message_and_next_works_again()
        {
            var session = loggedInOutOfReminder();
            linkTwitter(session);
            start();
            phone.Tap("search");
            pick("song", "Music");
            pick("cook", "Food");
            pick("gadget", "Technology");
            // Removing the user from the server makes the next save fail with the server's
            // message.
            server.Users.Remove(session.fp_user_id);
            phone.Tap("next");
            seen("User not found.");
            phone.Tap("popup_accept");
            phone.settle();
            notSeen("User not found.");
            // After the popup is dismissed Next must still send; the error shows again and the
            // three picks are kept.
            phone.Tap("next");
            seen("User not found.");
            seen("SELECTED(3/5)");
        }

        [Fact]
        public void tapping_an_interest_label_offers_to_edit_them()
        {
            onMainPage();
            // Tapping an interest label on the main page asks before leaving; answering no keeps
            // the main page.
            phone.Tap("Sports");
            Assert.Contains("Do you want to edit your interests?", phone.OpenDialog);
            phone.Answer("no");
            notSeen("SOCIAL INTERESTS");
            phone.Tap("Sports");
            phone.Answer("yes");
            seen("SOCIAL INTERESTS");
            seen("SELECTED(3/5)");
        }
    }
}
