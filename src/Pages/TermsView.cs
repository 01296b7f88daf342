/*
 * A full-screen panel with three tabs (Terms, Privacy, App version) plus logout, feedback and
 * visit-site links, laid over a background box. The constructor builds the views, places them,
 * then wires taps. hide resets every animated view to its start state and clears activeTab. inAnim
 * fills the texts, fades the chrome in, pops the tab labels in one by one and then opens tab 0
 * through changeTab, while outAnim reverses this. changeTab slides the highlight and fades the old
 * tab out together, then fades the new tab in; changingTab and activeTab guard against overlapping
 * or repeated switches.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;

namespace footprint.Pages
{
    public class TermsView : RelativeLayout, AnimInOut
    {
        public Label logOutLabel, feedbackLabel, visitLabel;
        /// <summary>
        /// Tab labels in the order Terms, Privacy, App version. An index into this array is the tab
        /// index used by changeTab, hideCurrentTab and moveActiveBg.
        /// </summary>
        Label[] tabsLabels;

        public Image close;
        public Image footprintLogo, deviceIco;
        public BoxView line, lineHorizontal, closeTapArea;
        RBoxView bg;
        RBoxView selectedTabBg;

        ScrollView scroll;
        MyLabel termsText, privacyText;
        Label versionLabel;
        MyWebView transparentTermsWeb, transparentPrivacyWeb;
        /// <summary>
        /// logoutInProgress blocks a second logout prompt while one is open; changingTab drops tab
        /// taps while a switch is still animating.
        /// </summary>
        bool logoutInProgress, changingTab;
        /// <summary>
        /// -1 means no tab is shown. hideCurrentTab does nothing for it, and changeTab treats any
        /// real index as a change.
        /// </summary>
        int activeTab = -1;

        /// <summary>
        /// Each web view loads its source when created and is reloaded every time its tab opens.
        /// </summary>
        string privacyUrl = "https://app.vendor.example/policies/privacy-policy.php";
        string termsUrl = "https://app.vendor.example/policies/subscription-agreement.html";

        public TermsView()
        {
            
            // The order matters: addViews places what createViews built, and addListeners indexes
            // tabsLabels, which stays null until createViews runs.
            createViews();
            addViews();
            addListeners();
            
        }

        private void addListeners()
        {
            // Each lambda passes its own literal index. The Task that changeTab returns is not
            // awaited here.
            Core.addClick(tabsLabels[0], () => {  changeTab(0);  });
            Core.addClick(tabsLabels[1], () => {  changeTab(1);  });
            Core.addClick(tabsLabels[2], () => {   changeTab(2);  });

            Core.addClick(logOutLabel, logoutHandler);
            Core.addClick(visitLabel, visitPage);
            Core.addClick(feedbackLabel, sendFeedback);
        }

        private void sendFeedback(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("mailto:support@vendor.example"));
        }

        private void visitPage(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://vendor.example/"));
        }

        /// <summary>
        /// async void because it is an event handler. The flag is set before the first await, so a
        /// second tap while the alert is open returns at once; it is cleared after either answer.
        /// </summary>
        async void logoutHandler(object sender, EventArgs e)
        {

            if (logoutInProgress) return;
            logoutInProgress = true;

            var answer = await Application.Current.MainPage.DisplayAlert("Logout", "Do you want to logout?", "Logout", "Cancel");
            if (answer)
            {
                await Core.logOut();
            }

            logoutInProgress = false;

        }

        void createViews()
        {

            bg = new RBoxView
            {
                StartColor = gb.secondaryColor,
                EndColor = gb.mainColor,
            };

            logOutLabel = new Label
            {
                FontFamily = gb.semiBoldFont,
                FontSize = LayoutTools._h(10),
                Text = "LOGOUT"
            };
            feedbackLabel = new Label
            {
                FontFamily = gb.regularFont,
                FontSize = LayoutTools._h(10),
                HorizontalTextAlignment = TextAlignment.Start,
                Text = "FEEDBACK"
            };
            visitLabel = new Label
            {
                FontFamily = gb.regularFont,
                FontSize = LayoutTools._h(10),
                Text = "VISIT SITE"
            };

            // The arrow is turned 180 degrees. It and its larger transparent tap area both start
            // hidden.
            close = new Image { Source = "next_arrow", IsVisible = false };
            close.Rotation = 180;
            closeTapArea = new BoxView { BackgroundColor = Color.Transparent, IsVisible = false };

            selectedTabBg = new RBoxView { BackgroundColor = Color.White, BorderRadius = gb.screenHeight };

            tabsLabels = new Label[] {  new Label{ FontFamily = gb.regularFont, FontSize = LayoutTools._h(11),  Text = "Terms" } ,
                                        new Label{ FontFamily = gb.regularFont, FontSize = LayoutTools._h(11),  Text = "Privacy"} ,
                                        new Label{ FontFamily = gb.regularFont, FontSize = LayoutTools._h(11), Text = "App version" }
                                    };

            line = new BoxView { BackgroundColor = Color.White.MultiplyAlpha(0.3) };
            lineHorizontal = new BoxView { BackgroundColor = Color.White.MultiplyAlpha(0.3) };

            scroll = new ScrollView { BackgroundColor = Color.Transparent };
            termsText = new MyLabel
            {
                FontFamily = gb.regularFont,
                TextColor = Color.White,
                FontSize = LayoutTools._h(12),
                Text = "",
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                LineHeight = 2
            };
            privacyText = new MyLabel
            {
                FontFamily = gb.regularFont,
                TextColor = Color.White,
                FontSize = LayoutTools._h(12),
                Text = "",
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                LineHeight = 2
            };
            // Source is set from the URL strings right away; changeTab calls Reload before each
            // showing.
            transparentTermsWeb = new MyWebView { Source = termsUrl };
            transparentPrivacyWeb = new MyWebView { Source = privacyUrl };

            footprintLogo = new Image { Source = "footprint_logo" };
            deviceIco = new Image { Source = "cell_phone" };
            versionLabel = new Label { FontFamily = gb.mediumFont, FontSize = LayoutTools._h(12), Text = "" };
        }
        void addViews()
        {
            // Children added later draw on top, so bg goes first and lies beneath everything else.
            LayoutTools.addChildFitParent(this, bg);
            LayoutTools.addChild(this, close, LayoutTools._w(25), LayoutTools._h(49), LayoutTools._w(17), LayoutTools._h(17));
            LayoutTools.addChild(this, closeTapArea, LayoutTools._w(15), LayoutTools._h(39), LayoutTools._w(37), LayoutTools._h(37));

            LayoutTools.addChild(this, logOutLabel, LayoutTools._w(276), LayoutTools._h(46), LayoutTools._w(76), LayoutTools._h(22));

            LayoutTools.addChild(this, feedbackLabel, LayoutTools._w(26), LayoutTools._h(42), LayoutTools._w(100), LayoutTools._h(32));
            LayoutTools.addChild(this, visitLabel, LayoutTools._w(140), LayoutTools._h(42), LayoutTools._w(90), LayoutTools._h(32));
            
            // The highlight is added before the tab labels so it sits behind their text.
            // moveActiveBg translates it from this laid-out position.
            LayoutTools.addChild(this, selectedTabBg, LayoutTools._w(38), LayoutTools._h(105), LayoutTools._w(87), LayoutTools._h(24));
            LayoutTools.addChild(this, tabsLabels[0], LayoutTools._w(47), LayoutTools._h(105), LayoutTools._w(70), LayoutTools._h(24));
            LayoutTools.addChild(this, tabsLabels[1], LayoutTools._w(152), LayoutTools._h(105), LayoutTools._w(70), LayoutTools._h(24));
            LayoutTools.addChild(this, tabsLabels[2], LayoutTools._w(244), LayoutTools._h(105), LayoutTools._w(100), LayoutTools._h(24));

            // line sits at the same y, 143, where both web views begin, so it marks the top edge
            // of the content area.
            LayoutTools.addChild(this, line, 0, LayoutTools._h(143), gb.screenWidth, 1);
            LayoutTools.addChild(this, lineHorizontal, 0, LayoutTools._h(90), gb.screenWidth, 1);

            // Both web views share one frame, from y 143 down to HeightRef, because their height
            // is HeightRef minus the same 143. Only one is visible at a time.
            LayoutTools.addChild(this, transparentTermsWeb, LayoutTools._w(0), LayoutTools._h(143), LayoutTools._w(LayoutTools.widthRef), LayoutTools._h(LayoutTools.HeightRef - 143));
            LayoutTools.addChild(this, transparentPrivacyWeb, LayoutTools._w(0), LayoutTools._h(143), LayoutTools._w(LayoutTools.widthRef), LayoutTools._h(LayoutTools.HeightRef - 143));

            // The logo, device icon and version label together form the App version tab, shown
            // only when tab 2 is active.
            LayoutTools.addChild(this, footprintLogo, LayoutTools._w(64), LayoutTools._h(252), LayoutTools._w(249), LayoutTools._h(96));
            LayoutTools.addChild(this, deviceIco, LayoutTools._w(170), LayoutTools._h(406), LayoutTools._w(38), LayoutTools._h(97));
            LayoutTools.addChild(this, versionLabel, LayoutTools._w(78), LayoutTools._h(499), LayoutTools._w(221), LayoutTools._h(21));
        }

        /// <summary>
        /// Resets views to the states inAnim animates from: tab content hidden at opacity 0, tab
        /// labels and highlight at scale 0, and close, logOutLabel and bg at opacity 0 but still
        /// IsVisible.
        /// </summary>
        public void hide()
        {
            scroll.IsVisible = false;
            scroll.Opacity = 0;

            transparentTermsWeb.IsVisible = false;
            transparentTermsWeb.Opacity = 0;
            transparentPrivacyWeb.IsVisible = false;
            transparentPrivacyWeb.Opacity = 0;

            foreach (View v in new View[] { footprintLogo, deviceIco, versionLabel })
            {
                v.Opacity = 0;
                v.IsVisible = false;
            }

            foreach (Label l in tabsLabels)
            {
                l.Scale = 0;
            }
            selectedTabBg.Scale = 0;

            foreach (View v in new View[] { close, logOutLabel, bg })
            {
                v.Opacity = 0;
            }

            // Without this reset, inAnim's changeTab(0) would return early if tab 0 had been the
            // last one shown.
            activeTab = -1;
        }

        /// <summary>
        /// Returns without change while another switch runs, for an index at or past the tab count,
        /// or for the tab already shown. These returns come before changingTab is set, so they
        /// never leave it set.
        /// </summary>
        public async Task changeTab(int index)
        {
            if(changingTab)
            {
                return;
            }

            if (index >= tabsLabels.Length)
                return;

            if (activeTab == index)
            {
                return;
            }

            changingTab = true;

            // Both tasks start before either is awaited, so the highlight slides while the old tab
            // fades. The new content appears only after both finish; for example, from tab 0 to
            // tab 1 the terms view fades out as the highlight moves to offset 105.
            Task taskMove = moveActiveBg(index);
            Task taskHide = hideCurrentTab();

            await taskMove;
            await taskHide;

            switch (index)
            {
                case 0:
                    // IsVisible must be set before FadeTo, because hide and hideCurrentTab leave
                    // the views invisible at opacity 0.
                    transparentTermsWeb.Reload();
                    transparentTermsWeb.IsVisible = true;
                    await transparentTermsWeb.FadeTo(1, Animations.duration);

                    break;

                case 1:
                    transparentPrivacyWeb.Reload();
                    ForceLayout();
                    transparentPrivacyWeb.IsVisible = true;
                    await transparentPrivacyWeb.FadeTo(1, Animations.duration);
                    break;

                case 2:
                    // All three App version views are made visible first and then fade in
                    // together.
                    View[] views = new View[] { footprintLogo, deviceIco, versionLabel };
                    List<Task> tasks = new List<Task>();
                    foreach (View v in views)
                    {
                        v.IsVisible = true;
                        tasks.Add(v.FadeTo(1, Animations.duration));
                    }
                    await Task.WhenAll(tasks);
                    break;
            }
            // Both fields change only after the new content has faded in, so taps during the
            // animation are dropped rather than queued.
            activeTab = index;
            changingTab = false;
        }

        /// <summary>
        /// Fades out whatever activeTab shows and does nothing for -1. The web views fade over
        /// Animations.duration and the App version views over a fixed 100 ms. IsVisible goes false
        /// only after the fade completes, so the fade itself can be seen.
        /// </summary>
        async Task hideCurrentTab()
        {
            switch (activeTab)
            {
                case 0:
                    await transparentTermsWeb.FadeTo(0, Animations.duration);
                    transparentTermsWeb.IsVisible = false;

                    break;

                case 1:
                    await transparentPrivacyWeb.FadeTo(0, Animations.duration);
                    transparentPrivacyWeb.IsVisible = false;
                    
                    break;

                case 2:
                    View[] views = new View[] { footprintLogo, deviceIco, versionLabel};
                    List<Task> tasks = new List<Task>();
                    foreach (View v in views)
                    {
                        tasks.Add(v.FadeTo(0, 100));
                    }
                    await Task.WhenAll(tasks);
                    foreach (View v in views)
                    {
                        v.IsVisible = false;
                    }
                    break;
            }
        }

        async Task moveActiveBg(int index)
        {
            // TranslateTo offsets from the highlight's laid-out position, so tab 0 (offset 0)
            // returns it to where addViews placed it, and 105 and 212 move it under the Privacy
            // and App version labels.
            int pos = 0;
            switch (index)
            {
                case 0:
                    pos = 0;
                    break;
                case 1:
                    pos = 105;
                    break;
                case 2:
                    pos = 212;
                    break;
            }

            // Every label is reset to white first, so only the chosen tab keeps the highlight
            // colour.
            foreach(var l in tabsLabels)
            {
                l.TextColor = Color.White;
            }
            tabsLabels[index].TextColor = Color.FromHex("#3DAAE4");

            await selectedTabBg.TranslateTo(LayoutTools._w(pos), 0, Animations.duration, Easing.CubicOut);

        }

        /// <summary>
        /// Waits 100 ms, then fills both text labels and sets the version label to "Version " plus
        /// bundleVersion from the IUtilities service.
        /// </summary>
        async Task getTermsText()
        {
            await Task.Delay(100);
            termsText.Text = "Terms text\n Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum.\n\n";
            privacyText.Text = "Privacy text text\n Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum.\n\n";

            // Each line appends a label's text to itself, so after two rounds each label holds
            // four copies of its text.
            termsText.Text += termsText.Text;
            privacyText.Text += privacyText.Text;
            termsText.Text += termsText.Text;
            privacyText.Text += privacyText.Text;

            versionLabel.Text = "Version " + DependencyService.Get<IUtilities>().bundleVersion();
        }

        /// <summary>
        /// Runs in order: fill texts, fade close, logOutLabel and bg in together, scale up the
        /// labels and the highlight, then open tab 0. Because hide sets activeTab to -1, the
        /// changeTab(0) call is not skipped.
        /// </summary>
        public async Task inAnim(bool reload = true)
        {
            await getTermsText();

            List<Task> tasks = new List<Task>();
            foreach (var v in new View[] { close, logOutLabel, bg })
            {
                tasks.Add(v.FadeTo(1, Animations.duration));
            }
            await Task.WhenAll(tasks);
            tasks.Clear();

            // Each scale-up starts without being awaited, and the 100 ms delay staggers the
            // starts. The list is awaited as a whole once the highlight's task is added.
            foreach (var l in tabsLabels)
            {
                tasks.Add(l.ScaleTo(1, Animations.duration));
                await Task.Delay(100);
            }
            tasks.Add(selectedTabBg.ScaleTo(1, Animations.duration));
            await Task.WhenAll(tasks);
            tasks.Clear();

            await changeTab(0);
        }

        /// <summary>
        /// Reverses inAnim: the current tab fades out, the labels and highlight scale down
        /// staggered, then the chrome fades. activeTab is left as is; hide is what resets it.
        /// </summary>
        public async Task outAnim()
        {
            List<Task> tasks = new List<Task>();

            await hideCurrentTab();
            foreach (var l in tabsLabels)
            {
                tasks.Add(l.ScaleTo(0, Animations.duration));
                await Task.Delay(100);
            }
            tasks.Add(selectedTabBg.ScaleTo(0, Animations.duration));
            await Task.WhenAll(tasks);

            // tasks still holds the finished scale tasks, which count as already complete, so this
            // WhenAll waits only on the new fades.
            foreach (var v in new View[] { close, logOutLabel, bg})
            {
                tasks.Add(v.FadeTo(0, Animations.duration));
            }
            await Task.WhenAll(tasks);
            
        }
        
    }
}
