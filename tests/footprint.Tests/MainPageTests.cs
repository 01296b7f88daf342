/*
 * Checks the main page's side menu and summary panel. The menu icon toggles the menu, and each
 * network view sets the header's start colour and the chart's static network flags. The summary
 * panel lists one row per period entry and switches period with its own arrows.
 */
using System.Linq;
using footprint.Pages;
using Xamarin.Forms;
using Xunit;

namespace footprint.Tests
{
    public class MainPageTests : AppTest
    {
        /// <summary>
        /// The header is found as the rounded box whose border radius equals the scaled value the
        /// layout gives it, and its gradient start colour is returned.
        /// </summary>
        Color headerColour() => phone.Items().Select(i => i.Element).OfType<RBoxView>().First(b => b.BorderRadius == LayoutTools._w(55)).StartColor;

        /// <summary>
        /// Counts summary rows by the distinct SummaryData objects the screen elements are bound
        /// to.
        /// </summary>
        int rows() => phone.Items().Select(i => i.Element.BindingContext).OfType<footprint.DataModels.SummaryData>().Distinct().Count();

        [Fact]
        public void menu_opens_closes_and_reaches_each_view_and_network_chart()
        {
            onMainPage();
            phone.Tap("menu_icon");
            seen("\"profile\"");
            phone.Tap("menu_icon");
            phone.settle();
            notSeen("\"profile\"");

            menu("twitter");
            seen("\"TWITTER\"");
            // Each network view shows only its own network in the chart: one of the three static
            // flags is set and the others are cleared.
            Assert.Equal(Color.FromHex("#1DA1F2"), headerColour());
            Assert.True(MySkChart.twActive && !MySkChart.fbActive && !MySkChart.inActive);
            menu("faceook");
            seen("\"FACEBOOK\"");
            Assert.Equal(Color.FromHex("#3C5A99"), headerColour());
            Assert.True(MySkChart.fbActive && !MySkChart.twActive && !MySkChart.inActive);
            menu("instagram");
            seen("\"INSTAGRAM\"");
            Assert.Equal(Color.FromHex("#E1306C"), headerColour());
            Assert.True(MySkChart.inActive && !MySkChart.twActive && !MySkChart.fbActive);

            menu("profile");
            seen("MANAGE ACCOUNTS");
            menu("settings");
            seen("\"Privacy\"");
            menu("interests");
            seen("\"OVERVIEW\"");
            // Going back to the interests overview turns all three networks on again.
            Assert.True(MySkChart.twActive && MySkChart.fbActive && MySkChart.inActive);
        }

        [Fact]
        public void summary_lists_the_values_switches_period_and_closes()
        {
            onMainPage();
            phone.Tap("Show Summary");
            seen("Gains/Losses");
            seen("\"Overview\"");
            // In DAYS the summary lists today's date in "MMM dd" form.
            seen("\"" + System.DateTime.Now.ToString("MMM dd") + "\"");
            // The chart's arrows come earlier in the item list, so the last arrow on screen
            // belongs to the summary panel.
            phone.Tap(phone.Items().FindLastIndex(i => i.Text == "arrowright") + 1 + "");
            seen("\"WEEKS\"");
            Assert.Equal(4, rows());
            phone.Tap(phone.Items().FindLastIndex(i => i.Text == "arrowleft") + 1 + "");
            // From WEEKS, two left steps go DAYS and then wrap to MONTHS, which has three rows
            // where WEEKS has four.
            phone.Tap(phone.Items().FindLastIndex(i => i.Text == "arrowleft") + 1 + "");
            seen("\"MONTHS\"");
            Assert.Equal(3, rows());
            phone.Tap(phone.Items().FindLastIndex(i => i.Text == "btnCloseDark") + 1 + "");
            phone.settle();
            notSeen("Gains/Losses");
        }
    }
}
