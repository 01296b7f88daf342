/*
 * Builds a three-page onboarding screen with several parts: a carousel of screenshots inside a
 * device frame, indicator icons with a moving ring, three dots, and per-page labels and icon
 * images placed from coordinate tables. The constructor creates every view first and then adds
 * them in a fixed order, so views added later draw above earlier ones. updateScrollEnd is handed
 * to the carousel as a callback; it reads the carousel's current index and uses it to drive
 * updateIndicators, sectionAnimationOut and sectionAnimationIn, which scale icon images and fade
 * the other views. The button on the last page runs dismissAction, which fades the whole view out,
 * detaches it and clears its state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace footprint.Pages
{
    using static LayoutTools;

    public class OnBoardView : RelativeLayout
    {
        /// <summary>
        /// Full-size background, filled between two colors.
        /// </summary>
        RBoxView bg;
        /// <summary>
        /// Page dots: the dot for the current carousel page is brought to full opacity and the
        /// others to 0.4.
        /// </summary>
        RBoxView dotOne, dotTwo, dotThree;

        CarouselView carousel;
        Image deviceFrame;
        BoxView frameBg;

        /// <summary>
        /// Transparent full-size view passed to the carousel; the views drawn over it are
        /// InputTransparent, so touches fall through to it, and updateScrollEnd toggles its
        /// InputTransparent to block swipes while animations run.
        /// </summary>
        BoxView swipeArea;

        View[] indicators;
        View activeIndicator;
        /// <summary>
        /// One {x, y} row per indicator icon, in the units given to `_w` and `_h`; the ring's
        /// position is derived from the same rows.
        /// </summary>
        double[,] pos;
        double[,] activePos;

        Label section1MainText, section2MainText, section3MainText, section1Sub, section2Sub, section3Sub;
        FootprintButton dismissButton;

        RelativeLayout container;

        /// <summary>
        /// sectionsViews[i] holds the views of page i, and sectionsViewsPos[i][j] holds {x, y,
        /// width, height} for sectionsViews[i][j], so both lists must keep the same lengths and
        /// order.
        /// </summary>
        List<List<View>> sectionsViews;
        List<List<double[]>> sectionsViewsPos;
        /// <summary>
        /// Stays -1 until createSections sets it to the screenshot count (3), and becomes 0 in
        /// dismissAction; the animation methods reject any index not below it, so they do nothing
        /// outside that window.
        /// </summary>
        int totalSections = -1;

        /// <summary>
        /// Page whose section views were last animated in; -1 means none yet, so the first callback
        /// animates even for page 0.
        /// </summary>
        int storedIndex = -1;
        int roundness = 5;

        public OnBoardView()
        {
            // createViews must run before addViews, because addViews only places views that
            // already exist.
            createViews();
            addViews();
        }

        void createViews()
        {
            swipeArea = new BoxView { BackgroundColor = Color.Transparent };

            bg = new RBoxView { StartColor = gb.secondaryColor, EndColor = gb.mainColor };
            container = new RelativeLayout() { IsClippedToBounds = true, InputTransparent = true };

            // The carousel itself ignores touches and is given swipeArea, which receives them
            // instead.
            carousel = new CarouselView(_w(120), _h(212), _w(10), _w(120), updateScrollEnd, swipeArea)
            {
                InputTransparent = true
            };

            // Must follow the carousel's construction, since createSections calls
            // carousel.addElements.
            createSections();

            deviceFrame = new Image { Aspect = Aspect.AspectFit, InputTransparent = true, Source = "device_frame" };
            frameBg = new BoxView { BackgroundColor = Color.FromHex("19B5FF"), InputTransparent = true };

            // Dots start with the first page selected: dotOne opaque, the other two at 0.4.
            dotOne = new RBoxView { BackgroundColor = Color.White, BorderRadius = roundness };
            dotTwo = new RBoxView { BackgroundColor = Color.White, BorderRadius = roundness, Opacity = 0.4 };
            dotThree = new RBoxView { BackgroundColor = Color.White, BorderRadius = roundness, Opacity = 0.4 };
        }

        void addViews()
        {
            // Add order sets stacking order: background and swipe area at the bottom, then the
            // frame backing, screenshots, frame, dots, indicators and section views on top.
            addChildFitParent(this, bg, 0, 0, 1, 1);
            addChildFitParent(this, swipeArea, 0, 0, 1, 1);

            // 134 + 124 = 258 = 138 + 120 and 161 + 216 = 377 = 165 + 212, so this blue backing
            // reaches 4 units past the container on the left and top only.
            addChild(this, frameBg, _w(134), _h(161), _w(124), _h(216));
            addChild(container, carousel, 0, 0, _w(120), _h(212));
            // The container is IsClippedToBounds and has the carousel's own size, so the carousel
            // is only visible within this rectangle.
            addChild(this, container, _w(138), _h(165), _w(120), _h(212));
            // Added after the container so the frame image overlays the screenshots.
            addChild(this, deviceFrame, _w(128.9), _h(157.1), _w(140.8), _h(263));

            // Dots are 10 wide and 15 apart: x = 170, 185, 200.
            addChild(this, dotOne, _w(170), _h(600), _w(10), _h(8));
            addChild(this, dotTwo, _w(185), _h(600), _w(10), _h(8));
            addChild(this, dotThree, _w(200), _h(600), _w(10), _h(8));

            addIndicator();
            addSectionViews();
        }

        public void createSections()
        {
            // Three screenshots; their count becomes totalSections, so the pages, the three
            // indicators and the three section lists must stay in step.
            List<View> testViews = new List<View>()
            {
                new Image{Source = "screen_bg1"}, new Image{Source = "screen_bg2"}, new Image{Source = "screen_bg3"}
            };

            foreach (Image img in testViews)
            {
                img.Aspect = Aspect.AspectFit;
            }

            totalSections = testViews.Count;

            carousel.addElements(testViews);

            section1MainText = new Label { FontFamily = gb.boldFont, FontSize = _h(30), Text = "SOCIAL MEDIA" };
            section1Sub = new Label
            {
                FontFamily = gb.regularFont,
                FontSize = _h(11),
                Text = "Who you know matters"
            };

            section2MainText = new Label { FontFamily = gb.boldFont, FontSize = _h(30), Text = "STATISTICS" };
            section2Sub = new Label
            {
                FontFamily = gb.regularFont,
                FontSize = _h(11),
                Text = "We'll calculate your social score and show \nyou your attained level"
            };

            section3MainText = new Label { FontFamily = gb.boldFont, FontSize = _h(30), Text = "INTERACTION" };
            section3Sub = new Label
            {
                FontFamily = gb.regularFont,
                FontSize = _h(11),
                Text = "The more social you are the higher the score. \nWhat are you waiting for?"
            };

            Label buttonLabel = new Label
            {
                Text = "GO",
                FontFamily = gb.mediumFont,
            };

            dismissButton = new FootprintButton(buttonLabel);
            // Tapping the button on the last page runs dismissAction.
            dismissButton.tap.Tapped += dismissAction;

            // Animation pieces

            int imgCount = 1, imgCount2 = 1, imgCount3 = 1;

            // The counters use postfix increments, so page 1 loads screen1_icon1 to screen1_icon7,
            // page 2 loads screen2_icon1 to screen2_icon6, and page 3 loads screen3_icon1 to
            // screen3_icon5 followed by extra copies of icon4 and icon5.
            sectionsViews = new List<List<View>>()
            {
                new List<View>
                {
                    // Per page: 2 labels + 7 images = 9 views, 2 + 6 = 8, and 3 (with the button)
                    // + 5 + 6 = 14; the position lists below have 9, 8 and 14 rows to match.
                    section1MainText, section1Sub,
                    new Image { Source = "screen1_icon" + imgCount++}, new Image { Source = "screen1_icon" + imgCount++}, new Image { Source = "screen1_icon" + imgCount++},
                    new Image { Source = "screen1_icon" + imgCount++}, new Image { Source = "screen1_icon" + imgCount++}, new Image { Source = "screen1_icon" + imgCount++},
                    new Image { Source = "screen1_icon" + imgCount++}
                },
                new List<View>
                {
                    section2MainText, section2Sub,
                    new Image { Source = "screen2_icon" + imgCount2++}, new Image { Source = "screen2_icon" + imgCount2++}, new Image { Source = "screen2_icon" + imgCount2++, AnchorX = 1, AnchorY = 1},
                    new Image { Source = "screen2_icon" + imgCount2++}, new Image { Source = "screen2_icon" + imgCount2++}, new Image { Source = "screen2_icon" + imgCount2++}
                },
                new List<View>
                {
                    section3MainText, section3Sub, dismissButton,
                    new Image { Source = "screen3_icon" + imgCount3++}, new Image { Source = "screen3_icon" + imgCount3++}, new Image { Source = "screen3_icon" + imgCount3++},
                    new Image { Source = "screen3_icon" + imgCount3++}, new Image { Source = "screen3_icon" + imgCount3++},

                    new Image { Source = "screen3_icon4" },
                    new Image { Source = "screen3_icon4" },
                    new Image { Source = "screen3_icon4" },
                    new Image { Source = "screen3_icon4" },
                    new Image { Source = "screen3_icon5" },
                    new Image { Source = "screen3_icon5" }
                }
            };

            // Each row is {x, y, width, height} for the view at the same index; page 3's label
            // rows are 310 wide instead of 283.
            sectionsViewsPos = new List<List<double[]>>()
            {
                new List<double[]>
                {
                    new double[]{47,455,283, 43}, new double[]{47, 510, 283, 34},
                    new double[]{107,171,37,37}, new double[]{66,227,27,27},
                    new double[]{82,281,38,38}, new double[]{104,351,62,62},
                    new double[]{239,322,48,48}, new double[]{233,188,47,45},
                    new double[]{284,254,35,35}
                },
                new List<double[]>
                {
                    new double[]{47,455,283, 43}, new double[]{47, 510, 283, 34},
                    new double[]{110,160,38,38}, new double[]{244,194,36,36},
                    new double[]{54,200,126,126}, new double[]{274,260,35,35},
                    new double[]{241,294,60,60}, new double[]{111,323,45,45}
                },
                new List<double[]>
                {
                    new double[]{47,455,310, 43}, new double[]{47, 510, 310, 34},
                    new double[]{160,578,56,56}, new double[]{107,139,61,47},
                    new double[]{122,247,46,36}, new double[]{289,263,25,23},
                    new double[]{267,183,24,24}, new double[]{258,211,17,15},
                    new double[]{238,207,15,15}, new double[]{268,228,15,15},
                    new double[]{271,252,16,16}, new double[]{256,262,10,10},
                    new double[]{250,238,12,12}, new double[]{265,248,7,7}
                }
            };

            // Every section view starts hidden, images at Scale 0 and other views at Opacity 0;
            // the animation methods test these values to skip views that are already hidden.
            foreach(List<View> views in sectionsViews)
            {
                foreach(View view in views)
                {
                    if (view is Image)
                    {
                        view.Scale = 0;
                        view.InputTransparent = true;
                    }
                    else
                    {
                        view.Opacity = 0;
                        view.InputTransparent = true;
                    }
                }
            }
        }

        void addSectionViews()
        {
            for (int i = 0; i < sectionsViews.Count; i++)
            {
                for (int j = 0; j < sectionsViews[i].Count; j++)
                {
                    // The button's height goes through `_w` like its width, while every other
                    // view's height uses `_h`.
                    if(sectionsViews[i][j] is FootprintButton)
                    {
                        addChild(this, sectionsViews[i][j], _w(sectionsViewsPos[i][j][0]), _h(sectionsViewsPos[i][j][1]), _w(sectionsViewsPos[i][j][2]), _w(sectionsViewsPos[i][j][3]));
                    }
                    else
                    {
                        addChild(this, sectionsViews[i][j], _w(sectionsViewsPos[i][j][0]), _h(sectionsViewsPos[i][j][1]), _w(sectionsViewsPos[i][j][2]), _h(sectionsViewsPos[i][j][3]));
                    }
                    
                }
            }
        }

        public void movecorusell()
        {
        }

        public void addIndicator()
        {
            indicators = new View[]{
                new Image{Source = "section_icon1" },
                new Image{Source = "section_icon2" },
                new Image{Source = "section_icon3" }
            };

            // Outlined ring drawn around the indicator of the current page.
            activeIndicator = new RBoxView
            {
                BorderRadius = gb.screenWidth,
                BackgroundColor = Color.Transparent,
                StrokeThickness = 1,
                StrokeColor = Color.White
            };

            // Both sides use `_w`, so the indicator icons are square.
            double w = _w(24);
            double h = _w(24);

            pos = new double[,] { { 142, 88 }, { 176, 88 }, { 211, 88 } };

            for (int i = 0; i < indicators.Length; i++)
            {
                indicators[i].InputTransparent = true;
                ((Image)indicators[i]).Aspect = Aspect.AspectFit;
                addChild(this, indicators[i], _w(pos[i, 0]), _h(pos[i, 1]), w, h);
            }

            activeIndicator.InputTransparent = true;
            // The ring is added at the origin and placed only through translation, so
            // updateIndicators can move it with TranslateTo.
            addChild(this, activeIndicator, 0, 0, _w(32), _w(32));
            // The ring is 32 wide and an icon is 24, so shifting by 4 centres it: for page 0,
            // TranslationX = _w(142 - 4) = _w(138).
            activeIndicator.TranslationX = _w(pos[0, 0] - 4);
            // The vertical offset is subtracted as _w(4) because the ring's size is also scaled
            // with `_w`.
            activeIndicator.TranslationY = _h(pos[0, 1]) - _w(4);
        }

        /// <summary>
        /// Starts the fade and ring animations without awaiting them.
        /// </summary>
        async Task updateIndicators(int index)
        {
            // `|` evaluates both sides; any index below 0 or not below totalSections returns at
            // once.
            if (index < 0 | index >= totalSections)
                return;

            for (int i = 0; i < indicators.Length; i++)
            {
                // Aborting first lets the new fade replace one still running from an earlier page
                // change.
                indicators[i].AbortAnimation("FadeTo");

                if (i == index)
                    indicators[i].FadeTo(1, Animations.duration);
                else
                    indicators[i].FadeTo(.7, Animations.duration);
            }

            activeIndicator.AbortAnimation("TranslateTo");
            // Uses the same 4-unit offset as addIndicator.
            activeIndicator.TranslateTo(_w(pos[index, 0] - 4), _h(pos[index, 1]) - _w(4), Animations.duration, Easing.CubicOut);


        }

        /// <summary>
        /// Hides the visible views of every page except index, all in parallel, and completes only
        /// when all of them have finished.
        /// </summary>
        async Task sectionAnimationOut(int index)
        {
            if (index < 0 | index >= totalSections)
                return;

            List<Task> tasks = new List<Task>();
            // Each image waits a random 0–299 ms before scaling, so the icons leave in a staggered
            // order.
            Random rand = new Random();

            for (int i = 0; i < totalSections; i++)
            {
                if (i != index)
                {
                    foreach (View view in sectionsViews[i])
                    {
                        // Views already at Opacity 0 or Scale 0 are skipped.
                        if (view.Opacity == 0 | view.Scale == 0)
                            continue;

                        if (view is Image)
                        {
                            // ContinueWith with FromCurrentSynchronizationContext runs the scale
                            // on the captured context, and Unwrap yields a task that completes
                            // when ScaleTo finishes rather than when the lambda returns.
                            tasks.Add(Task.Delay(rand.Next(0, 300))
                            .ContinueWith(async (task) =>
                            {
                                view.AbortAnimation("ScaleTo");
                                await view.ScaleTo(0, Animations.duration, Easing.CubicOut);
                            }, TaskScheduler.FromCurrentSynchronizationContext()).Unwrap());
                        }
                        else
                        {
                            view.AbortAnimation("FadeTo");
                            // Input is turned off before the fade, so a fading button stops taking
                            // taps straight away.
                            view.InputTransparent = true;
                            tasks.Add(view.FadeTo(0, Animations.duration));
                        }
                    }
                }
            }

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Reveals page index with staggered scale-ins and fades, then hides any views of other
        /// pages that are still visible, then updates the dots.
        /// </summary>
        async Task sectionAnimationIn(int index)
        {
            if (index < 0 | index >= totalSections)
                return;

            List<Task> tasks = new List<Task>();
            Random rand = new Random();

            foreach (View view in sectionsViews[index])
            {
                if (view is Image)
                {
                    tasks.Add(Task.Delay(rand.Next(0, 300))
                    .ContinueWith(async (task) => 
                    {
                        view.AbortAnimation("ScaleTo");
                        await view.ScaleTo(1, Animations.duration, Easing.CubicIn);
                    }, TaskScheduler.FromCurrentSynchronizationContext()).Unwrap());
                }
                else
                {
                    view.AbortAnimation("FadeTo");
                    if (view is FootprintButton)
                    {
                        // Only the button gets its input back, so it can take taps only once its
                        // own page is shown.
                        view.InputTransparent = false;
                    }
                    tasks.Add(view.FadeTo(1, Animations.duration));
                }
            }

            await Task.WhenAll(tasks);

            for (int i = 0; i < totalSections; i++)
            {
                if (i != index)
                {
                    foreach (View view in sectionsViews[i])
                    {
                        // A second pass catches other-page views that are still visible; images
                        // here are awaited one at a time at half duration.
                        if (view.Opacity == 0 | view.Scale == 0)
                            continue;

                        if (view is Image)
                        {
                            view.AbortAnimation("ScaleTo");
                            await view.ScaleTo(0, Animations.duration / 2, Easing.CubicOut);
                        }
                        else
                        {
                            view.AbortAnimation("FadeTo");
                            view.InputTransparent = true;
                            tasks.Add(view.FadeTo(0, Animations.duration / 2));
                        }
                    }
                }
            }

            await Task.WhenAll(tasks);

            // The dots follow the carousel's current index, read again here after the awaits.
            switch (carousel._indexElement)
            {
                case 0:
                    dotOne.FadeTo(1, Animations.duration, Easing.SinInOut);
                    dotTwo.FadeTo(.4, Animations.duration, Easing.SinInOut);
                    dotThree.Opacity = 0.4;
                    break;

                case 1:
                    dotOne.FadeTo(.4, Animations.duration, Easing.SinInOut);
                    // On page 1, dotThree starts fading only after dotTwo's fade completes.
                    await dotTwo.FadeTo(1, Animations.duration, Easing.SinInOut);
                    dotThree.FadeTo(0.4, Animations.duration, Easing.SinInOut);
                    break;

                case 2:
                    dotOne.Opacity = 0.4; dotTwo.FadeTo(0.4, Animations.duration, Easing.SinInOut);
                    dotThree.Opacity = 1;
                    break;
            }
        }

        /// <summary>
        /// Passed to the carousel constructor; runs the page-change animations only when the index
        /// differs from storedIndex.
        /// </summary>
        public async void updateScrollEnd()
        {
            /* Disable the swipe action and restore it after the animation has
             * ended
             */


            swipeArea.InputTransparent = true;

            int newIndex = carousel._indexElement;
            if (storedIndex != newIndex)
            {
                // Started before the section animations so the indicator moves alongside them.
                Task indicatorTask = updateIndicators(newIndex);

                await sectionAnimationOut(newIndex);
                // Out runs before in, so the old page's views start hiding before the new ones
                // appear.
                await sectionAnimationIn(newIndex);

                await indicatorTask;

                // Updated only after the animations have been awaited, so a call made while they
                // run still sees the old storedIndex.
                storedIndex = newIndex;
            }

            // Swipes stay blocked for a further 100 ms after the animations end.
            await Task.Delay(100);
            swipeArea.InputTransparent = false;
        }

        async void dismissAction(object sender, EventArgs e)
        {
            // Blocks all touches while the view fades out over twice the usual duration.
            InputTransparent = true;
            await this.FadeTo(0, Animations.duration * 2);
            // Detaches only when the parent is a RelativeLayout.
            if (Parent is RelativeLayout)
                ((RelativeLayout)Parent).Children.Remove(this);

            // Clears children, section lists and carousel content after the fade.
            Children.Clear();
            sectionsViews.Clear();
            carousel.Children.Clear();
            carousel = null;

            // With totalSections at 0, every later call to the animation methods returns at once.
            totalSections = 0;
        }
    }
}
