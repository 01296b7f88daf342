/*
 * A collapsible menu anchored at the bottom of the screen. When collapsed, the whole layout is
 * shifted down by _h(578) while the menu button is shifted up by the same amount, so only the
 * button keeps its laid-out place. The backgrounds are scaled to 0 and the icons are transparent.
 * expand(true) removes the shift, grows the backgrounds, slides the purple disc and arrow up,
 * staggers the social icons upward, then fades in and enables the three navigation icons;
 * expand(false) reverses this. Each tap on the button or purple disc calls expand with toggleMenu,
 * which flips after every completed animation.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace footprint.Pages
{
    using static LayoutTools;

    public class MenuView : RelativeLayout
    {
        FootprintButton button;
        RBoxView bg;
        RBoxView smallBg;
        RBoxView bgPurple;
        public Image profile;
        public Image chart;
        public Image settings;
        public Image arrow;

        public Image fbChart;
        public Image inChart;
        public Image twChart;

        /// <summary>
        /// expanded records the last state reached; animInProgress blocks overlapping expand calls
        /// until one finishes.
        /// </summary>
        bool expanded;
        bool animInProgress;

        /// <summary>
        /// Start side of the growing background: 300 on iOS, otherwise 100.
        /// </summary>
        double bgInitialW = 100;
        /// <summary>
        /// Set in AddViews to screenHeight * 2.5 / bgInitialW, so the fully scaled background is
        /// 2.5 screen heights across. For a screen height of 800, that is 2000/300 ≈ 6.67 on iOS
        /// and 20 elsewhere.
        /// </summary>
        double bgFinalScale = 1;

        public MenuView()
        {
            createViews();
            AddViews();
            addListeners();
        }

        private void createViews()
        {
            // Added after the menu button, so it is drawn above it; InputTransparent lets taps
            // pass through to the button.
            bg = new RBoxView()
            {
                BackgroundColor = Color.FromHex("#6F86D6").MultiplyAlpha(0.7),
                BorderRadius = gb.screenHeight * 4,
                InputTransparent = true
            };

            if (Device.RuntimePlatform == Device.iOS)
            {
                bgInitialW = 300;
            }

            smallBg = new RBoxView()
            {
                BackgroundColor = Color.FromHex("FFFFFF"),
                BorderRadius = gb.screenHeight * 4
            };

            bgPurple = new RBoxView()
            {
                BackgroundColor = Color.FromHex("6F86D6"),
                BorderRadius = gb.screenHeight * 4
            };

            profile = new Image()
            {
                Source = "profile"
            };

            chart = new Image()
            {
                Source = "interests"
            };

            settings = new Image()
            {
                Source = "settings"
            };

            fbChart = new Image()
            {
                Source = "faceook"
            };

            inChart = new Image()
            {
                Source = "instagram"
            };

            twChart = new Image
            {
                Source = "twitter"
            };

            var buttonBg = new Image()
            {
                Source = "menu_icon",
                Aspect = Aspect.AspectFit
            };

            button = new FootprintButton(buttonBg, 25, 1);

            arrow = new Image()
            {
                Source = "arrowdown",
                InputTransparent = true
            };
        }

        private void AddViews()
        {
            this.addChild(button, _w(159), _h(578), _h(56), _h(56));

            // Centred horizontally using raw sizes rather than _w: with bgInitialW 100, x is half
            // the screen width minus 50.
            this.addChild(bg, gb.screenWidth / 2 - bgInitialW / 2, _h(578), bgInitialW, bgInitialW);

            this.addChild(smallBg, _w(47), _h(525), _w(283), _w(283));


            this.addChild(bgPurple, _w(140), _h(615), _w(95), _w(95));

            this.addChild(arrow, _w(173), _h(640), _w(30), _w(16));

            this.addChild(profile, _w(102), _h(590), _w(28), _w(29));

            this.addChild(chart, _w(173), _h(559), _w(31), _w(31));
            this.addChild(settings, _w(242), _h(590), _w(29), _w(29));

            // The social icons start near the button and are moved _h(100) upward by expand(true).
            this.addChild(fbChart, _w(85), _h(580), _w(55), _w(55));
            this.addChild(inChart, _w(241), _h(580), _w(55), _w(55));
            this.addChild(twChart, _w(163), _h(559), _w(55), _w(55));

            // The layout moves down by _h(578) and the button moves up by _h(578), so the button
            // nets to zero and stays put while the other children sit _h(578) lower.
            TranslationY = _h(578);
            button.TranslationY = -_h(578);

            bg.Scale = 0;
            bgFinalScale = gb.screenHeight * 2.5 / bgInitialW;
            smallBg.Scale = 0;

            // The purple disc and arrow start _h(43) lower and slide to 0 on expand.
            bgPurple.TranslationY = _h(43);
            arrow.TranslationY = _h(43);

            profile.Opacity = 0;
            chart.Opacity = 0;
            settings.Opacity = 0;

            fbChart.Opacity = 0;
            inChart.Opacity = 0;
            twChart.Opacity = 0;
        }

        private void addListeners()
        {
            button.tap.Tapped += menuTapAction;
            Core.addClick(bgPurple, menuTapAction);
        }

        public async Task expand(bool action)
        {

            // Returns when the menu is already in the requested state or an animation is running.
            // In that case toggleMenu is left unchanged.
            if (expanded == action | animInProgress)
                return;
            animInProgress = true;

            if (action)
            {
                // The layout shift is cleared first, so the children are in place before the
                // backgrounds start growing.
                this.TranslationY = 0;
                button.TranslationY = 0;


                Task bgTask = bg.ScaleTo(bgFinalScale, Animations.duration, Easing.CubicIn);
                var bgSmallTask = smallBg.ScaleTo(1, Animations.duration, Easing.CubicIn);
                Task bgPurpleTask = bgPurple.TranslateTo(0, 0, Animations.duration, Easing.CubicIn);
                Task arrowTask = arrow.TranslateTo(0, 0, Animations.duration, Easing.CubicIn);

                await bgTask;
                await bgSmallTask;
                await bgPurpleTask;
                await arrowTask;

                // These animations are not awaited. The 100 ms delays stagger the three icons,
                // adding 500 ms before the navigation icons fade in.
                fbChart.TranslateTo(0, _h(-100), Animations.duration * 2, Easing.SpringOut);
                await Task.Delay(100);
                fbChart.FadeTo(1, Animations.duration);
                await Task.Delay(100);
                twChart.TranslateTo(0, _h(-100), Animations.duration * 2, Easing.SpringOut);
                await Task.Delay(100);
                twChart.FadeTo(1, Animations.duration);
                await Task.Delay(100);
                inChart.TranslateTo(0, _h(-100), Animations.duration * 2, Easing.SpringOut);
                await Task.Delay(100);
                inChart.FadeTo(1, Animations.duration);


                var profileTask = profile.FadeTo(1, Animations.duration);
                await Task.Delay(100);
                var chartTask = chart.FadeTo(1, Animations.duration);
                await Task.Delay(100);
                var settingsTask = settings.FadeTo(1, Animations.duration);

                await profileTask;
                await chartTask;
                await settingsTask;

                // The icons accept taps only after all three navigation fades have finished.
                disableButtons(false);
            }
            else
            {
                // Taps are disabled at the start of the collapse, so they are ignored while it
                // runs.
                disableButtons(true);
                var settingsTask = settings.FadeTo(0, Animations.duration);
                await Task.Delay(50);
                var chartTask = chart.FadeTo(0, Animations.duration);
                await Task.Delay(50);
                var profileTask = profile.FadeTo(0, Animations.duration);

                await chartTask;
                await profileTask;
                await settingsTask;

                // Not awaited; the social icons fade and slide back alongside the background
                // shrink.
                fbChart.FadeTo(0, Animations.duration);
                fbChart.TranslateTo(0, 0, Animations.duration, Easing.CubicIn);

                twChart.FadeTo(0, Animations.duration);
                twChart.TranslateTo(0, 0, Animations.duration, Easing.CubicIn);

                inChart.FadeTo(0, Animations.duration);
                inChart.TranslateTo(0, 0, Animations.duration, Easing.CubicIn);


				var bgTask = bg.ScaleTo(0, Animations.duration, Easing.CubicIn);
                var bgSmallTask = smallBg.ScaleTo(0, Animations.duration, Easing.CubicIn);
                var bgPurpleTask = bgPurple.TranslateTo(0, _h(43), Animations.duration, Easing.CubicIn);
                var arrowTask = arrow.TranslateTo(0, _h(43), Animations.duration, Easing.CubicIn);

                await bgTask;
                await bgSmallTask;


                // The collapsed shift is restored once the backgrounds reach scale 0, while the
                // purple disc and arrow slides may still be running.
                this.TranslationY = _h(578);
                button.TranslationY = -_h(578);

                await bgPurpleTask;
                await arrowTask;

            }
            ForceLayout();
            button.ForceLayout();
            expanded = action;
            animInProgress = false;
            // Flipped only after a completed animation. After expand(true) the next tap collapses
            // the menu, and a direct expand(false) call sets it back to true.
            toggleMenu = !toggleMenu;
        }

        /// <summary>
        /// true makes all six icons ignore taps; false lets them receive taps again.
        /// </summary>
        public void disableButtons(bool input)
        {
            var buttons = new View[] { profile, chart, settings, fbChart, inChart, twChart };
            foreach (var b in buttons)
            {
                b.InputTransparent = input;
            }
        }

        /// <summary>
        /// Starts true, so the first tap expands the menu.
        /// </summary>
        public bool toggleMenu = true;

        async void menuTapAction(object sender, EventArgs e)
        {
            await expand(toggleMenu);
        }

        
    }

}
