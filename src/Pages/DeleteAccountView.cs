/*
 * A full-screen white overlay that confirms account deletion with a password. It starts hidden and
 * fully transparent. inAnim hides the menu, marks the view as shown and fades it in. Tapping the
 * area around the close icon clears the shown flag and runs closeAction, which fades the view out,
 * empties the password, brings the menu back and hides the view. The delete button checks the
 * password locally, sends it with the session's user id to APIServices.deleteAccount, and logs out
 * only when the response reports success.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace footprint.Pages
{
    using static LayoutTools;

    public class DeleteAccountView : RelativeLayout
    {

        Image close;
        /// <summary>
        /// Transparent 44-unit square placed around the 13-unit close image, so taps near the icon
        /// also count as taps on it.
        /// </summary>
        BoxView closeArea;

        RBoxView bg;
        RBoxView confirmPassBg;

        Label Title;
        Label desc;
        Label confirmPassLabel;

        MyEntry passField;

        Button deleteButton;

        View dismiss;

        /// <summary>
        /// Guards inAnim and dismissAction, so a second show or dismiss while one is running
        /// returns at once instead of replaying the fade.
        /// </summary>
        bool isShown;

        bool twitterTapInProgress;

        public DeleteAccountView()
        {
            createViews();
            addViews();
            addListeners();

            InputTransparent = false;
            // Starting invisible and at opacity 0 means inAnim's FadeTo(1) runs from fully
            // transparent, and the view takes no touches until shown.
            IsVisible = false;
            Opacity = 0;
            BackgroundColor = Color.White;
        }

        void createViews()
        {
            bg = new RBoxView()
            {
                BorderRadius = gb.screenHeight * 2,
                StartColor = gb.secondaryColor,
                EndColor = gb.mainColor
            };

            close = new Image()
            {
                Source = "btnCloseModal"
            };

            Title = new Label()
            {
                Text = "Deleting Account",
                FontFamily = gb.boldFont,
                FontSize = _h(15),
                HorizontalTextAlignment = TextAlignment.Center
            };

            desc = new Label()
            {
                Text = "By doing this, all your progress, credentials and personal information will be deleted permanently from our system.",
                FontFamily = gb.regularFont,
                FontSize = _h(11),
                HorizontalTextAlignment = TextAlignment.Center
            };

            confirmPassLabel = new Label()
            {
                Text = "Enter password to confirm",
                FontSize = _h(9),
                LineHeight = 1,
                TextColor = Color.FromHex("#3DAAE4"),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2
            };

            passField = new MyEntry()
            {
                Text = "",
                IsEnabled = true,
                IsPassword = true
            };

            confirmPassBg = new RBoxView()
            {
                BackgroundColor = Color.FromHex("#1A518AC9"),
                BorderRadius = _h(14)
            };

            deleteButton = new Button()
            {
                Text = "Delete Account",
                TextColor = Color.White,
                BackgroundColor = gb.entryErrorColor,
                FontFamily = gb.regularFont,
                FontSize = _h(11)
            };

            closeArea = new BoxView()
            {
                BackgroundColor = Color.Transparent
            };
        }

        void addViews()
        {

            // The y value is _h(348) minus the box height, so the bottom edge of this oversized
            // backdrop lands at _h(348) however _w scales; the negative x lets it overhang the
            // left edge.
            this.addChild(bg, -_w(66), _h(348) - _w(505), _w(505), _w(505));

            this.addChild(close, _w(25), _h(44), _w(13), _w(13));
            // Added after close, so it is drawn above the icon and receives its taps. It spans
            // _w(10) to _w(54) across, around the icon's _w(25) to _w(38).
            this.addChild(closeArea, _w(10), _h(29), _w(44), _w(44));
            this.addChild(Title, _w(77), _h(160), _w(221), _h(37));
            this.addChild(desc, _w(62), _h(214), _w(251), _h(66));

            this.addChild(confirmPassLabel, _w(47), _h(385), _w(118), _h(30));
            this.addChild(confirmPassBg, _w(173), _h(381), _w(157), _h(23));
            // Added after confirmPassBg, so the entry is drawn over the rounded background, offset
            // by a couple of units.
            this.addChild(passField, _w(175), _h(382), _w(162), _h(18));

            this.addChild(deleteButton, _w(117), _h(565), _w(142), _w(38));
        }

        void addListeners()
        {
            Core.addClick(closeArea, dismissAction);
            deleteButton.Clicked += DeleteButton_Clicked;
        }

        /// <summary>
        /// The password is validated locally first, so an invalid entry shows a popup and sends no
        /// request. r.Item1 carries the success flag and the server message shown in either branch.
        /// </summary>
        async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            bool valid = Core.checkPasswordEntry(passField.Text);
            if(!valid) {
                await Core.showPopup("Please enter a valid password to confirm");
                return;
            }

            var r = await APIServices.deleteAccount(Storage.getSession().fp_user_id, passField.Text);
            if(r.Item1.success) {
                await Core.showPopup("Done", r.Item1.message);
                // Logout is awaited only after the success popup task has completed.
                await Core.logOut();

            } else {
                await Core.showPopup(r.Item1.message);
            }
        }

        /// <summary>
        /// isShown is cleared before the fade is awaited, so a second tap during the fade-out
        /// returns at the guard.
        /// </summary>
        async void dismissAction(object sender, EventArgs e)
        {
            if (!isShown)
                return;
            isShown = false;
            await closeAction();
        }

        /// <summary>
        /// The menu is hidden before the view becomes visible, so both fades run one after the
        /// other rather than overlapping.
        /// </summary>
        public async Task inAnim()
        {
            if (isShown)
                return;
            await Core.hideMenu(true);
            isShown = true;
            this.IsVisible = true;
            await this.FadeTo(1, Animations.duration);
        }

        /// <summary>
        /// This does not reset isShown, so a caller must clear it first, as dismissAction does.
        /// IsVisible is turned off only after the fade finishes, so the fade-out stays on screen.
        /// </summary>
        public async Task closeAction()
        {
            await this.FadeTo(0, Animations.duration);
            passField.Text = "";
            await Core.hideMenu(false);
            this.IsVisible = false;
        }
    }
}
