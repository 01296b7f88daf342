/*
 * Builds a white full-size panel with a title, a close image and a label that steps through DAYS,
 * WEEKS and MONTHS from left and right arrow taps. The constructor creates the views, places them
 * at scaled positions, wires the taps and then hides the panel. show() resets the panel to hidden,
 * awaits Core.hideMenu(true), sets the label from the given index and fades in. dismiss() runs
 * Core.hideMenu(false) and the fade-out together, then hides the panel. charViewId is the shared
 * state: show() sets it, and the arrow handlers move it from there.
 */
using footprint;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using footprint;

namespace footprint.Pages
{
    public class ChartDetails : RelativeLayout
    {
        Label title;
        Label chartViewLabel;
        BoxView bg;
        /// <summary>
        /// Transparent boxes that catch the arrow taps. Each is 20 scaled units wider than its
        /// arrow image on both sides, and taller, so it gives a larger touch target.
        /// </summary>
        BoxView lArrowTapArea;
        BoxView rArrowTapArea;

        Image closeChart;
        Image lArrow;
        Image rArrow;

        /// <summary>
        /// Index into chartViewText, always kept within 0..2 by changeChartView and set by show().
        /// </summary>
        int charViewId;
        string[] chartViewText = { "DAYS", "WEEKS", "MONTHS" };

        public ChartDetails()
        {
            InputTransparent = false;
            createViews();
            addViews();
            addListeners();
            // initState runs last, so a new panel starts transparent and hidden until show() is
            // called.
            initState();
        }

        void createViews()
        {
            bg = new BoxView
            {
                BackgroundColor = Color.White
            };
            title = new Label
            {
                FontFamily = gb.boldFont,
                FontSize = LayoutTools._h(18),
                Text = "DATA SUMARY",
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("3B5A79")
            };
            chartViewLabel = new Label()
            {
                TextColor = Color.FromHex("#548EC7"),
                Text = " ",
                FontSize = LayoutTools._h(11),
                FontFamily = gb.boldFont
            };
            closeChart = new Image()
            {
                Source = "btnCloseDark"
            };
            lArrow = new Image
            {
                Source = "arrowleft"
            };

            rArrow = new Image
            {
                Source = "arrowright"
            };
            lArrowTapArea = new BoxView()
            {
                BackgroundColor = Color.Transparent
            };
            rArrowTapArea = new BoxView()
            {
                BackgroundColor = Color.Transparent
            };
        }
        void addViews()
        {
            //add views
            LayoutTools.addChildFitParent(this, bg);
            LayoutTools.addChild(this, title, LayoutTools._w(77), LayoutTools._h(28), LayoutTools._w(221), LayoutTools._h(43));
            LayoutTools.addChild(this, chartViewLabel, LayoutTools._w(141), LayoutTools._h(67), LayoutTools._w(95), LayoutTools._h(15));
            LayoutTools.addChild(this, closeChart, LayoutTools._w(19), LayoutTools._h(44), LayoutTools._w(13), LayoutTools._w(13));
            LayoutTools.addChild(this, lArrow, LayoutTools._w(140), LayoutTools._h(68), LayoutTools._w(17.11), LayoutTools._h(12));
            LayoutTools.addChild(this, rArrow, LayoutTools._w(218), LayoutTools._h(68), LayoutTools._w(17.11), LayoutTools._h(12));
            // The tap areas are added after the arrow images, so they sit above them in the layout
            // and receive the taps.
            LayoutTools.addChild(this, lArrowTapArea, LayoutTools._w(120), LayoutTools._h(53), LayoutTools._w(57.11), LayoutTools._h(42));
            LayoutTools.addChild(this, rArrowTapArea, LayoutTools._w(198), LayoutTools._h(53), LayoutTools._w(57.11), LayoutTools._h(42));
        }

        void addListeners()
        {
            //clickListener
            Core.addClick(closeChart, dismiss);
            Core.addClick(lArrowTapArea, leftArrowClickHandelr);
            Core.addClick(rArrowTapArea, rightArrowClickHandelr);
        }

        void leftArrowClickHandelr(Object sender, EventArgs e)
        {
            changeChartView(-1);
        }

        void rightArrowClickHandelr(Object sender, EventArgs e)
        {
            changeChartView(1);
        }

        /// <summary>
        /// Any dir above zero steps forward and anything else, zero included, steps back, wrapping
        /// at both ends. For example, index 2 with dir 1 becomes 0, and index 0 with dir -1 becomes
        /// 2.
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
            chartViewLabel.Text = chartViewText[charViewId];
            // The label drops to half opacity and fades back to full over 100 ms. Cancelling the
            // running FadeTo animation first lets quick repeated taps restart the fade from 0.5.
            chartViewLabel.Opacity = 0.5;
            chartViewLabel.AbortAnimation("FadeTo");
            chartViewLabel.FadeTo(1.0, 100);
        }
        void initState()
        {
            // Opacity 0 gives show() a transparent start for its fade-in, and IsVisible false
            // keeps the hidden panel out of view.
            Opacity = 0;
            IsVisible = false;
        }

        /// <summary>
        /// chartLabel must be 0, 1 or 2, or the array lookup throws. The arrows then continue from
        /// it.
        /// </summary>
        public async Task show(int chartLabel)
        {
            initState();
            await Core.hideMenu(true);
            // For example, show(1) shows WEEKS, and one right-arrow tap then shows MONTHS.
            chartViewLabel.Text = chartViewText[charViewId = chartLabel];
            IsVisible = true;
            await this.FadeTo(1, Animations.duration);
        }

        /// <summary>
        /// Both tasks are started before either is awaited, so the menu call and the fade run at
        /// the same time. IsVisible is cleared only after the fade has finished, so the fade-out
        /// stays visible.
        /// </summary>
        public async void dismiss(Object sender, EventArgs e)
        {
            Task taskMenu = Core.hideMenu(false);
            Task<bool>  taskFade = this.FadeTo(0, Animations.duration);
            await taskMenu;
            await taskFade;
            IsVisible = false;
        }
    }
}
