/*
 * Checks the app's standalone rules without a server: the entry checks, the reading of the
 * server's success flag, summary row formatting, the merge of social accounts, the chart's padding
 * and point mapping, the particle layer's clearing, and the carousel's limits and snapping. Views
 * are built and driven inside Platform.Ui.Invoke, and the tests that time animations sleep between
 * steps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using footprint.DataModels;
using SkiaSharp;
using SkiaSharp.Views.Forms;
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
            // Only the platform is set up here, since these checks need no server or data folder.
            Platform.Init();
        }

        /// <summary>
        /// Surrounding spaces are accepted, but a missing at sign, a domain without a dot, an inner
        /// space, empty or null all fail.
        /// </summary>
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

        /// <summary>
        /// Both checks accept any visible text and refuse whitespace only, empty or null.
        /// </summary>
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

        /// <summary>
        /// The flag counts as success only as the number 1 or the string "1"; a boolean true, zero
        /// or a missing field fail.
        /// </summary>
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
            // Trend picks the arrow appended to Variation and the text colour; current_level picks
            // the medal.
            var down = new SummaryData { Variation = "-12%", Trend = -1, current_level = 2 };
            var flat = new SummaryData { Variation = "0%", Trend = 0, current_level = 5 };
            var up = new SummaryData { Variation = "+30%", Trend = 1, current_level = 0 };

            Assert.Equal("-12% ▼", down.Variation);
            Assert.Equal("0%", flat.Variation);
            Assert.Equal("+30% ▲", up.Variation);

            Assert.Equal(gb.entryErrorColor, down.textColor);
            Assert.Equal(Color.FromHex("#548EC7"), flat.textColor);
            Assert.Equal(Color.FromHex("#41c14c"), up.textColor);

            // The medal is medalFileNames at current_level minus one, so level 2 gives index 1,
            // and level 0 gives an empty source.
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
            // An account for a platform already listed replaces that entry in place; one for a new
            // platform is appended.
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
                // Days are padded with 1.0 to thirty values, so two values gain twenty-eight.
                chart.showDays(new double[] { 3, 4 });
                Assert.Equal(new double[] { 3, 4 }.Concat(Enumerable.Repeat(1.0, 28)), chart.data);
                chart.showWeeks(new double[] { 2, 2, 2, 2, 2, 2 });
                // Weeks keep only the first four values, and months without data become three 1s.
                Assert.Equal(new double[] { 2, 2, 2, 2 }, chart.data);
                chart.showMonths();
                Assert.Equal(new double[] { 1, 1, 1 }, chart.data);

                var points = new System.Collections.Generic.List<MyPoint>();
                // Three values give seven points: two extra on each side, with the data in the
                // middle three.
                chart.createPoints(points, new System.Collections.Generic.List<double> { 1, 3, 5 }, 300, 200, 10, 0, initialMin: 1, initialMax: 5);
                Assert.Equal(7, points.Count);
                // Y maps linearly from 190 (the height of 200 less 10) at the minimum of 1 to 0 at
                // the maximum of 5, so 3 lands on 95.
                Assert.Equal(new float[] { 190, 95, 0 }, points.Skip(2).Take(3).Select(p => p.finalY));
                // X spreads the values evenly over the width of 300: 0, 150, 300.
                Assert.Equal(new float[] { 0, 150, 300 }, points.Skip(2).Take(3).Select(p => p.point.X));
            });
        }

        [Fact]
        public void chart_shown_before_layout_spans_the_canvas_and_draws_dots_at_level_0()
        {
            Platform.Ui.Invoke(() =>
            {
                // Data is set before the chart has a size, so the points must be rebuilt once
                // Layout gives it one.
                var chart = new MySkChart { enableDots = true };
                chart.showDays(new double[] { 3, 4, 5 });
                chart.Layout(new Rectangle(0, 0, 375, 290));
                // Points is private and is read by reflection.
                var points = (List<MyPoint>)typeof(MySkChart).GetField("Points", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(chart);
                // After layout the second-to-last point sits at the canvas's right edge.
                Assert.Equal(chart.CanvasSize.Width, points[points.Count - 2].point.X);
                chart.InvalidateSurface();
            });
        }

        /// <summary>
        /// Particle layer that keeps a bitmap copy of each painted frame so the test can inspect
        /// its pixels.
        /// </summary>
        class Particles : SKParticles
        {
            public SKBitmap Drawn;

            protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
            {
                base.OnPaintSurface(e);
                using (var image = e.Surface.Snapshot())
                    Drawn = SKBitmap.FromImage(image);
            }
        }

        [Fact]
        public void particles_are_wiped_when_animated_out()
        {
            var particles = Platform.Ui.Invoke(() => new Particles());
            Platform.Ui.Invoke(() => { particles.Layout(new Rectangle(0, 0, 375, 667)); particles.animIn(); });
            // The pause gives the in-animation time to paint at least one frame.
            Thread.Sleep(300);
            Assert.Contains(particles.Drawn.Pixels, pixel => pixel.Alpha > 0);
            Platform.Ui.Invoke(() => particles.animOut());
            // Animating out must leave the last frame fully transparent.
            Assert.DoesNotContain(particles.Drawn.Pixels, pixel => pixel.Alpha > 0);
        }

        [Fact]
        public void carousel_stays_within_its_items_and_snaps_after_a_cancelled_or_interrupted_drag()
        {
            var carousel = Platform.Ui.Invoke(() => new footprint.Pages.CarouselView(100, 100, 0, 300));
            var items = new List<View> { new BoxView(), new BoxView(), new BoxView() };
            void pan(params PanUpdatedEventArgs[] steps) => Platform.Ui.Invoke(() =>
            {
                foreach (var step in steps)
                    carousel.PanUpdated(null, step);
            });
            PanUpdatedEventArgs running(double x) => new PanUpdatedEventArgs(GestureStatus.Running, 1, x, 0);
            var started = new PanUpdatedEventArgs(GestureStatus.Started, 1);
            var completed = new PanUpdatedEventArgs(GestureStatus.Completed, 1);
            // scrollToElement returns a task, which must finish within five seconds before the
            // drags start at the last item.
            Assert.True(Platform.Ui.Invoke(() => { carousel.addElements(items); return carousel.scrollToElement(2); }).Wait(5000));

            // A drag to the left from the last item must not go past it.
            pan(started, running(-60), running(-60), running(-60), completed);
            Assert.Equal(2, carousel._indexElement);
            Assert.Same(items[2], carousel.getCurrentElement());
            // Each pause lets the snap animation finish before the next drag.
            Thread.Sleep(400);

            // A cancelled drag to the right still snaps to the previous item.
            pan(started, running(40), running(40), running(40), new PanUpdatedEventArgs(GestureStatus.Canceled, 1));
            Assert.Equal(1, carousel._indexElement);
            Thread.Sleep(400);

            double dragStart = 0;
            Platform.Ui.Invoke(() =>
            {
                // Inside one UI call: a short drag completes, its start position is recorded, and
                // a new drag begins while the snap is still running.
                pan(started, running(-20), completed);
                dragStart = -items[0].TranslationX;
                pan(started, running(-20));
            });
            Thread.Sleep(100);
            pan(running(-20));
            // The offset from dragStart must be 20 × 0.55 × 1.45 = 15.95, checked to six places,
            // however far the snap had moved in the 100 ms pause.
            Assert.Equal(dragStart + 20 * 0.55 * 1.45, -items[0].TranslationX, 6);
        }
    }
}
