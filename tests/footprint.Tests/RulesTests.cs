using System.Linq;
using footprint.DataModels;
using Newtonsoft.Json.Linq;
using Phone;
using Xamarin.Forms;
using Xunit;

namespace footprint.Tests
{
    public class RulesTests
    {
        public RulesTests()
        {
            Platform.Init();
        }

        [Theory]
        [InlineData("ann@mail.example", true)]
        [InlineData("  ann@mail.example ", true)]
        [InlineData("ann.mail.example", false)]
        [InlineData("ann@mail", false)]
        [InlineData("ann @mail.example", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void email_field_check(string email, bool valid)
        {
            Assert.Equal(valid, Core.checkEmailEntry(email));
        }

        [Theory]
        [InlineData("x", true)]
        [InlineData("   ", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void plain_and_password_field_checks(string text, bool valid)
        {
            Assert.Equal(valid, Core.checkPlainEntry(text));
            Assert.Equal(valid, Core.checkPasswordEntry(text));
        }

        [Theory]
        [InlineData("{\"success\": 1}", true)]
        [InlineData("{\"success\": \"1\"}", true)]
        [InlineData("{\"success\": 0}", false)]
        [InlineData("{\"success\": true}", false)]
        [InlineData("{\"message\": \"x\"}", false)]
        public void server_success_flag(string json, bool success)
        {
            Assert.Equal(success, APIServices.checkSuccess(JObject.Parse(json)));
        }

        [Fact]
        public void summary_row_variation_colour_and_medal_follow_trend_and_level()
        {
            var down = new SummaryData { Variation = "-12%", Trend = -1, current_level = 2 };
            var flat = new SummaryData { Variation = "0%", Trend = 0, current_level = 5 };
            var up = new SummaryData { Variation = "+30%", Trend = 1, current_level = 0 };

            Assert.Equal("-12% ▼", down.Variation);
            Assert.Equal("0%", flat.Variation);
            Assert.Equal("+30% ▲", up.Variation);

            Assert.Equal(gb.entryErrorColor, down.textColor);
            Assert.Equal(Color.FromHex("#548EC7"), flat.textColor);
            Assert.Equal(Color.FromHex("#41c14c"), up.textColor);

            Assert.Equal(footprint.Pages.ChartView.medalFileNames[1], down.medalIcoSource);
            Assert.Equal(footprint.Pages.ChartView.medalFileNames[4], flat.medalIcoSource);
            Assert.Equal("", up.medalIcoSource);
        }
    
        [Fact]
        public void a_social_account_replaces_the_one_of_its_platform_or_is_added()
        {
            var accounts = new System.Collections.Generic.List<SocialAccountData>
            {
                new SocialAccountData { social_platform = "0", user_handle = "old" },
                new SocialAccountData { social_platform = "1", user_handle = "fb" }
            };
            Core.addsocialAccountData(accounts, new SocialAccountData { social_platform = "0", user_handle = "new" });
            Core.addsocialAccountData(accounts, new SocialAccountData { social_platform = "2", user_handle = "insta" });
            Assert.Equal(new[] { "new", "fb", "insta" }, accounts.Select(a => a.user_handle));
        }

        [Fact]
        public void chart_pads_missing_values_and_maps_them_between_the_floor_and_the_top()
        {
            Platform.Ui.Invoke(() =>
            {
                var chart = new MySkChart();
                chart.showDays(new double[] { 3, 4 });
                Assert.Equal(new double[] { 3, 4 }.Concat(Enumerable.Repeat(1.0, 28)), chart.data);
                chart.showWeeks(new double[] { 2, 2, 2, 2, 2, 2 });
                Assert.Equal(new double[] { 2, 2, 2, 2 }, chart.data);
                chart.showMonths();
                Assert.Equal(new double[] { 1, 1, 1 }, chart.data);

                var points = new System.Collections.Generic.List<MyPoint>();
                chart.createPoints(points, new System.Collections.Generic.List<double> { 1, 3, 5 }, 300, 200, 10, 0, initialMax: 1, initialMin: 5);
                Assert.Equal(7, points.Count);
                Assert.Equal(new float[] { 190, 95, 0 }, points.Skip(2).Take(3).Select(p => p.finalY));
                Assert.Equal(new float[] { 0, 150, 300 }, points.Skip(2).Take(3).Select(p => p.point.X));
            });
        }
    }
}
