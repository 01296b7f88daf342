/*
 * Shows a card with the text of a recent post, how long ago it was made and the network it came
 * from. show fills the labels, resets the position and dismissed flag left by an earlier
 * dismissal, and fades the card in. DISMISS slides the card down, hides it and clears its text and
 * link. OPEN asks for confirmation and then opens the stored link outside the app. The OPEN label
 * is shown only when a link was supplied.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace footprint.Pages
{
    public class LatestPostView : RelativeLayout
    {
        RBoxView bg, dismissSelector;
        Label title, content, info, dismiss, open;

        /// <summary>
        /// Set on the first dismiss tap and cleared by show, so the slide-out animation runs once
        /// per showing.
        /// </summary>
        bool dismissed;

        /// <summary>
        /// Used in the confirmation title; show replaces the constructor default with the network
        /// name it is given.
        /// </summary>
        string social;

        /// <summary>
        /// When null or empty, show hides OPEN and openHandler does nothing.
        /// </summary>
        string url;

        public LatestPostView()
        {
            social = "Social Network";
            bg = new RBoxView
            {
                BorderRadius = LayoutTools._w(6f),
                BackgroundColor = Color.White,
                HasShadow = true,
                StrokeColor = Color.Transparent,
                StrokeThickness = gb.shadowStrokeThickness
            };
            dismissSelector = new RBoxView
            {
                BorderRadius = LayoutTools._w(6),
                BackgroundColor = Color.Red,
                HorizontalOptions = LayoutOptions.End
            };
            title = new Label
            {
                FontFamily = gb.boldFont,
                FontSize = LayoutTools._h(10f),
                TextColor = Color.FromHex("#B0BEC5"),
                HorizontalTextAlignment = TextAlignment.Start,
                Text = "Recent Activity".ToUpper(),
                InputTransparent = true
            };

            content = new Label
            {
                FontFamily = gb.mediumFont,
                FontSize = LayoutTools._w(299) * 0.04f,
                TextColor = Color.FromHex("#171717"),
                HorizontalTextAlignment = TextAlignment.Start,
                InputTransparent = true,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            info = new Label
            {
                FontFamily = gb.mediumFont,
                FontSize = LayoutTools._h(9f),
                TextColor = Color.FromHex("#7B8FD7"),
                HorizontalTextAlignment = TextAlignment.Start,
                InputTransparent = true
            };

            dismiss = new Label
            {
                FontFamily = gb.boldFont,
                FontSize = LayoutTools._h(12),
                TextColor = Color.FromHex("#B0BEC5"),
                HorizontalTextAlignment = TextAlignment.End,
                Text = "DISMISS",
                InputTransparent = false,
                VerticalTextAlignment = TextAlignment.Start,
            };
            open = new Label
            {
                FontFamily = gb.boldFont,
                FontSize = LayoutTools._h(12),
                TextColor = Color.FromHex("#B0BEC5"),
                HorizontalTextAlignment = TextAlignment.End,
                Text = "OPEN",
                InputTransparent = false,
                VerticalTextAlignment = TextAlignment.Start,
            };

            addViews();
            addListeners();
            // The card starts transparent and is revealed only by the fade in show.
            this.Opacity = 0;
            dismissed = false;
        }
        private void addViews()
        {
            // The background is made larger by twice the shadow stroke thickness and then shifted
            // back by one thickness, so the extra room is split evenly on every side; with a
            // thickness of 3 it becomes 6 wider and taller and moves 3 left and up.
            LayoutTools.addChild(this, this.bg, 0, 0, LayoutTools._w(325) + gb.shadowStrokeThickness*2, LayoutTools._h(84) + gb.shadowStrokeThickness * 2);
            bg.TranslationX = -gb.shadowStrokeThickness;
            bg.TranslationY = -gb.shadowStrokeThickness;
            LayoutTools.addChild(this, this.title, LayoutTools._w(13), LayoutTools._h(10), LayoutTools._w(205), LayoutTools._h(13));
            LayoutTools.addChild(this, this.content, LayoutTools._w(13), LayoutTools._h(29), LayoutTools._w(299), LayoutTools._h(18));
            LayoutTools.addChild(this, this.info, LayoutTools._w(13), LayoutTools._h(48), LayoutTools._w(299), LayoutTools._h(15));
            LayoutTools.addChild(this, dismiss, LayoutTools._w(193), LayoutTools._h(64), LayoutTools._w(118), LayoutTools._h(21f));
            LayoutTools.addChild(this, open, LayoutTools._w(10), LayoutTools._h(64), LayoutTools._w(44), LayoutTools._h(21));
        }

        private void addListeners()
        {
            Core.addClick(dismiss,dismissHandler);
            Core.addClick(open,openHandler);
        }

        /// <summary>
        /// The "Yes" button makes DisplayAlert return true. Exceptions from building the Uri or
        /// launching it are caught, so a bad link leaves the card unchanged.
        /// </summary>
        private async void openHandler(object sender, EventArgs e)
        {
            if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Open " + social + " ?", "You will be leaving this app to open the redirected selection", "Yes", "Back"))
            {
                if (!string.IsNullOrEmpty(url))
                {
                    try {
                        await Xamarin.Essentials.Launcher.OpenAsync(new Uri(url));
                    } catch (Exception) {
                    }
                }
            }
        }

        public async void dismissHandler(object sender, EventArgs e)
        {
            // The flag is set before the await, so a second tap during the slide returns at once.
            if (dismissed) return;
            dismissed = true;
            // The card slides down a quarter of the screen height at twice the usual duration;
            // TranslationY stays there until show resets it to 0.
            await this.TranslateTo(0, gb.screenHeight*0.25,Animations.duration*2u,Easing.SpringIn);
            this.IsVisible = false;
            this.content.Text = "";
            this.info.Text = "";
            this.url = "";
        }

        /// <summary>
        /// The age is measured from the current UTC time, so stamp should be a UTC time.
        /// </summary>
        public async Task show(DateTime stamp,string text, string url = null, string socialPlatformString = "") {
            string span = "";
            string info_span = "";
            var timeSpan = DateTime.Now.ToUniversalTime() - stamp;
            // Example: a 100 minute old post fails the minutes test, has 1.67 total hours, and
            // "N0" rounds that to "2 hour(s) ago". A stamp in the future gives a negative span,
            // which falls into the minutes branch.
            if (timeSpan.TotalMinutes < 60)
            {
                span = "min";
                info_span = timeSpan.TotalMinutes.ToString("N0");
            }
            else if (timeSpan.TotalHours < 24)
            {
                span = "hour(s)";
                info_span = timeSpan.TotalHours.ToString("N0");
            }
            else
            {
                span = "day(s)";
                info_span = timeSpan.TotalDays.ToString("N0");
            }
            // Undoes what dismissHandler leaves behind, so the card fades in at its home position
            // and can be dismissed again.
            this.Opacity = 0;
            this.TranslationY = 0;
            dismissed = false;
            this.content.Text = text;
            social = socialPlatformString;
            info.Text = string.Format("{0} {1} ago via {2}", info_span,span, socialPlatformString);
            this.url = url;
            this.open.IsVisible = string.IsNullOrEmpty(url) ? false : true;
            this.IsVisible = true;
            await this.FadeTo(1, Animations.duration);
        }
    }
}
