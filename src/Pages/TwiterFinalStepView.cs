/*
 * Shows a full-screen gradient overlay that lays out three icon-and-caption steps and a GO button,
 * then hands off to a social account manager and finishes by copying a hashtag. The constructor
 * must build the views, add them, then wire the handlers in that order, because the handlers use
 * fields that the first two steps fill. The view starts fully transparent, so callers run animIn
 * to show it. Tapping GO fades the button and animates the manager in. The manager's own dismiss
 * fades and hides this view, copies the hashtag, awaits a popup, and only then calls dismissLogic.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace footprint.Pages
{
    public class TwiterFinalStepView: RelativeLayout
    {
        RBoxView bg;
        Image line, shareIcon, hashtagIcon,  socialIcons;
        Label title, access, publish, share;
        public FootprintButton dismiss;
        /// <summary>
        /// Set by the caller, and run at the very end of dismissAction. If it is null, nothing is
        /// invoked.
        /// </summary>
        public Action dismissLogic;
        ManageSocialAccounts manageSocial;
        public TwiterFinalStepView()
        {
            InputTransparent = false;
            // Starts invisible. animIn fades it to full opacity.
            Opacity = 0;
            createViews();
            addviews();
            addListeners();
        }
        void createViews()
        {
            bg = new RBoxView { StartColor = gb.secondaryColor, EndColor = gb.mainColor };
            title = new Label { FontFamily = gb.boldFont, FontSize = LayoutTools._h(18), Text = "GET STARTED" };

            access = new Label { Text = "Give FootPrint\naccess to your accounts", FontFamily = gb.regularFont, FontSize = LayoutTools._h(10), HorizontalTextAlignment = TextAlignment.Start };
            publish = new Label { Text = "Publish a post with\n#MyFootPrintScore hashtag", FontFamily = gb.regularFont, FontSize = LayoutTools._h(10), HorizontalTextAlignment = TextAlignment.Start };
            share = new Label { Text = "Let FootPrint do the magic", FontFamily = gb.regularFont, FontSize = LayoutTools._h(10), HorizontalTextAlignment = TextAlignment.Start };

            dismiss = new FootprintButton(new Label { Text = "GO", FontFamily = gb.mediumFont });

            line = new Image { Source = "line", Aspect = Aspect.AspectFit };
            shareIcon = new Image { Source = "section_icon1", Aspect = Aspect.AspectFit };
            hashtagIcon = new Image { Source ="hashtag" };
            socialIcons = new Image { Source = "social", Aspect = Aspect.AspectFit };

            manageSocial = new ManageSocialAccounts();

        }

        void addviews()
        {
            LayoutTools.addChildFitParent(this, bg, 0, 0, 1, 1);
            LayoutTools.addChild(this, title, LayoutTools._w(0), LayoutTools._h(27), LayoutTools._w(LayoutTools.widthRef), LayoutTools._h(60));
            LayoutTools.addChild(this, access, LayoutTools._w(160), LayoutTools._h(162), LayoutTools._w(160), LayoutTools._h(30));
            LayoutTools.addChild(this, publish, LayoutTools._w(160), LayoutTools._h(253), LayoutTools._w(189), LayoutTools._h(30));
            LayoutTools.addChild(this, share, LayoutTools._w(160), LayoutTools._h(365), LayoutTools._w(165), LayoutTools._h(30));
            LayoutTools.addChild(this, line, LayoutTools._w(10), LayoutTools._h(168), LayoutTools._w(80), LayoutTools._h(217));
            LayoutTools.addChild(this, socialIcons, LayoutTools._w(80), LayoutTools._h(106), LayoutTools._w(53), LayoutTools._h(92));
            LayoutTools.addChild(this, hashtagIcon, LayoutTools._w(80), LayoutTools._h(247), LayoutTools._w(57), LayoutTools._h(57));
            LayoutTools.addChild(this, shareIcon, LayoutTools._w(80), LayoutTools._h(347), LayoutTools._w(57), LayoutTools._h(57));

            // The manager is added after the step views, so it draws over them. The GO button is
            // added last, so it stays on top of the manager.
            LayoutTools.addChildFitParent(this, manageSocial,0, 0, 1, 1);
            // Both the width and the height use _w, so the button stays square whatever the
            // screen's aspect ratio.
            LayoutTools.addChild(this, dismiss, LayoutTools._w(160), LayoutTools._h(556), LayoutTools._w(56), LayoutTools._w(56));
        }
        void addListeners()
        {
            dismiss.tap.Tapped += showManager;
            // The manager's accept ends the step: it hides the manager, and dismissAction does the
            // rest, so the caller's dismissLogic goes on from here.
            manageSocial.islogin(false);
            manageSocial.dismiss.tap.Tapped += dismissAction;
        }

        public async Task animIn()
        {
            await this.FadeTo(1, Animations.duration);
        }



        /// <summary>
        /// Each await waits for its animation to finish, so the manager only appears after the GO
        /// button has faded out.
        /// </summary>
        async void showManager(object sender, EventArgs e)
        {
            await dismiss.FadeTo(0, Animations.duration, Easing.SinOut);
            await manageSocial.inAnim();
        }

        async void dismissAction(object sender, EventArgs e)
        {
            await this.FadeTo(0, Animations.duration);
            // Opacity 0 alone would leave the view in place and still catching touches, so it is
            // also hidden once the fade completes.
            this.IsVisible = false;
            DependencyService.Get<IUtilities>().CopyToClipboard("#MyFootPrintScore");
            await Core.showPopup("#MyFootPrintScore  copied ","Post and paste the hashtag.");
            dismissLogic?.Invoke();
        }
    }
}
