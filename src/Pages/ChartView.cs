/*
 * Builds and drives a score screen. It shows a medal and level, a USD value, up to five interest
 * labels, a days/weeks/months chart, a latest-post card and several full-screen overlay views.
 * inAnim and refresh call getChartData, which calls loadData to fetch the per-platform JSON array
 * into currentData, or reuses it when no reload is asked for. getChartData then fills the theme,
 * categories, USD text and the three chart series from it. setSocialViewAsync switches platforms
 * using only the cached data, through updateGlobalUI. The static charViewId,
 * socialPlatformSelected, currentData and the busy flags (refreshInProgress, activeOverlay,
 * checkingFeatureInProgress) are shared by these methods and keep overlapping async calls from
 * running twice.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using footprint.DataModels;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace footprint.Pages
{
    public class ChartView : RelativeLayout, AnimInOut
    {

        Label title;
        Label chartViewLabel;
        Label levelLabel;
        Label usdLabel;
        Label showSumLabel;

        Label[] categories;

        Image Image, lArrow, rArrow, medalImage, closeSummary, footPrintLogo;

        /// <summary>
        /// Ordered by level, so level N uses index N-1; medalSource is built from this array in the
        /// same order.
        /// </summary>
        public static string[] medalFileNames = new string[] {
            "medal_bronze",
            "medal_silver",
            "medal_gold",
            "medal_platinum",
            "medal_diamond"
        };
        /// <summary>
        /// Static, yet rebuilt by createViews on every construction; each medal level's image
        /// source is made once here and reused by setTheme.
        /// </summary>
        static FileImageSource[] medalSource;
        public MySkChart chart;
        BoxView line, lArrowTapArea, rArrowTapArea, showSumBg;
        RBoxView grayBg, header;
        ScrollView categoriesScroll;
        StackLayout categoriesStack;

        /// <summary>
        /// Current chart period: 0 days, 1 weeks, 2 months. It also indexes chartViewText. Being
        /// static, its value is shared by every ChartView instance.
        /// </summary>
        public static int charViewId = 0;
        /// <summary>
        /// Index 0 is the overview title; openChartSummary compares title.Text against it to tell
        /// the overview apart from a single platform.
        /// </summary>
        string[] chartDisplayName = { "OVERVIEW", "FACEBOOK", "INSTAGRAM", "TWITTER" };
        string[] levelsDisplayName = { "BRONZE", "SILVER", "GOLD", "PLATINUM", "DIAMOND" };
        /// <summary>
        /// Text colors for the USD and level labels, one per level in the same order as
        /// levelsDisplayName.
        /// </summary>
        string[] labelsColorsHex = { "#FBC02D", "#6B6C67", "#CAA900", "#B0BEC5", "#93E0E9" };
        string[] chartViewText = { "DAYS", "WEEKS", "MONTHS" };
        LatestPostView latestPost;
        SocialInterestsView socialInterests;
        ChartSummaryView summary;
        LevelChangeView levelChangeView;
        int currentLevel;
        public bool activeOverlay = false;
        public bool isAnimating = false;
        public bool toggleAnimation = false;
        public bool noData = false;

        TimeSpan interval;
        TimeSpan wiggleInterval;
        /// <summary>
        /// Chart series per platform and period, read from JSON entries [1], [2] and [3]; any of
        /// them stays null when its path is missing.
        /// </summary>
        double[] TwDays,
            TwMonths,
            TwWeeks,
            FbDays,
            FbMonths,
            FbWeeks,
            InDays,
            InMonths,
            InWeeks;
        DataModels.CategoryData[] categoryData = new DataModels.CategoryData[0];
        DataModels.LastPostData lastPost;
        /// <summary>
        /// Holds a warning that is pending display; while it is non-null, checkWarning returns
        /// without reading a new one.
        /// </summary>
        string showWarning = null;
        bool showLevelUpAnim;
        bool refreshInProgress;
        View subscribeButtonIcon;
        BoxView subscribeButtonArea;
        SubscriptionView subscriptionView;
        bool premiumFeatureEnable = false;
        bool checkingFeatureInProgress;
        bool isWiggleAnimating = false;
        /// <summary>
        /// Wiggle amplitudes in degrees: a ±20° shake around Z, then a full 360° spin around Y.
        /// </summary>
        double wiggleX = 20;
        double wiggleY = 360;
        int socialPlatformSelected;
        JToken currentData;
        bool onChartDetailView;
        bool subscribeButtonTapHandlerInProgress;
        bool categoriesReady;

        /// <summary>
        /// Views are built, placed and wired in that order, then hide() shrinks the animated ones
        /// to scale 0 so inAnim can grow them in.
        /// </summary>
        public ChartView()
        {
            BackgroundColor = Color.FromRgb(255, 255, 255);
            // Timer periods: 3000 ms between medal/USD swaps for subscribers, 5 s between wiggles
            // of the subscribe icon otherwise.
            interval = new TimeSpan(0, 0, 0, 0, 3000);
            wiggleInterval = new TimeSpan(0, 0, 0, 5);
            createViews();
            addViews();
            addListeners();
            hide();
        }

        void createViews()
        {
            title = new Label
            {
                TextColor = Color.White,
                Text = "OVERVIEW",
                FontSize = LayoutTools._h(18),
                FontFamily = gb.boldFont,
                InputTransparent = true,
            };


            chartViewLabel = new Label
            {
                TextColor = Color.White,
                Text = "",
                FontSize = LayoutTools._h(11),
                FontFamily = gb.regularFont
            };

            lArrow = new Image { Source = "arrowleft" };
            rArrow = new Image { Source = "arrowright" };
            lArrowTapArea = new BoxView { BackgroundColor = Color.Transparent };
            rArrowTapArea = new BoxView { BackgroundColor = Color.Transparent };
            // Five fixed tab labels; categoryData entries fill them by index, and unused ones show
            // "--".
            categories = new Label[5];
            for (int i = 0; i < categories.Length; i++)
            {
                categories[i] = new Label
                {
                    TextColor = Color.FromHex("#3DAAE4"),
                    Text = "--",
                    FontSize = LayoutTools._h(10),
                    FontFamily = gb.semiBoldFont,
                    Margin = new Thickness(10, 0),
                    VerticalTextAlignment = TextAlignment.Center,
                };
            }
            categoryData = new CategoryData[0];

            showSumBg = new RBoxView
            {
                BorderRadius = int.MaxValue,
                BackgroundColor = Color.FromHex("#548EC7").MultiplyAlpha(0.1)
            };
            showSumLabel = new Label
            {
                FontFamily = gb.semiBoldFont,
                TextColor = Color.FromHex("#548EC7"),
                FontSize = 10,
                Text = "Show Summary"
            };
            line = new BoxView { BackgroundColor = Color.FromHex("#CCEFEFEF") };
            medalImage = new Image { };
            medalSource = new FileImageSource[medalFileNames.Length];
            for (int i = 0; i < medalSource.Length; i++)
            {
                medalSource[i] = new FileImageSource { File = medalFileNames[i] };
            }
            usdLabel = new Label { Text = "", FontSize = LayoutTools._h(35), FontFamily = gb.boldFont, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            levelLabel = new Label { Text = "--", FontSize = LayoutTools._h(16), FontFamily = gb.boldFont, HorizontalTextAlignment = TextAlignment.Center };
            // A very large radius relative to the box, so grayBg renders as a circle.
            grayBg = new RBoxView { BackgroundColor = Color.FromHex("#F7F7F7"), BorderRadius = gb.screenWidth * 4 };
            header = new RBoxView { StartColor = gb.secondaryColor, EndColor = gb.mainColor, BorderRadius = LayoutTools._w(55) };
            chart = new MySkChart();
            socialInterests = new SocialInterestsView();
            summary = new ChartSummaryView();
            levelChangeView = new LevelChangeView();
            latestPost = new LatestPostView();
            subscriptionView = new SubscriptionView();
            subscribeButtonIcon = new Image { Source = "ico_dollar" };
            footPrintLogo = new Image { Source = "FootLogo" };
            closeSummary = new Image { Source = "btnCloseDark", Opacity = 0, InputTransparent = true };

            categoriesStack = new StackLayout()
            {
                Children =
                {
                    categories[0],
                    categories[1],
                    categories[2],
                    categories[3],
                    categories[4],
                },
                Orientation = StackOrientation.Horizontal
            };

            categoriesScroll = new ScrollView()
            {
                Orientation = ScrollOrientation.Horizontal,
                Content=categoriesStack,
            };

            subscribeButtonArea = new BoxView() { BackgroundColor = Color.Transparent };
        }

        /// <summary>
        /// Checks the subscription and starts one of two repeating timers. Subscribers get the
        /// medal/USD cross-fade loop and a hidden subscribe button. Everyone else gets a visible
        /// button that wiggles. A null result counts as not subscribed, because
        /// premiumFeatureEnable is cleared before the await. The guard flag drops calls made while
        /// a check is still awaiting.
        /// </summary>
        public async void startSubscriptionAnimation()
        {
            if (checkingFeatureInProgress)
            {
                return;
            }

            checkingFeatureInProgress = true;
            premiumFeatureEnable = false;
            var result = await Core.checkSubscription();
            if (result != null)
            {
                if (result == true)
                {
                    premiumFeatureEnable = true;
                }
                else
                {
                    premiumFeatureEnable = false;
                }
            }

            if (premiumFeatureEnable)
            {
                subscribeButtonIcon.IsVisible = false;
                subscribeButtonArea.IsVisible = false;
                isWiggleAnimating = false;
                isAnimating = true;
                // Device.StartTimer repeats while the callback returns true, so clearing
                // isAnimating ends this loop on its next tick.
                Device.StartTimer(interval, loopToggleAnimation);
            }
            else
            {
                subscribeButtonIcon.IsVisible = true;
                subscribeButtonArea.IsVisible = true;
                isAnimating = false;
                isWiggleAnimating = true;
                subscribeButtonIcon.FadeTo(1, Animations.duration);
                Device.StartTimer(wiggleInterval, wiggleAnimation);
            }
            checkingFeatureInProgress = false;
        }

        void stopAnimation()
        {
            isAnimating = false;
            isWiggleAnimating = false;
        }

        /// <summary>
        /// Each tick fades one of medalImage and usdLabel out and then the other in, in half a
        /// duration each, and flips toggleAnimation. For example, with toggleAnimation true the
        /// medal fades out and the USD fades in, and the next tick reverses it.
        /// </summary>
        bool loopToggleAnimation()
        {
            if (!isAnimating)
            {
                // Returning false here removes the timer.
                return isAnimating;
            }

            if (toggleAnimation)
            {
                medalImage.FadeTo(0, Animations.duration / 2).ContinueWith(task => usdLabel.FadeTo(1, Animations.duration / 2));
            }
            else
            {
                usdLabel.FadeTo(0, Animations.duration / 2).ContinueWith(task => medalImage.FadeTo(1, Animations.duration / 2));
            }
            toggleAnimation = !toggleAnimation;
            return isAnimating;
        }

        /// <summary>
        /// Each 5 s tick starts one shake sequence without waiting for it. The sequence is eleven
        /// 100 ms swings, a 200 ms settle, 2 s of delay, then a 400+400+200 ms Y spin. That totals
        /// about 4.3 s, so it ends before the next tick.
        /// </summary>
        bool wiggleAnimation()
        {
            if (!isWiggleAnimating)
            {
                return isWiggleAnimating;
            }

            Task.Run(async () =>
            {
                // A subscriber whose icon has been hidden gets no animation, though the timer
                // keeps running until isWiggleAnimating is cleared.
                if (subscribeButtonIcon.IsVisible)
                {
                    await subscribeButtonIcon.RotateTo(-wiggleX, 100);
                    await subscribeButtonIcon.RotateTo(wiggleX, 100);
                    await subscribeButtonIcon.RotateTo(-wiggleX, 100);
                    await subscribeButtonIcon.RotateTo(wiggleX, 100);
                    await subscribeButtonIcon.RotateTo(-wiggleX, 100);
                    await subscribeButtonIcon.RotateTo(wiggleX, 100);
                    await subscribeButtonIcon.RotateTo(-wiggleX, 100);
                    await subscribeButtonIcon.RotateTo(wiggleX, 100);
                    await subscribeButtonIcon.RotateTo(-wiggleX, 100);
                    await subscribeButtonIcon.RotateTo(wiggleX, 100);
                    await subscribeButtonIcon.RotateTo(-wiggleX, 100);
                    await subscribeButtonIcon.RotateTo(0, 200);
                    await Task.Delay(2000);
                    await subscribeButtonIcon.RotateYTo(-wiggleY, 400, Easing.SinIn);
                    await subscribeButtonIcon.RotateYTo(wiggleY, 400);
                    await subscribeButtonIcon.RotateYTo(0, 200, Easing.SinOut);
                }
            });

            return isWiggleAnimating;
        }

        /// <summary>
        /// Positions are given in reference units and scaled by LayoutTools._w/_h to the screen.
        /// Children added later are drawn above earlier ones, which is why the four full-screen
        /// overlays come last.
        /// </summary>
        void addViews()
        {
            // x, y, width, height: the circle's top is placed at _h(358) minus its _w(518) size,
            // so its bottom edge sits at _h(358) behind the header and medal area.
            LayoutTools.addChild(this, grayBg, -LayoutTools._w(71), LayoutTools._h(358) - LayoutTools._w(518), LayoutTools._w(518), LayoutTools._w(518));
            LayoutTools.addChild(this, header, LayoutTools._w(-5), LayoutTools._h(-40), LayoutTools._w(LayoutTools.widthRef + 10), LayoutTools._h(130));

            LayoutTools.addChild(this, title, LayoutTools._w(77), LayoutTools._h(28), LayoutTools._w(221), LayoutTools._h(43));
            LayoutTools.addChild(this, closeSummary, LayoutTools._w(19), LayoutTools._h(44), LayoutTools._w(13), LayoutTools._w(13));
            LayoutTools.addChild(this, chartViewLabel, LayoutTools._w(141), LayoutTools._h(67), LayoutTools._w(95), LayoutTools._h(15));
            LayoutTools.addChild(this, lArrow, LayoutTools._w(140), LayoutTools._h(68), LayoutTools._w(17.11), LayoutTools._h(12));
            LayoutTools.addChild(this, rArrow, LayoutTools._w(218), LayoutTools._h(68), LayoutTools._w(17.11), LayoutTools._h(12));
            // The transparent tap areas pad each arrow by 20 units left and right and 15 units
            // above and below, giving a 57.11 by 42 target around the 17.11 by 12 image.
            LayoutTools.addChild(this, lArrowTapArea, LayoutTools._w(140 - 20), LayoutTools._h(68 - 15), LayoutTools._w(17.11 + 40), LayoutTools._h(12 + 30));
            LayoutTools.addChild(this, rArrowTapArea, LayoutTools._w(218 - 20), LayoutTools._h(68 - 15), LayoutTools._w(17.11 + 40), LayoutTools._h(12 + 30));
            LayoutTools.addChild(this, categoriesScroll, LayoutTools._w(25 - 25), LayoutTools._h(100), LayoutTools._w(LayoutTools.widthRef), LayoutTools._h(45));
            // The "Show Summary" pill is 105 by 16, placed 10 units from the right edge with its
            // bottom at 377, where the chart begins; the label is 5 units taller and shifted up
            // 2.5 so its text is centered on the pill.
            var ssw = 105;
            var ssh = 16;
            var ssy = 377 - ssh;
            var ssx = LayoutTools.widthRef - ssw - 10;
            LayoutTools.addChild(this, showSumBg, LayoutTools._w(ssx), LayoutTools._h(ssy), LayoutTools._w(ssw), LayoutTools._h(ssh));
            LayoutTools.addChild(this, showSumLabel, LayoutTools._w(ssx), LayoutTools._h(ssy - 2.5), LayoutTools._w(ssw), LayoutTools._h(ssh + 5));
            LayoutTools.addChild(this, line, 0, LayoutTools._h(143.5), LayoutTools._w(LayoutTools.widthRef), 1);

            LayoutTools.addChild(this, subscribeButtonIcon, LayoutTools._w(300), LayoutTools._h(42), LayoutTools._w(30), LayoutTools._w(30));
            LayoutTools.addChild(this, subscribeButtonArea, LayoutTools._w(300), LayoutTools._h(42), LayoutTools._w(32), LayoutTools._w(32));

            LayoutTools.addChild(this, usdLabel, LayoutTools._w(0), LayoutTools._h(186), LayoutTools._w(LayoutTools.widthRef), LayoutTools._h(119));
            LayoutTools.addChild(this, medalImage, LayoutTools._w(141), LayoutTools._h(186), LayoutTools._w(95), LayoutTools._h(119));
            LayoutTools.addChild(this, levelLabel, LayoutTools._w(121), LayoutTools._h(310), LayoutTools._w(135), LayoutTools._h(30));
            LayoutTools.addChild(this, footPrintLogo, LayoutTools._w(120 + 18), LayoutTools._h(270 + 100), LayoutTools._w(124.8), LayoutTools._h(240.5));
            LayoutTools.addChild(this, chart, 0, LayoutTools._h(377), LayoutTools._w(LayoutTools.widthRef), LayoutTools._h(290));
            LayoutTools.addChild(this, latestPost, LayoutTools._w(25), LayoutTools._h(468), LayoutTools._w(325), LayoutTools._h(84));
            LayoutTools.addChildFitParent(this, subscriptionView, 0, 0, 1, 1);
            LayoutTools.addChildFitParent(this, socialInterests, 0, 0, 1, 1);
            LayoutTools.addChildFitParent(this, summary, 0, 0, 1, 1);
            LayoutTools.addChildFitParent(this, levelChangeView, 0, 0, 1, 1);
        }

        /// <summary>
        /// Applies a level from 1 to 5 to the medal, label colors, level text and chart theme. For
        /// example, level 3 picks "medal_gold", "#CAA900" and "GOLD". Any other value returns early
        /// and leaves the previous theme and currentLevel unchanged.
        /// </summary>
        void setTheme(int level)
        {
            if (level > 5 | level <= 0)
            {
                return;
            }

            currentLevel = level;

            medalImage.Source = medalSource[level - 1];
            usdLabel.TextColor = Color.FromHex(labelsColorsHex[level - 1]);
            levelLabel.Text = levelsDisplayName[level - 1];
            levelLabel.TextColor = Color.FromHex(labelsColorsHex[level - 1]);

            chart.changeTheme(level);
        }

        /// <summary>
        /// Arrow taps and chart swipes both go through changeChartView; a swipe left steps back and
        /// a swipe right steps forward through the periods.
        /// </summary>
        void addListeners()
        {
            Core.addClick(lArrowTapArea, leftArrowClickHandelr);
            Core.addClick(rArrowTapArea, rightArrowClickHandelr);
            Core.addClick(chart, openChartDetails);
            Core.addClick(showSumLabel, openChartDetails);

            chart.swipeLeft = () => changeChartView(-1);
            chart.swipeRight = () => changeChartView(1);

            foreach (var item in categories)
            {
                Core.addClick(item, categoryTabHandler);
            }
            Core.addClick(subscribeButtonArea, subscribeButtonTapHandler);

        }

        /// <summary>
        /// Reverses openChartSummary: grows the same views back to scale 1, shows the menu and
        /// makes the close icon fade out and ignore taps again.
        /// </summary>
        void CloseChartSummary(object sender, EventArgs e)
        {
            Core.hideMenu(false);
            var viewToChangeScale = new View[]
            {
                categories[0],
                categories[1],
                categories[2],
                categories[3],
                categories[4],
                medalImage,
                levelLabel,
                usdLabel,
                chart,
                footPrintLogo
            };
            foreach (var item in viewToChangeScale)
            {
                item.ScaleTo(1, Animations.duration, Easing.SinOut);
                line.Opacity = 1;
            }

            closeSummary.FadeTo(0, Animations.duration, Easing.SinIn);
            closeSummary.InputTransparent = true;
        }
        /// <summary>
        /// Acts only when a single platform is shown (the title is not OVERVIEW). It hides the menu
        /// and shrinks the main views to 0. The close icon is made tappable so CloseChartSummary
        /// can be reached.
        /// </summary>
        void openChartSummary(object sender, EventArgs e)
        {
            if (title.Text != chartDisplayName[0])
            {
                Core.hideMenu(true);
                var viewToChangeScale = new View[]
                {
                    categories[0],
                    categories[1],
                    categories[2],
                    categories[3],
                    categories[4],
                    medalImage,
                    levelLabel,
                    usdLabel,
                    chart,
                    footPrintLogo
                };
                foreach (var item in viewToChangeScale)
                {
                    item.ScaleTo(0, Animations.duration, Easing.SinOut);
                    line.Opacity = 0;
                }

                closeSummary.FadeTo(1, Animations.duration, Easing.SinIn);
                closeSummary.InputTransparent = false;
            }
        }

        /// <summary>
        /// The flag keeps a second tap on the chart or the "Show Summary" label from opening the
        /// summary again while it is still showing.
        /// </summary>
        async void openChartDetails(object sender, EventArgs e)
        {
            if (onChartDetailView == true)
            {
                return;
            }

            onChartDetailView = true;
            await summary.Show(socialPlatformSelected);
            onChartDetailView = false;
        }

        async void subscribeButtonTapHandler(object sender, EventArgs e)
        {
            if (subscribeButtonTapHandlerInProgress)
            {
                return;
            }
            subscribeButtonTapHandlerInProgress = true;
            await subscriptionView.show();
            subscribeButtonTapHandlerInProgress = false;
        }

        /// <summary>
        /// Switches the screen to one platform using only the cached currentData. Values 2, 3 and 1
        /// select Facebook, Instagram and Twitter, and any other value selects the overview. These
        /// match the JSON indices that getChartData reads for each platform's series.
        /// updateGlobalUI then reapplies theme, USD and level-up state for the new index.
        /// </summary>
        async public Task setSocialViewAsync(int social)
        {
            socialPlatformSelected = social;

            checkWarning();

            switch (socialPlatformSelected)
            {
                default:
                    header.StartColor = gb.secondaryColor;
                    header.EndColor = gb.mainColor;
                    title.Text = chartDisplayName[0];
                    summary.setSummaryViewAsync(0);
                    chart.startAnimation();
                    await checkLatesPost(0);
                    break;

                case 2:
                    header.StartColor = Color.FromHex("#3C5A99");
                    header.EndColor = Color.FromHex("#3C5A99");
                    title.Text = chartDisplayName[1];
                    summary.setSummaryViewAsync(2);
                    chart.startAnimation();
                    await checkLatesPost(2);
                    break;

                case 3:
                    header.StartColor = Color.FromHex("#E1306C");
                    header.EndColor = Color.FromHex("#E1306C");
                    title.Text = chartDisplayName[2];
                    summary.setSummaryViewAsync(3);
                    chart.startAnimation();
                    await checkLatesPost(3);
                    break;

                case 1:
                    header.StartColor = Color.FromHex("#1DA1F2");
                    header.EndColor = Color.FromHex("#1DA1F2");
                    title.Text = chartDisplayName[3];
                    summary.setSummaryViewAsync(1);
                    chart.startAnimation();
                    await checkLatesPost(1);
                    break;
            }

            await updateGlobalUI();
        }

        /// <summary>
        /// Fetches chart JSON only when reload is true or nothing is cached yet. Otherwise
        /// currentData is reused as is. The loop makes one pass either way: success sets connected,
        /// and failure shows the server message, sets noData and returns.
        /// </summary>
        async public Task loadData(Session session, bool reload)
        {
            bool connected = false;
            Tuple<Response> resp = null;

            if (reload || currentData == null)
            {
                while (!connected)
                {
                    // The overlay is shown and the logo faded out for the length of the request,
                    // and both are restored before the response is checked.
                    await Core.overlayVisible(true, true);
                    await footPrintLogo.FadeTo(0, Animations.duration);
                    resp = await APIServices.getChartData(session.fp_user_id);
                    await Core.overlayVisible(false, false);
                    await footPrintLogo.FadeTo(1, Animations.duration);

                    // Success needs the success flag and a data token that converts to a non-null
                    // object; only then is it cached in currentData.
                    if (resp.Item1.success && resp.Item1.data != null && resp.Item1.data?.ToObject<object>() != null)
                    {
                        connected = true;
                        noData = false;
                    }
                    else
                    {
                        await Core.showPopup(resp.Item1.message);
                        // A "404" response code logs the user out after the popup.
                        if (resp.Item1.responseCode == "404")
                        {
                            await Core.logOut();
                        }

                        noData = true;
                        return;
                    }
                }
                currentData = resp.Item1.data;
            }
        }

        /// <summary>
        /// Loads data and applies it. currentPlatform true keeps the selected platform and chart
        /// period. False resets them to the overview (0) and days. The entry for the selected
        /// platform supplies theme, categories, USD, level-up and user handle. Entries [1], [2] and
        /// [3] supply the three chart series whatever platform is selected.
        /// </summary>
        async Task getChartData(bool currentPlatform = false, bool reload = true)
        {
            await Task.Delay(10);
            var session = Storage.getSession();
            await loadData(session, reload);
            // noData is set by loadData on failure; stopping here leaves the previous display
            // untouched.
            if (noData) { return; }
            if (!currentPlatform)
            {
                socialPlatformSelected = 0;
            }

            // Builds a JSON path from the platform index, for example 2 becomes "[2]", which
            // selects the third element of the root array.
            JToken data = currentData.SelectToken(string.Format("[{0}]", socialPlatformSelected));
            setTheme(data.Value<int>("current_level"));
            categoryData = data.SelectToken("categories")?.ToObject<CategoryData[]>();
            if (categoryData != null)
            {
                // Labels are filled by position; labels past categoryData.Length keep their
                // current text.
                for (int i = 0; i < categoryData.Length; i++)
                {
                    categories[i].Text = categoryData[i].interest_name;
                }
            }
            string usd = data.Value<string>("usd");
            usdLabel.Text = usd;

            // Any exception while reading the series is caught and ignored, so arrays assigned
            // before it keep their values.
            try
            {
                var twColData = currentData.SelectToken("[1]");
                if (twColData != null)
                {
                    TwDays = twColData.SelectToken("chart_values_set.chart_days")?.ToObject<double[]>();
                    TwWeeks = twColData.SelectToken("chart_values_set.chart_weeks")?.ToObject<double[]>();
                    TwMonths = twColData.SelectToken("chart_values_set.chart_months")?.ToObject<double[]>();
                }

                var fbColData = currentData.SelectToken("[2]");
                if (fbColData != null)
                {
                    FbDays = fbColData.SelectToken("chart_values_set.chart_days")?.ToObject<double[]>();
                    FbWeeks = fbColData.SelectToken("chart_values_set.chart_weeks")?.ToObject<double[]>();
                    FbMonths = fbColData.SelectToken("chart_values_set.chart_months")?.ToObject<double[]>();
                }

                var inColData = currentData.SelectToken("[3]");
                if (inColData != null)
                {
                    InDays = inColData.SelectToken("chart_values_set.chart_days")?.ToObject<double[]>();
                    InMonths = inColData.SelectToken("chart_values_set.chart_months")?.ToObject<double[]>();
                    InWeeks = inColData.SelectToken("chart_values_set.chart_weeks")?.ToObject<double[]>();
                }
            }
            catch (Exception)
            {

            }
            await Task.Delay(10);

            // Shows the series for the current charViewId when the platform is kept; otherwise the
            // period is reset to days.
            if (currentPlatform)
            {
                switch (charViewId)
                {
                    case 0:
                        chart.showDays(TwDays, FbDays, InDays);
                        break;

                    case 1:
                        chart.showWeeks(TwWeeks, FbWeeks, InWeeks);
                        break;

                    case 2:
                        chart.showMonths(TwMonths, FbMonths, InMonths);
                        break;

                    default:
                        break;
                }
            }
            else
            {
                charViewId = 0;
                chart.showDays(TwDays, FbDays, InDays);
            }
            chartViewLabel.Text = chartViewText[charViewId];

            setLatestPostData(currentData, socialPlatformSelected);

            // level_up only overwrites showLevelUpAnim when the key is present, so an earlier true
            // survives a response without it.
            bool? levelUp = data.SelectToken("level_up")?.ToObject<bool>();
            if (levelUp != null)
            {
                showLevelUpAnim = (bool)levelUp;
            }

            string avatarUrl = data.SelectToken("avatar_url")?.ToObject<string>();

            string userHandle = data.SelectToken("user_handle")?.ToObject<string>();
            // A non-empty handle is written into the stored account whose social_platform equals
            // the Twitter enum value as a string; nothing is saved when no such account exists.
            if (!string.IsNullOrEmpty(userHandle))
            {
                List<SocialAccountData> userData = Storage.getSocialAccountsData();
                int twIndex = userData.FindIndex(X => X.social_platform == ((int)socialPlatforms.twitter).ToString());
                if (twIndex >= 0)
                {
                    userData[twIndex].user_handle = userHandle;
                    Storage.saveSocialAccountsData(userData);
                }
            }
        }
        /// <summary>
        /// Cheaper than getChartData. It reapplies only theme, USD text and the level-up flag from
        /// the cached entry, and leaves the categories and chart series as they are.
        /// </summary>
        async Task updateGlobalUI()
        {
            JToken data = currentData.SelectToken(string.Format("[{0}]", socialPlatformSelected));
            setTheme(data.Value<int>("current_level"));

            string usd = data.Value<string>("usd");
            usdLabel.Text = usd;

            bool? levelUp = data.SelectToken("level_up")?.ToObject<bool>();
            if (levelUp != null)
            {
                showLevelUpAnim = (bool)levelUp;
            }
        }

        /// <summary>
        /// Keeps the first element of the platform's last_post array in lastPost, or null when the
        /// array is missing or empty.
        /// </summary>
        void setLatestPostData(JToken rootData, int activePlataform)
        {
            if (rootData == null) { return; }
            DataModels.LastPostData[] lastPostDetails = rootData.SelectToken(string.Format("[{0}]", activePlataform)).SelectToken("last_post")?.ToObject<DataModels.LastPostData[]>();
            if (lastPostDetails != null && lastPostDetails.Length != 0)
            {
                lastPost = lastPostDetails[0];
            }
            else
            {
                lastPost = null;
            }
        }

        /// <summary>
        /// Steps the period and wraps within 0..2: from 2 with dir 1 it becomes 0, and from 0 with
        /// dir -1 it becomes 2. It then redraws the chart with the matching series.
        /// </summary>
        void changeChartView(int dir)
        {
            if (dir > 0)
            {
                charViewId++;
                if (charViewId > 2)
                {
                    charViewId = 0;
                }
            }
            else
            {
                charViewId--;
                if (charViewId < 0)
                {
                    charViewId = 2;
                }
            }

            switch (charViewId)
            {
                case 0:
                    chart.showDays(TwDays, FbDays, InDays);
                    break;

                case 1:
                    chart.showWeeks(TwWeeks, FbWeeks, InWeeks);
                    break;

                case 2:
                    chart.showMonths(TwMonths, FbMonths, InMonths);
                    break;
            }
            chartViewLabel.Text = chartViewText[charViewId];
            // Drops the label to half opacity and aborts any running fade, so a quick 100 ms
            // fade-in plays on every step, even on repeated taps.
            chartViewLabel.Opacity = 0.5;
            chartViewLabel.AbortAnimation("FadeTo");
            chartViewLabel.FadeTo(1, 100);
        }

        void leftArrowClickHandelr(object sender, EventArgs e)
        {
            changeChartView(-1);
        }
        void rightArrowClickHandelr(object sender, EventArgs e)
        {
            changeChartView(1);
        }

        /// <summary>
        /// Scales the listed views to 0 and makes the post card, summary pill and divider
        /// invisible; inAnim depends on this start state.
        /// </summary>
        public void hide()
        {
            var viewsToHide = new View[]
             {
                grayBg,
                title,
                chartViewLabel,
                lArrow,
                rArrow,
                categories[0],
                categories[1],
                categories[2],
                categories[3],
                categories[4],
                medalImage,
                levelLabel,
                usdLabel,
            };

            foreach (var item in viewsToHide)
            {
                item.Scale = 0;
            }
            latestPost.IsVisible = false;
            showSumBg.Opacity = showSumLabel.Opacity = line.Opacity = 0;
        }

        /// <summary>
        /// Entry animation. The data load starts before the title grows, so the request overlaps
        /// the first animation. reload true fetches fresh data and resets to the overview and days.
        /// reload false reuses cached data and keeps the current platform and period.
        /// refreshInProgress is held for the whole run, so refresh calls made meanwhile return at
        /// once.
        /// </summary>
        public async Task inAnim(bool reload = true)
        {
            chart.Opacity = 1;

            medalImage.Opacity = 1;
            usdLabel.Opacity = 0;
            showSumLabel.Opacity = showSumBg.Opacity = 0;
            subscribeButtonIcon.Opacity = 0;
            subscribeButtonArea.IsVisible = false;

            toggleAnimation = true;
            refreshInProgress = true;

            Task dataChartTask = getChartData(!reload, reload);


            await title.ScaleTo(1, Animations.duration);
            if (dataChartTask != null)
            {
                await dataChartTask;
            }


            // Runs after the data load so categoryData is filled; with fewer than three categories
            // this awaits the interests overlay before the rest of the screen appears.
            await checkCategoriesState();

            var viewToScaleUp1 = new View[]
            {
                grayBg,
                chartViewLabel,
                lArrow,
                rArrow
            };

            List<Task> tasks = new List<Task>();

            foreach (var item in viewToScaleUp1)
            {
                tasks.Add(item.ScaleTo(1, Animations.duration));
            }
            await Task.WhenAll(tasks);

            tasks.Add(footPrintLogo.FadeTo(1, Animations.duration));
            tasks.Add(showSumBg.FadeTo(1, Animations.duration));
            tasks.Add(showSumLabel.FadeTo(1, Animations.duration));
            tasks = new List<Task>();
            foreach (var item in categories)
            {
                tasks.Add(item.ScaleTo(1, Animations.duration));
            }
            tasks.Add(line.FadeTo(1, Animations.duration));
            await Task.WhenAll(tasks);

            var viewToScaleUp2 = new View[]
            {
                medalImage,
                levelLabel,
                usdLabel
            };

            tasks = new List<Task>();
            foreach (var item in viewToScaleUp2)
            {
                tasks.Add(item.ScaleTo(1, Animations.duration));
            }
            await Task.WhenAll(tasks);

            // Not awaited, so the timers start while the post, warning and level-up steps below
            // continue.
            startSubscriptionAnimation();

            await checkLatesPost(socialPlatformSelected);
            await checkWarning();
            await showLevelUp();
            refreshInProgress = false;
        }

        /// <summary>
        /// Refetches data (reload defaults to true) but keeps the selected platform and chart
        /// period, then rechecks categories, level-up and warnings. Calls made while a refresh or
        /// inAnim is running are dropped.
        /// </summary>
        async public Task refresh()
        {
            if (refreshInProgress)
            {
                return;
            }
            refreshInProgress = true;

            await getChartData(true);
            await checkCategoriesState();

            await showLevelUp();

            await checkWarning();
            refreshInProgress = false;
        }

        /// <summary>
        /// Updates lastPost for platform v and shows the card only when a post exists; otherwise
        /// the card is left as it was.
        /// </summary>
        async Task checkLatesPost(int v)
        {
            setLatestPostData(currentData, v);
            if (lastPost != null)
            {
                await latestPost.show(lastPost.date_time, lastPost.text_content, lastPost.post_url, lastPost.platformString);
            }
        }

        /// <summary>
        /// Reads the platform's warning string and shows it once as a popup.
        /// </summary>
        async Task checkWarning()
        {
            if (showWarning != null) { return; }
            if (currentData == null) { return; }

            JToken warn = currentData.SelectToken(string.Format("[{0}].warning", socialPlatformSelected));
            string warning = warn?.ToObject<string>();
            if (!string.IsNullOrEmpty(warning))
            {
                showWarning = warning;
                // Removes the warning's property from the cached JSON, so later checks on the same
                // currentData do not show it again.
                warn.Parent.Remove();
            }
            else
            {
                showWarning = null;
            }

            if (!string.IsNullOrEmpty(showWarning))
            {
                await Core.showPopup(showWarning);
                showWarning = null;
            }
        }

        /// <summary>
        /// Plays the level-change overlay for currentLevel when a level-up was reported. Setting
        /// activeOverlay also makes checkCategoriesState skip the interests overlay while it is
        /// set.
        /// </summary>
        async Task showLevelUp()
        {
            if (!showLevelUpAnim) { return; }
            if (activeOverlay) { return; }

            activeOverlay = true;

            await levelChangeView.animIn(currentLevel);
        }

        /// <summary>
        /// Reverse of inAnim. The timers are stopped first, then views are shrunk and faded in
        /// three waves. The chart data is cleared only once every fade has completed.
        /// </summary>
        async public Task outAnim()
        {
            stopAnimation();

            await title.ScaleTo(0, Animations.duration);

            var viewToScaleDown1 = new View[]
            {
                grayBg,
                chartViewLabel,
                lArrow,
                rArrow
            };

            List<Task> tasks = new List<Task>();

            foreach (var item in viewToScaleDown1)
            {
                tasks.Add(item.ScaleTo(0, Animations.duration));
            }
            await Task.WhenAll(tasks);

            tasks = new List<Task>();

            foreach (var item in categories)
            {
                tasks.Add(item.ScaleTo(0, Animations.duration));
            }
            tasks.Add(line.FadeTo(0, Animations.duration));
            await Task.WhenAll(tasks);

            var viewToScaleDown2 = new View[]
            {
                medalImage,
                levelLabel,
                usdLabel
            };
            tasks = new List<Task>();
            // The medal fade is 10 ms shorter than its shrink, so it is fully transparent before
            // the scale ends.
            tasks.Add(medalImage.FadeTo(0, Animations.duration - 10));
            foreach (var item in viewToScaleDown2)
            {
                tasks.Add(item.ScaleTo(0, Animations.duration));
            }
            tasks.Add(chart.FadeTo(0, Animations.duration));
            tasks.Add(usdLabel.FadeTo(0, Animations.duration));
            tasks.Add(latestPost.FadeTo(0, Animations.duration));
            tasks.Add(footPrintLogo.FadeTo(0, Animations.duration));
            tasks.Add(showSumBg.FadeTo(0, Animations.duration));
            tasks.Add(showSumLabel.FadeTo(0, Animations.duration));
            await Task.WhenAll(tasks);

            chart.clearData();
        }

        /// <summary>
        /// Opens the interests overlay when fewer than three categories are known, or when
        /// forceCheck is passed. categoriesReady latches true once three or more are present, and
        /// afterwards only forceCheck clears it. For example, two categories show the overlay, and
        /// its result replaces categoryData.
        /// </summary>
        async public Task checkCategoriesState(bool forceCheck = false)
        {
            if (noData) { return; }

            if (categoryData != null && categoryData.Length >= 3)
            {
                categoriesReady = true;
            }

            if (forceCheck)
            {
                categoriesReady = false;
            }

            if (!categoriesReady)
            {
                if (activeOverlay) { return; }

                activeOverlay = true;

                await socialInterests.show(categoryData);
                categoryData = await socialInterests.isReady();

                if (categoryData != null)
                {
                    // All five labels are reset to "--" before refilling, so categories removed in
                    // the overlay do not leave stale text.
                    categories[0].Text = categories[1].Text = categories[2].Text = categories[3].Text = categories[4].Text = "--";
                    for (int i = 0; i < categoryData.Length; i++)
                    {
                        categories[i].Text = categoryData[i].interest_name;
                    }
                }
            }
        }

        /// <summary>
        /// Tapping any category label asks for confirmation, and "Yes" forces the interests overlay
        /// even when enough categories already exist.
        /// </summary>
        async void categoryTabHandler(object sender, EventArgs e)
        {
            bool? prompt = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Edit Interests", "Do you want to edit your interests?", "Yes", "No");
            if (prompt == true)
            {
                await checkCategoriesState(true);
            }
        }
    }
}
