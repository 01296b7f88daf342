/*
 * Shows an overlay with a gain and loss summary table for one social platform, or an overview when
 * the platform number is not one of the three known ones. Show records the platform and resets the
 * period from ChartView.charViewId. It then hides the menu and awaits the summary fetch before
 * styling the header, binding the list and fading in. The left and right arrows cycle the period
 * between days, weeks and months and rebind the list from the cached JSON without fetching again.
 * The close area fades the overlay out while the menu is restored.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace footprint.Pages
{
    public class ChartSummaryView : RelativeLayout
    {
        Label title, chartViewLabel;
        Label titleDate, titleValue, titleVariation, titleLevel;
        RBoxView bg, header;
        Image lArrow, rArrow;
        Image closeSummary, medal;
        BoxView lArrowTapArea, rArrowTapArea;
        BoxView closeArea;
        ListView list;

        JToken data;
        int viewId;

        /// <summary>
        /// Stays -1 until Show sets it; reloadItemSource uses the number directly as the array
        /// index into the fetched JSON.
        /// </summary>
        int currentSocialPlatform = -1;

        /// <summary>
        /// Indexed by setSummaryViewAsync, not by the platform number: platform 2 uses entry 0, 3
        /// uses 1 and 1 uses 2.
        /// </summary>
        string[] chartDisplayName = new string[]{
            "FACEBOOK SUMMARY","INSTAGRAM SUMMARY","TWITTER SUMMARY"
        };

        /// <summary>
        /// Indexed by viewId, in the same day, week, month order as the JSON keys chosen in
        /// reloadItemSource.
        /// </summary>
        string[] chartViewText = new string[]{
            "DAYS","WEEKS","MONTHS"
        };

        /// <summary>
        /// createViews must run before addViews, which places the fields it fills; initState then
        /// starts the overlay hidden and fully transparent.
        /// </summary>
        public ChartSummaryView()
        {
            this.InputTransparent = false;
            createViews();
            addViews();
            addListeners();
            initState();
        }

        private void createViews()
        {
            title = new Label
            {
                TextColor = Color.White,
                Text = " ",
                FontSize = LayoutTools._h(18),
                FontFamily = gb.boldFont,
                InputTransparent = true,
            };
            bg = new RBoxView()
            {
                BackgroundColor = Color.White
            };
            lArrow = new Image() { Source = "arrowleft" };
            rArrow = new Image() { Source = "arrowright" };
            closeSummary = new Image() { Source = "btnCloseDark" };
            header = new RBoxView
            {
                StartColor = gb.secondaryColor,
                EndColor = gb.mainColor,
                BorderRadius = 55,
            };
            lArrowTapArea = new BoxView()
            {
                BackgroundColor = Color.Transparent
            };
            rArrowTapArea = new BoxView()
            {
                BackgroundColor = Color.Transparent
            };
            chartViewLabel = new Label
            {
                TextColor = Color.White,
                Text = "",
                FontSize = LayoutTools._h(11),
                FontFamily = gb.regularFont,
            };
            titleDate = new Label
            {
                TextColor = Color.FromHex("#548EC7"),
                Text = "Date",
                FontSize = LayoutTools._h(12),
                FontFamily = gb.boldFont,
            };
            titleValue = new Label
            {
                TextColor = Color.FromHex("#548EC7"),
                Text = "Value",
                FontSize = LayoutTools._h(12),
                FontFamily = gb.boldFont,
            };
            titleVariation = new Label
            {
                TextColor = Color.FromHex("#548EC7"),
                Text = "Gains/Losses",
                FontSize = LayoutTools._h(12),
                FontFamily = gb.boldFont,
            };
            titleLevel = new Label
            {
                TextColor = Color.FromHex("#548EC7"),
                Text = "Level",
                FontSize = LayoutTools._h(12),
                FontFamily = gb.boldFont,
            };
            list = new ListView()
            {
                SeparatorVisibility = SeparatorVisibility.None,
                SelectionMode = ListViewSelectionMode.None,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(SummaryEntryCell)),
                Footer = new BoxView { BackgroundColor = Color.Transparent, HeightRequest = 15 },
            };

            closeArea = new BoxView()
            {
                BackgroundColor = Color.Transparent,
            };
        }
        private void addViews()
        {
            LayoutTools.addChildFitParent(this, bg, 0, 0, 1, 1);
            // The header starts left of and above the layout origin and is wider than the
            // reference width, so part of it lies outside the layout.
            LayoutTools.addChild(this, header, LayoutTools._w(-5f), LayoutTools._h(-40f), LayoutTools._w(LayoutTools.widthRef + 10f), LayoutTools._h(130f));
            LayoutTools.addChild(this, chartViewLabel, LayoutTools._w(141), LayoutTools._h(67), LayoutTools._w(95), LayoutTools._h(15));
            LayoutTools.addChild(this, this.title, LayoutTools._w(60), LayoutTools._h(28), LayoutTools._w(265), LayoutTools._h(43));
            LayoutTools.addChild(this, titleDate, LayoutTools._w(23), LayoutTools._h(126), LayoutTools._w(48), LayoutTools._h(18));
            LayoutTools.addChild(this, titleValue, LayoutTools._w(120), LayoutTools._h(126), LayoutTools._w(60), LayoutTools._h(18));
            LayoutTools.addChild(this, titleVariation, LayoutTools._w(190), LayoutTools._h(126), LayoutTools._w(120), LayoutTools._h(18));
            LayoutTools.addChild(this, titleLevel, LayoutTools._w(317), LayoutTools._h(126), LayoutTools._w(45), LayoutTools._h(18));
            LayoutTools.addChild(this, closeSummary, LayoutTools._w(19f), LayoutTools._h(44f), LayoutTools._w(13f), LayoutTools._w(13f));
            LayoutTools.addChild(this, closeArea, LayoutTools._w(3.5f), LayoutTools._h(28.5f), LayoutTools._w(44f), LayoutTools._w(44f));

            LayoutTools.addChild(this, lArrow, LayoutTools._w(140), LayoutTools._h(68), LayoutTools._w(17.11f), LayoutTools._h(12));
            LayoutTools.addChild(this, rArrow, LayoutTools._w(218), LayoutTools._h(68), LayoutTools._w(17.11f), LayoutTools._h(12));
            // Each tap area is larger than its arrow image and surrounds it, giving a bigger touch
            // target than the arrow itself.
            LayoutTools.addChild(this, lArrowTapArea, LayoutTools._w(120), LayoutTools._h(53), LayoutTools._w(57.11f), LayoutTools._h(42));
            LayoutTools.addChild(this, rArrowTapArea, LayoutTools._w(198), LayoutTools._h(53), LayoutTools._w(57.11f), LayoutTools._h(42));

            LayoutTools.addChild(this, list, LayoutTools._w(0), LayoutTools._h(160), gb.screenWidth, gb.screenHeight - LayoutTools._h(137));
        }

        private void addListeners()
        {
            Core.addClick(lArrowTapArea, leftArrowClickHandelr);
            Core.addClick(rArrowTapArea, rightArrowClickHandelr);
            Core.addClick(closeArea, dismiss);
        }

        /// <summary>
        /// Runs on every Show, so each opening returns to the period held in ChartView.charViewId
        /// rather than the one last picked here; that value must be 0 to 2 to index chartViewText.
        /// </summary>
        private void initState()
        {
            this.Opacity = 0;
            viewId = ChartView.charViewId;
            chartViewLabel.Text = chartViewText[viewId];
            this.IsVisible = false;
        }

        /// <summary>
        /// The steps are ordered: loadData must finish before reloadItemSource reads data, and
        /// IsVisible is set only just before the fade, since Opacity is still 0.
        /// </summary>
        public async Task Show(int socialPlatform)
        {
            currentSocialPlatform = socialPlatform;
            initState();
            await Core.hideMenu(true);
            await loadData();
            await setSummaryViewAsync(currentSocialPlatform);
            reloadItemSource();
            this.IsVisible = true;
            await this.FadeTo(1, Animations.duration);
        }

        /// <summary>
        /// Example: platform 2 with viewId 1 selects token "[2]", then "dollar_values.list_weeks".
        /// A missing platform entry, a missing list or no data at all leaves the list empty.
        /// </summary>
        private void reloadItemSource()
        {
            if (data == null)
            {
                list.ItemsSource = null;
                return;
            }
            var item = data.SelectToken(string.Format("[{0}]", currentSocialPlatform)); // its an array so we need a index
            string[] arrays = { "list_days", "list_weeks", "list_months" };
            var viewList = item?.SelectToken(string.Format("dollar_values.{0}", arrays[viewId]));
            if (viewList != null)
            {
                try
                {
                    // A conversion failure clears the list rather than leaving the previous items.
                    var convertedList = viewList.ToObject<System.Collections.Generic.List<DataModels.SummaryData>>();
                    list.ItemsSource = convertedList;
                }
                catch (Exception)
                {
                    list.ItemsSource = null;
                }
            }
            else
            {
                list.ItemsSource = null;
            }
        }

        /// <summary>
        /// When the request reports no success, data keeps its earlier value, which is null before
        /// the first successful load and the last response afterwards.
        /// </summary>
        private async Task loadData()
        {
            var resp = await APIServices.getSummaryData(Storage.getSession().fp_user_id);
            if (resp.Item1.success)
            {
                this.data = resp.Item1.data;
            }
        }

        /// <summary>
        /// Wraps around at both ends: from 2 a step right goes to 0, and from 0 a step left goes to
        /// 2.
        /// </summary>
        void changeChartView(int dir)
        {
            if (dir > 0)
            {
                viewId++;
                if (viewId > 2) viewId = 0;
            }
            else
            {
                viewId--;
                if (viewId < 0) viewId = 2;
            }
            chartViewLabel.Text = chartViewText[viewId];
            this.chartViewLabel.Opacity = 0.5;
            // The fade is stopped and restarted from 0.5, so quick repeated taps flash the label
            // again each time instead of waiting on a running animation.
            this.chartViewLabel.AbortAnimation("FadeTo");
            this.chartViewLabel.FadeTo(1, 100);
        }

        private void leftArrowClickHandelr(object sender, EventArgs e)
        {
            changeChartView(-1);
            reloadItemSource();
        }
        private void rightArrowClickHandelr(object sender, EventArgs e)
        {
            changeChartView(1);
            reloadItemSource();
        }

        /// <summary>
        /// Nothing in the body is awaited, so the method finishes synchronously. The default case
        /// covers -1 and any other number and shows "Overview".
        /// </summary>
        public async Task setSummaryViewAsync(int social)
        {
            switch (social)
            {
                case 2://blue fb
                    header.StartColor = Color.FromHex("#3C5A99");
                    header.EndColor = Color.FromHex("#3C5A99");
                    this.title.Text = chartDisplayName[0];
                    break;
                case 3://pink instagram
                    header.StartColor = Color.FromHex("#E1306C");
                    header.EndColor = Color.FromHex("#E1306C");
                    this.title.Text = chartDisplayName[1];
                    break;
                case 1: //blue twitter
                    header.StartColor = Color.FromHex("#1DA1F2");
                    header.EndColor = Color.FromHex("#1DA1F2");
                    this.title.Text = chartDisplayName[2];
                    break;
                default: //footprint bg
                    header.StartColor = gb.mainColor;
                    header.EndColor = Color.FromHex("#3C5A99");
                    this.title.Text = "Overview";
                    break;
            }
        }

        /// <summary>
        /// The menu and the fade start together and both are awaited, so the view is only hidden
        /// once the fade has reached 0. The data and list are left in place until the next Show.
        /// </summary>
        public async void dismiss(object sender, EventArgs e)
        {
            Task taskMenu = Core.hideMenu(false);
            Task<bool> taskFade = this.FadeTo(0, Animations.duration);
            await taskMenu;
            await taskFade;
            this.IsVisible = false;
        }
    }
}
