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
    }
}
