/*
 * Builds one Xamarin.Forms page that holds a login card, a sign-up card that slides in from the
 * right, a forgot-password overlay, a terms overlay and a final-step popup. The constructor
 * creates every view first, then places them in the layouts made by LayoutTools.initPageStructure,
 * then wires the tap handlers. indexSection and loginCardAnimationInProgress coordinate the
 * horizontal slides between the two cards. overlayActive is one flag shared by the forgot and
 * terms overlays, so only one of them opens at a time. Login and sign-up call APIServices and save
 * the session through Storage. They wait for the final-step popup when one was raised, then
 * replace this page with MainPage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;
using System.Windows.Input;
using Application = Xamarin.Forms.Application;
using Font = Xamarin.Forms.Font;
using Color = Xamarin.Forms.Color;
namespace footprint.Pages
{
	/// <summary>
	/// Implements IOverlay by handing out overlay layouts built in the constructor. The login,
	/// sign-up and overlay screens all live in this one page and are swapped by animation rather
	/// than by navigation.
	/// </summary>
	public class LoginPage : ContentPage, IOverlay
	{
		/// <summary>
		/// Views of the forgot-password overlay. forgotBg2 and the views added after it in
		/// addForgotViews form the email-sent layer, which is drawn over the email form.
		/// </summary>
		private RBoxView forgotBg, forgotBg2, shadowResetPass;
		private Image close, forgotMainImage, emailSentImage;
		private BoxView closeTapArea;
		private Label forgotTitle, emailSentText;
		private MyEntry forgotEmail;
		private Button resetPass;
        private RelativeLayout forgotView;
		private FootprintButton dismissForgot;
		/// <summary>
		/// One flag shared by the forgot-password overlay and the terms overlay. Whichever opens
		/// first sets it, and the other's opening method returns early until the matching closing
		/// method clears it.
		/// </summary>
		private bool overlayActive = false;
		/// <summary>
		/// Set only after validation passes and cleared after the reset response is handled, so
		/// repeated taps on Reset during a request are ignored.
		/// </summary>
		private bool resetInProgress;
		/// <summary>
		/// Filled by LayoutTools.initPageStructure in the constructor. _layout holds the cards and
		/// overlays, _rootContainer holds the onboarding view, and _overlay and _popupOverlay are
		/// returned through IOverlay.
		/// </summary>
		public RelativeLayout _rootContainer;
		public RelativeLayout _container;
		public RelativeLayout _layout;
		public RelativeLayout _popupOverlay;
		public RelativeLayout _overlay;
        public RelativeLayout loginCard;
		RBoxView bg;
		Label title, signInInfo, goSignInButton, goToForgotPass;
		Image bgFoot, cardBgImage, errImgE, errImgP, eyeIcon, eyeIcon2;
		MyEntry loginEmail, loginPass;
		BoxView showPassArea, showPassArea2;
		FootprintButton loginButton;
		/// <summary>
		/// Which card is on screen: 0 for login, 1 for sign-up, and -1 after a card has slid out
		/// and before the other arrives. The page starts on login because 0 is the int default.
		/// </summary>
		int indexSection;
		/// <summary>
		/// Cleared on the first OnAppearing so the setup there runs once per page instance.
		/// </summary>
		bool appearingOnce = true;

		/// <summary>
		/// Creates the forgot-password views without placing them, so addForgotViews must run
		/// afterwards. The overlay itself starts hidden.
		/// </summary>
		private void createForgotViews()
        {
			forgotView = new RelativeLayout { IsVisible = false };
			forgotBg = new RBoxView { StartColor = gb.secondaryColor, EndColor = gb.mainColor };
			forgotBg2 = new RBoxView { StartColor = gb.secondaryColor, EndColor = gb.mainColor };
			close = new Image { Aspect = Aspect.AspectFit, Source = "close" };
			closeTapArea = new BoxView { BackgroundColor = Color.Transparent };
			forgotMainImage = new Image { Aspect = Aspect.AspectFit, Source = "key" };
			forgotTitle = new Label { Text = "forgot password?" };
			forgotEmail = new MyEntry 
			{
				Placeholder = "Enter your email",
				FontFamily = gb.boldFont,
				FontSize = LayoutTools._h(14),
				PlaceholderColor = Color.White.MultiplyAlpha(0.3),
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.White,
				Keyboard = Keyboard.Email
			};
			resetPass = new Button
			{
				BackgroundColor = gb.secondaryColor,
				BorderRadius = (int)LayoutTools._wr(6),
				Text = "Reset",
				FontFamily = gb.mediumFont,
				FontSize = LayoutTools._h(14),
				TextColor = Color.White
			};

			shadowResetPass = new RBoxView
			{
				BackgroundColor = gb.secondaryColor,
				StrokeColor = Color.Transparent,
				StrokeThickness = 4,
				HasShadow = true
			};

			emailSentImage = new Image 
			{
				Aspect = Aspect.AspectFit,
				Source = "email"
			};

			emailSentText = new Label
			{
				Text = "Temporary password has been sent to your email.",
				FontSize = LayoutTools._h(16)
			};

			// The accept icon is wrapped in a FootprintButton, whose tap recognizer is hooked up
			// in addForgotListeners.
			Image dismiss = new Image { Aspect = Aspect.AspectFit, Source = "accept" };
			dismissForgot = new FootprintButton(dismiss, 25);

			resetPass.Clicked += ResetPass_Clicked;
        }

        /// <summary>
        /// Children of a RelativeLayout draw in the order they are added. forgotBg2 and the
        /// email-sent views come after the Reset button, so when visible they cover the whole form,
        /// and hideEmailSentLayer hides them to reveal it.
        /// </summary>
        private void addForgotViews()
        {
			LayoutTools.addChildFitParent(forgotView, forgotBg, 0, 0, 1, 1);
			LayoutTools.addChild(forgotView, close, LayoutTools._w(19), LayoutTools._h(44), LayoutTools._w(13), LayoutTools._w(13));
			LayoutTools.addChild(forgotView, forgotTitle, LayoutTools._w(77), LayoutTools._h(27), LayoutTools._w(221), LayoutTools._h(43));
			// The transparent 60 by 60 area enlarges the touch target of the 13 by 13 close icon.
			// Horizontally it spans 0 to 60, covering the icon's 19 to 32, and vertically 20 to
			// 80, covering 44 to 57.
			LayoutTools.addChild(forgotView, closeTapArea, LayoutTools._w(0), LayoutTools._h(20), LayoutTools._w(60), LayoutTools._h(60));
			LayoutTools.addChild(forgotView, forgotMainImage, LayoutTools._w(78), LayoutTools._h(143), LayoutTools._w(221), LayoutTools._h(259));
			LayoutTools.addChild(forgotView, forgotEmail, LayoutTools._w(47), LayoutTools._h(454), LayoutTools._w(283), LayoutTools._h(32));
			LayoutTools.addChild(forgotView, new BoxView { BackgroundColor = Color.White, Opacity = 0.3 }, LayoutTools._w(47), LayoutTools._h(491),
								 LayoutTools._w(283), LayoutTools._h(1));
			// The shadow box is 2 units larger on every side than the Reset button placed next.
			// For example x is _w(129) - 2 and width is _w(118) + 4, which leaves a 2-unit frame
			// around the button.
			LayoutTools.addChild(forgotView, shadowResetPass, LayoutTools._w(129) - 2, LayoutTools._h(598) - 2, LayoutTools._w(118) + 4, LayoutTools._h(38) + 4);
			LayoutTools.addChild(forgotView, resetPass, LayoutTools._w(129), LayoutTools._h(598), LayoutTools._w(118), LayoutTools._h(38));
			LayoutTools.addChildFitParent(forgotView, forgotBg2, 0, 0, 1, 1);
			LayoutTools.addChild(forgotView, emailSentImage, LayoutTools._w(58), LayoutTools._h(201), LayoutTools._w(258), LayoutTools._h(130));
			LayoutTools.addChild(forgotView, emailSentText, LayoutTools._w(47), LayoutTools._h(388), LayoutTools._w(283), LayoutTools._h(45));
			LayoutTools.addChild(forgotView, dismissForgot, LayoutTools._w(160), LayoutTools._h(506), LayoutTools._w(56), LayoutTools._w(56));

			// forgotView fills _layout and is added after the login and sign-up cards, so it
			// covers them while it is visible.
			LayoutTools.addChildFitParent(_layout, forgotView, 0, 0, 1, 1);
        }

		/// <summary>
		/// closeTapArea closes the overlay directly. dismissForgot, which is visible only on the
		/// email-sent layer, closes it through its own tap event.
		/// </summary>
		private void addForgotListeners()
        {
			Core.addClick(closeTapArea, closeForgotView);
			dismissForgot.tap.Tapped += dissmisForgotViewAction;
        }

		/// <summary>
		/// Starts outForgotView without awaiting it, so the handler returns while the fade is still
		/// running.
		/// </summary>
		private void closeForgotView(object sender, EventArgs e)
		{
			outForgotView();
		}

		/// <summary>
		/// Opens the overlay unless an overlay is already active. The email-sent layer is hidden
		/// first so a reopened overlay shows the email form. Opacity is set to 0 before IsVisible,
		/// so the fade starts from transparent.
		/// </summary>
		private async Task inForgotView()
		{
			if (overlayActive)
				return;

			overlayActive = true;
			await hideEmailSentLayer();
			forgotView.Opacity = 0;
			forgotView.IsVisible = true;
			await forgotView.FadeTo(1, Animations.duration);
		}

		/// <summary>
		/// The flag is cleared before the fade-out. Afterwards the email-sent layer is reset, the
		/// overlay is hidden and the email field is emptied, so the next opening starts blank.
		/// </summary>
		private async Task outForgotView()
		{
			if (!overlayActive)
				return;

			overlayActive = false;
			await forgotView.FadeTo(0, Animations.duration);
			hideEmailSentLayer();
			forgotView.IsVisible = false;
			forgotEmail.Text = "";
		}

		/// <summary>
		/// Makes all four email-sent views visible and starts each fade to full opacity, then
		/// awaits every fade together with Task.WhenAll.
		/// </summary>
		private async Task showEmailSentLayer()
		{
			List<Task> taskList = new List<Task>();
			List<View> vList = new List<View> {forgotBg2, emailSentImage, emailSentText, dismissForgot};

			foreach(View v in vList)
			{
				v.IsVisible = true;
				taskList.Add(v.FadeTo(1, Animations.duration));
			}

			await Task.WhenAll(taskList);
		}

		/// <summary>
		/// Contains no await, so it finishes before returning. It sets each email-sent view to
		/// opacity 0 and hidden, which is the state showEmailSentLayer fades from.
		/// </summary>
		private async Task hideEmailSentLayer()
		{
			List<View> vList = new List<View> { forgotBg2, emailSentImage, emailSentText, dismissForgot };
			foreach (View v in vList)
			{
				v.Opacity = 0;
				v.IsVisible = false;
			}
		}

		private async void dissmisForgotViewAction(object sender, EventArgs e)
		{
			await outForgotView();
		}

		/// <summary>
		/// Ignored while a request is running or when the email fails validation. The trimmed email
		/// goes to APIServices.resetPassword. On success the email-sent layer fades in over the
		/// form; otherwise the server message appears in a popup and the form stays.
		/// </summary>
		private async void ResetPass_Clicked(object sender, EventArgs e)
		{
			if (resetInProgress)
				return;
			
			if (!checkForgotFields())
				return;

			resetInProgress = true;
            var resp = await APIServices.resetPassword(forgotEmail.Text.Trim());

            if (resp.Item1.success)
			{
				await showEmailSentLayer();
			}
			else
			{
                await Core.showPopup(resp.Item1.message);
			}
			// Cleared after either outcome so another reset can be sent.
			resetInProgress = false;
		}

		/// <summary>
		/// The popup is shown without being awaited and false is returned at once, so
		/// ResetPass_Clicked stops before making the request.
		/// </summary>
		private bool checkForgotFields()
		{
			if(!Core.checkEmailEntry(forgotEmail.Text))
			{
				Core.showPopup("Email", "Please check the email field and try again.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Every create method runs before any add method, and the add methods run before the
		/// listeners, because each later step reads fields the earlier one set.
		/// </summary>
		public LoginPage()
		{
			LayoutTools.initPageStructure(this, out _rootContainer, out _container, out _layout, out _popupOverlay, out _overlay);
			bg = new RBoxView { StartColor = gb.secondaryColor, EndColor = gb.mainColor};
			bgFoot = new Image { Source = "foot_bg", Aspect = Aspect.AspectFit };
			LayoutTools.addChildFitParent(_layout, bg, 0, 0, 1, 1);
			LayoutTools.addChild(_layout, bgFoot, LayoutTools._w(70)
					, LayoutTools._h(24), LayoutTools._w(344), LayoutTools._h(649));
            // These two views are needed by OnAppearing and showLastStep. The final-step popup is
            // added to _layout last, so it draws above the cards and overlays, and it starts
            // hidden.
            onBoardView = new OnBoardView();
            twiterFinalPopup = new TwiterFinalStepView();
			createLoginViews();
			createSignViews();
			createForgotViews();
			addLoginViews();
			addSignViews();
			addForgotViews();
			addListeners();
			addSignListeners();
			addForgotListeners();
            LayoutTools.addChildFitParent(_rootContainer, onBoardView, 0, 0, 1, 1);
            LayoutTools.addChildFitParent(_layout, twiterFinalPopup, 0, 0, 1, 1);
            twiterFinalPopup.IsVisible = false;
            // The popup reports its dismissal through dismissLogic, and completeShowLastStep then
            // releases any login or sign-up that is waiting on it.
            twiterFinalPopup.dismissLogic = completeShowLastStep;
		}

		private void createLoginViews()
		{
			title = new Label { Text = "FootPrint".ToUpper(), FontFamily = gb.blackFont, FontSize = gb.titleFontSize };
            loginCard = new RelativeLayout();
			cardBgImage = new Image { Aspect = Aspect.AspectFill, Source = "card" };
            eyeIcon = new Image { Aspect = Aspect.Fill, Source = "ico_showpass" };
			showPassArea = new BoxView { BackgroundColor = Color.Transparent };
			errImgE = new Image { Aspect = Aspect.AspectFit, Source = "error", IsVisible = false };
			errImgP = new Image { Aspect = Aspect.AspectFit, Source = "error", IsVisible = false };
			loginEmail = new MyEntry{ Placeholder = "Email", Keyboard = Keyboard.Email };
			loginPass = new MyEntry { Placeholder = "Password", IsPassword = true, Keyboard = Keyboard.Email };
			Label loginLabel = new Label { Text = "GO", FontFamily = gb.mediumFont };
			loginButton = new FootprintButton(loginLabel, -1);
			signInInfo = new Label { Text = "Don’t have an account yet?", FontSize = LayoutTools._h(12) };
			goSignInButton = new Label { Text = "Sign up", FontSize = LayoutTools._h(12), FontFamily = gb.boldFont };
			goToForgotPass = new Label { Text = "Forgot password", FontSize = LayoutTools._h(12), TextColor = Color.FromHex("#548EC7"), HorizontalTextAlignment = TextAlignment.End };
		}

		/// <summary>
		/// Places the title and card in _layout at their on-screen positions. The fields, separator
		/// lines, error icons, eye icon and GO button are children of loginCard, so sliding the
		/// card moves them all together.
		/// </summary>
		private void addLoginViews()
		{
			LayoutTools.addChild(_layout, title, LayoutTools._w(100), LayoutTools._h(39.5),
						 LayoutTools._w(175), LayoutTools._h(22));
			LayoutTools.addChild(loginCard, cardBgImage, LayoutTools._w(0), LayoutTools._h(0),
								 LayoutTools._w(367), LayoutTools._h(441));
			LayoutTools.addChild(loginCard, loginEmail, LayoutTools._w(42), LayoutTools._h(104),
								 LayoutTools._w(228.59), LayoutTools._h(32));
			LayoutTools.addChild(loginCard, errImgE, LayoutTools._w(305), LayoutTools._h(109),
								 LayoutTools._w(17.5), LayoutTools._w(17.5));
			LayoutTools.addChild(loginCard, new BoxView { BackgroundColor = gb.entryPlaceHolderColor }
								 , LayoutTools._w(42), LayoutTools._h(141), LayoutTools._w(283), 1);
			LayoutTools.addChild(loginCard, loginPass, LayoutTools._w(42), LayoutTools._h(176),
								 LayoutTools._w(228.59), LayoutTools._h(32));
			LayoutTools.addChild(loginCard, errImgP, LayoutTools._w(305), LayoutTools._h(164.34) + LayoutTools._w(17.5),
								 LayoutTools._w(17.5), LayoutTools._w(17.5));
			LayoutTools.addChild(loginCard, eyeIcon, LayoutTools._w(285), LayoutTools._h(164.34) + LayoutTools._w(17.5),
								 LayoutTools._w(17.5), LayoutTools._w(17.5));
			// The 57.5-square transparent area around the 17.5-square eye icon gives it a larger
			// tap target. It is added after the icon so taps land on the area.
			LayoutTools.addChild(loginCard, showPassArea, LayoutTools._w(265), LayoutTools._h(164.34) - LayoutTools._w(3),
								 LayoutTools._w(57.5), LayoutTools._w(57.5));
			LayoutTools.addChild(loginCard, new BoxView { BackgroundColor = gb.entryPlaceHolderColor }
								 , LayoutTools._w(42), LayoutTools._h(213), LayoutTools._w(283), 1);
            LayoutTools.addChild(loginCard, goToForgotPass, LayoutTools._w(200), LayoutTools._h(226), LayoutTools._w(125), LayoutTools._h(32));
			LayoutTools.addChild(loginCard, loginButton, LayoutTools._w(42), LayoutTools._h(336), 
						 LayoutTools._w(56), LayoutTools._w(56));
			LayoutTools.addChild(_layout, loginCard, LayoutTools._w(4), LayoutTools._h(134),
								 LayoutTools._w(367), LayoutTools._h(441));
			LayoutTools.addChild(_layout, signInInfo, LayoutTools._w(78), LayoutTools._h(609),
						 LayoutTools._w(221), LayoutTools._h(18));
			LayoutTools.addChild(_layout, goSignInButton, LayoutTools._w(78), LayoutTools._h(624),
						 LayoutTools._w(221), LayoutTools._h(18));
		}

		private void addListeners()
		{
			loginButton.tap.Tapped += loginAction;
			Core.addClick(goSignInButton, goToSignInAction);
			// Both the prompt text and the Sign up label start the same slide to the sign-up card.
			Core.addClick(signInInfo, goToSignInAction);
            Core.addClick(goToForgotPass, goToForgotPassAction);
			Core.addClick(showPassArea, showPassword);
		}

		/// <summary>
		/// Toggles password masking. The eye icon dims to 0.7 while the text is shown and returns
		/// to full opacity when the text is masked again.
		/// </summary>
		private async void showPassword(object sender, EventArgs e)
		{
            if (loginPass.IsPassword)
            {
                loginPass.IsPassword = false;
				loginPass.FontFamily = gb.regularFont;
				eyeIcon.Opacity = 0.7;
            }
            else
            {
                loginPass.IsPassword = true;
                loginPass.FontFamily = gb.regularFont;
				eyeIcon.Opacity = 1;
            }
		}

		/// <summary>
		/// Slides login out to the left, then sign-up in from the right. Awaiting them in sequence
		/// keeps the two slides from overlapping. Either one returns early if another slide holds
		/// loginCardAnimationInProgress.
		/// </summary>
		private async void goToSignInAction(object sender, EventArgs e)
		{
			Core.scaleOnTap(goSignInButton);
			await outLoginViews();
			await inSignViews();
		}

		/// <summary>
		/// Runs only from the login card (indexSection 0) and only when no slide is running. All
		/// four views start moving left by one screen width together with CubicIn, and each is then
		/// awaited. Afterwards indexSection is -1, meaning no card is on screen.
		/// </summary>
		private async Task outLoginViews()
		{
			if (loginCardAnimationInProgress | indexSection != 0)
				return;

			loginCardAnimationInProgress = true;
			var titleAnim = title.LayoutTo(new Rectangle(title.X - gb.screenWidth, title.Y, title.Width, title.Height), Animations.duration, Easing.CubicIn);
			var loginCardAnim = loginCard.LayoutTo(new Rectangle(loginCard.X - gb.screenWidth, loginCard.Y, loginCard.Width, loginCard.Height), Animations.duration, Easing.CubicIn);
			var signInfoAnim = signInInfo.LayoutTo(new Rectangle(signInInfo.X - gb.screenWidth, signInInfo.Y, signInInfo.Width, signInInfo.Height), Animations.duration, Easing.CubicIn);
			var gosignAnim = goSignInButton.LayoutTo(new Rectangle(goSignInButton.X - gb.screenWidth, goSignInButton.Y, goSignInButton.Width, goSignInButton.Height), Animations.duration, Easing.CubicIn);

			await titleAnim;
			await loginCardAnim;
			await signInfoAnim;
			await gosignAnim;
			indexSection = -1;
			loginCardAnimationInProgress = false;
		}

		/// <summary>
		/// Moves each view right by one screen width, with 100 ms between the title, the card and
		/// the bottom labels, and sets indexSection to 0 once all have finished. It depends on the
		/// views still sitting one screen width to the left from outLoginViews.
		/// </summary>
		private async Task inLoginViews()
		{
			if (loginCardAnimationInProgress | indexSection == 0)
				return;

			loginCardAnimationInProgress = true;
			var loginTitleAnim = title.LayoutTo(new Rectangle(title.X + gb.screenWidth, title.Y, title.Width, title.Height), Animations.duration, Easing.CubicOut);
			await Task.Delay(100);
			var loginCardAnim = loginCard.LayoutTo(new Rectangle(loginCard.X + gb.screenWidth, loginCard.Y, loginCard.Width, loginCard.Height), Animations.duration, Easing.CubicOut);
			await Task.Delay(100);
			var signInfoAnim = signInInfo.LayoutTo(new Rectangle(signInInfo.X + gb.screenWidth, signInInfo.Y, signInInfo.Width, signInInfo.Height), Animations.duration, Easing.CubicOut);
			var gosignAnim = goSignInButton.LayoutTo(new Rectangle(goSignInButton.X + gb.screenWidth, goSignInButton.Y, goSignInButton.Width, goSignInButton.Height), Animations.duration, Easing.CubicOut);

			await loginTitleAnim;
			await loginCardAnim;
			await signInfoAnim;
			await gosignAnim;
			indexSection = 0;
			loginCardAnimationInProgress = false;
		}

		private async void goToForgotPassAction(object sender, EventArgs e)
		{
			await inForgotView();
		}

		/// <summary>
		/// loginInProgress is set before validation and is also cleared on the validation-failure
		/// path, so the guard only blocks double taps. The email is trimmed, but the password is
		/// sent as typed. A non-null Item1 is the session; otherwise Item2 carries the error
		/// message.
		/// </summary>
		private async void loginAction(object sender, EventArgs e)
		{
			if (loginInProgress)
				return;

			loginInProgress = true;

			if (!checkLoingFields())
			{
				loginInProgress = false;
				return;
			}

			var resp = await APIServices.login(loginEmail.Text.Trim(), loginPass.Text);

			if (resp.Item1 != null)
			{
				Storage.saveSession(resp.Item1);
                // After the session is saved, the player id and social accounts are updated. If a
                // final-step popup was opened earlier, login waits for its dismissal before
                // navigating.
                Core.updatePlayerId(gb.playerId);
                await Core.checkSocialAccounts(true);
                if (showLastStepViewDismissed != null)
                    await showLastStepViewDismissed.Task;
                // MainPage is pushed before this page is removed, so the navigation stack is never
                // empty and Back from MainPage cannot return to login.
                await Navigation.PushAsync(new MainPage());
				Navigation.RemovePage(this);
			}
			else
			{
                await Core.showPopup(resp.Item2.message);
			}
			loginInProgress = false;
		}

		/// <summary>
		/// Checks the email, then the password, and stops at the first failure, showing that
		/// field's error icon and an unawaited popup. A passing field hides its icon. When the
		/// email fails, the password icon keeps its state from the previous attempt.
		/// </summary>
		private bool checkLoingFields()
		{
			if (!Core.checkEmailEntry(loginEmail.Text))
			{
				errImgE.IsVisible = true;
				Core.showPopup("Email", "Please check the email field and try again.");
				return false;
			}
			else
			{
				errImgE.IsVisible = false;
			}

			if(!Core.checkPlainEntry(loginPass.Text))
			{
				errImgP.IsVisible = true;
				Core.showPopup("Password", "Please check the password field and try again.");
				return false;
			}
			else
			{
				errImgP.IsVisible = false;
			}

			return true;
		}

        /// <summary>
        /// Runs only on the first appearance. It updates the onboarding view's scroll end if the
        /// view exists and calls animIn on the final-step popup.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
			if(appearingOnce)
			{
                if (onBoardView != null)
                    onBoardView.updateScrollEnd();
                twiterFinalPopup.animIn();
                appearingOnce = false;
			}
        }

		/// <summary>
		/// onBoardView lives in _rootContainer, outside _layout, while twiterFinalPopup lives in
		/// _layout.
		/// </summary>
		OnBoardView onBoardView;
        TwiterFinalStepView twiterFinalPopup;
		bool loginInProgress, showLastStepInProgress;
        /// <summary>
        /// Created by showLastStep and completed by completeShowLastStep, and login and sign-up
        /// await its Task before navigating. It is only ever assigned a new source, never reset to
        /// null, so once completed it lets later awaits pass straight through.
        /// </summary>
        TaskCompletionSource<bool> showLastStepViewDismissed;
		/// <summary>
		/// Fades the final-step popup in and creates a fresh completion source. While an earlier
		/// showing has not been dismissed, it returns at once without creating a new source. The
		/// returned task ends when the fade ends, not when the popup is dismissed.
		/// </summary>
		public async Task showLastStep()
		{
			if (showLastStepInProgress)
				return;
			showLastStepInProgress = true;
            showLastStepViewDismissed = new TaskCompletionSource<bool>();
			twiterFinalPopup.Opacity = 0;
			twiterFinalPopup.IsVisible = true;
			await twiterFinalPopup.FadeTo(1, Animations.duration);
		}

		/// <summary>
		/// TrySetResult accepts repeated calls without throwing, and clearing
		/// showLastStepInProgress lets showLastStep run again.
		/// </summary>
		private void completeShowLastStep()
		{
			if (showLastStepViewDismissed != null)
				showLastStepViewDismissed.TrySetResult(true);
			showLastStepInProgress = false;
		}

        /// <summary>
        /// IOverlay accessors that return layouts created by initPageStructure.
        /// </summary>
        public RelativeLayout getOverlay()
        {
            return _overlay;
        }

        public RelativeLayout getPupupOverlay()
        {
            return _popupOverlay;
        }



        Label sign_title, loginInfo, goLoginButton, permissionText, permissionText2;
		Image cardInvBgImage, errImgSingName, errImgSingMail, errImgSingPass;
		MyEntry signName, signEmail, signPass;
		RelativeLayout signCard;
		FootprintButton signButton;
		TermsView termsView;
		/// <summary>
		/// loginCardAnimationInProgress guards every card slide, login and sign-up alike, so only
		/// one slide runs at a time.
		/// </summary>
		bool loginCardAnimationInProgress, signInProgress;
		private void createSignViews()
        {
			sign_title = new Label 
			{ 
				Text = "SIGN UP", 
				FontFamily = gb.blackFont, 
				FontSize = gb.titleFontSize
			};
			signCard = new RelativeLayout();
			cardInvBgImage = new Image 
			{ 
				Aspect = Aspect.Fill,
				Source = "card_inv"
			};
			errImgSingName = new Image
			{
				Aspect = Aspect.AspectFit, 
				Source = "error",
				IsVisible = false
			};
			errImgSingMail = new Image
			{
				Aspect = Aspect.AspectFit,
				Source = "error",
				IsVisible = false
			};
			errImgSingPass = new Image
			{
				Aspect = Aspect.AspectFit,
				Source = "error",
				IsVisible = false
			};
			signName = new MyEntry { Placeholder = "Full Name" };
			signEmail = new MyEntry { Placeholder = "Email", Keyboard = Keyboard.Email };
			signPass = new MyEntry { Placeholder = "Password", IsPassword = true, Keyboard = Keyboard.Email };
            eyeIcon2 = new Image { Aspect = Aspect.AspectFit, Source = "ico_showpass" };
			showPassArea2 = new BoxView { BackgroundColor = Color.Transparent };
			permissionText = new Label
			{
				TextColor = Color.FromHex("#6B6C67"),
				FontSize = LayoutTools._h(11),
				Text = "By proceeding, you agree to our terms & conditions, and authorize our access to your account. " +
				"We will need this in order to provide you with a score.",
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Start
			};
			permissionText2 = new Label
			{
				TextColor = Color.FromHex("#548EC7"),
				FontSize = LayoutTools._h(11),
				Text = "You also accept usage terms and privacy policy.",
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Start
			};
			Image nextArrow = new Image
			{
				Aspect = Aspect.AspectFit,
				Source = "next_arrow"
			};
			signButton = new FootprintButton(nextArrow, 25);
			loginInfo = new Label { Text = "Already you have an account?", FontSize = LayoutTools._h(12) };
			goLoginButton = new Label { Text = "Log In", FontSize = LayoutTools._h(12), FontFamily = gb.boldFont };


			// Configures the TermsView for this page: its close controls are shown, the logout
			// label is hidden and the feedback label is shifted right by _w(40). hide() is called
			// before the view is ever displayed.
			termsView = new TermsView { IsVisible = false };
			termsView.closeTapArea.IsVisible = true;
			termsView.close.IsVisible = true;
			termsView.logOutLabel.IsVisible = false;
			termsView.feedbackLabel.TranslationX = LayoutTools._w(40);
			termsView.hide();
		}

		/// <summary>
		/// Each sign-up view is placed LayoutTools.widthRef reference units to the right of its
		/// final spot. inSignViews later moves them to absolute positions; for example the title
		/// goes from _w(100 + widthRef) to _w(100).
		/// </summary>
		private void addSignViews()
        {
			LayoutTools.addChild(_layout, sign_title, LayoutTools._w(100 + LayoutTools.widthRef), LayoutTools._h(39.5),
						 LayoutTools._w(175), LayoutTools._h(22));
			LayoutTools.addChild(signCard, cardInvBgImage, LayoutTools._w(0), LayoutTools._h(0),
								 LayoutTools._w(367), LayoutTools._h(441));
			LayoutTools.addChild(signCard, signName, LayoutTools._w(42), LayoutTools._h(48),
								 LayoutTools._w(228.59), LayoutTools._h(32));
			LayoutTools.addChild(signCard, errImgSingName, LayoutTools._w(305), LayoutTools._h(53),
								 LayoutTools._w(17.5), LayoutTools._w(17.5));
			LayoutTools.addChild(signCard, new BoxView { BackgroundColor = gb.entryPlaceHolderColor }
								 , LayoutTools._w(42), LayoutTools._h(85), LayoutTools._w(283), 1);
			LayoutTools.addChild(signCard, signEmail, LayoutTools._w(42), LayoutTools._h(120),
								 LayoutTools._w(228.59), LayoutTools._h(32));
			LayoutTools.addChild(signCard, errImgSingMail, LayoutTools._w(305), LayoutTools._h(125),
								 LayoutTools._w(17.5), LayoutTools._w(17.5));
			LayoutTools.addChild(signCard, new BoxView { BackgroundColor = gb.entryPlaceHolderColor }
								 , LayoutTools._w(42), LayoutTools._h(157), LayoutTools._w(283), 1);
			LayoutTools.addChild(signCard, signPass, LayoutTools._w(42), LayoutTools._h(192),
								 LayoutTools._w(228.59), LayoutTools._h(32));
			LayoutTools.addChild(signCard, errImgSingPass, LayoutTools._w(305), LayoutTools._h(197),
								 LayoutTools._w(17.5), LayoutTools._w(17.5));
			LayoutTools.addChild(signCard, eyeIcon2, LayoutTools._w(285), LayoutTools._h(197),
								 LayoutTools._w(17.5), LayoutTools._w(17.5));
			// An enlarged transparent tap target around the sign-up eye icon, added after the icon
			// so taps land on it.
			LayoutTools.addChild(signCard, showPassArea2, LayoutTools._w(265), LayoutTools._h(197) - LayoutTools._w(17.5),
								 LayoutTools._w(57.5), LayoutTools._w(57.5));
			LayoutTools.addChild(signCard, new BoxView { BackgroundColor = gb.entryPlaceHolderColor }
								 , LayoutTools._w(42), LayoutTools._h(229), LayoutTools._w(283), 1);
			LayoutTools.addChild(signCard, permissionText, LayoutTools._w(42), LayoutTools._h(248),
								 LayoutTools._w(283), LayoutTools._h(57));
			LayoutTools.addChild(signCard, permissionText2, LayoutTools._w(42), LayoutTools._h(305),
								 LayoutTools._w(283), LayoutTools._h(30));
			LayoutTools.addChild(signCard, signButton, LayoutTools._w(261), LayoutTools._h(328),
								 LayoutTools._w(56), LayoutTools._w(56));
			LayoutTools.addChild(_layout, signCard, LayoutTools._w(4+LayoutTools.widthRef), LayoutTools._h(134),
								 LayoutTools._w(367), LayoutTools._h(441));
			LayoutTools.addChild(_layout, loginInfo, LayoutTools._w(78 + LayoutTools.widthRef), LayoutTools._h(609),
						 LayoutTools._w(221), LayoutTools._h(18));
			LayoutTools.addChild(_layout, goLoginButton, LayoutTools._w(78 + LayoutTools.widthRef), LayoutTools._h(624),
						 LayoutTools._w(221), LayoutTools._h(18));
			// termsView fills _layout above the sign-up card. forgotView is added after it in
			// addForgotViews and so draws above it.
			LayoutTools.addChildFitParent(_layout, termsView, 0, 0, 1, 1);
		}

		private void addSignListeners()
		{
			Core.addClick(loginInfo, goTologinAction);
			Core.addClick(goLoginButton, goTologinAction);
			// sign
			Core.addClick(permissionText, showTerms);
			// Both lines of the permission text open the terms overlay.
			Core.addClick(permissionText2, showTerms);
			Core.addClick(termsView.closeTapArea , hideTerms);
			Core.addClick(signButton, signHandler);
			Core.addClick(showPassArea2, showPasswordSign);
		}

		/// <summary>
		/// The same toggle as showPassword, applied to the sign-up password but without the font
		/// change.
		/// </summary>
		private async void showPasswordSign(object sender, EventArgs e)
		{
			if (signPass.IsPassword)
			{
				signPass.IsPassword = false;
				eyeIcon2.Opacity = 0.7;
			}
			else
			{
				signPass.IsPassword = true;
				eyeIcon2.Opacity = 1;
			}
		}

		/// <summary>
		/// Unlike login, signInProgress is set only after validation passes. Name, email and
		/// password are sent untrimmed. On success the session is saved, the final-step popup is
		/// shown and its dismissal is awaited before MainPage replaces this page. On failure
		/// Item2's message is shown.
		/// </summary>
		private async void signHandler(object sender, EventArgs e)
		{
			if (signInProgress)
				return;
			
			if (!checkSignFileds())
				return;

			signInProgress = true;
			var resp = await APIServices.createUser(signName.Text, signEmail.Text, signPass.Text);

            if (resp.Item1 != null)
            {
                Storage.saveSession(resp.Item1);
                Core.updatePlayerId(gb.playerId);
                await showLastStep();
                if (showLastStepViewDismissed != null)
                    await showLastStepViewDismissed.Task;
                await Navigation.PushAsync(new MainPage());
				Navigation.RemovePage(this);
            }
            else
            {
                await Core.showPopup(resp.Item2.message);
            }
			signInProgress = false;
        }

		/// <summary>
		/// Validates name, email and password in that order and stops at the first failing field,
		/// showing its icon and an unawaited popup. Icons of the fields that passed before it are
		/// hidden.
		/// </summary>
		private bool checkSignFileds()
		{
			if (!Core.checkPlainEntry(signName.Text))
			{
				errImgSingName.IsVisible = true;
				Core.showPopup("Name", "Please check the name field and try again.");
				return false;
			}
			else
			{
				errImgSingName.IsVisible = false;
			}

			if (!Core.checkEmailEntry(signEmail.Text))
			{
				errImgSingMail.IsVisible = true;
				Core.showPopup("Email", "Please check the email field and try again.");
				return false;
			}
			else
			{
				errImgSingMail.IsVisible = false;
			}

			if (!Core.checkPlainEntry(signPass.Text))
			{
				errImgSingPass.IsVisible = true;
				Core.showPopup("Password", "Please check the password field and try again.");
				return false;
			}
			else
			{
				errImgSingPass.IsVisible = false;
			}
			return true;
		}

		/// <summary>
		/// Mirror of goToSignInAction: the sign-up card slides out to the right, then login slides
		/// back in from the left.
		/// </summary>
		private async void goTologinAction(object sender, EventArgs e)
		{
			Core.scaleOnTap(goLoginButton);

			await outSignViews();
			await inLoginViews();
		}

		/// <summary>
		/// Runs unless sign-up is already shown or a slide is running. It targets absolute x
		/// positions rather than offsets, with 100 ms between steps; for example the card goes from
		/// _w(4 + widthRef) to _w(4).
		/// </summary>
		private async Task inSignViews()
		{
			if (loginCardAnimationInProgress | indexSection == 1)
				return;

			loginCardAnimationInProgress = true;
			var signTitleAnim = sign_title.LayoutTo(new Rectangle(LayoutTools._w(100), sign_title.Y, sign_title.Width, sign_title.Height), Animations.duration, Easing.CubicOut);
			await Task.Delay(100);
			var signCardAnim = signCard.LayoutTo(new Rectangle(LayoutTools._w(4), signCard.Y, signCard.Width, signCard.Height), Animations.duration, Easing.CubicOut);
			await Task.Delay(100);
			var loginInfoAnim = loginInfo.LayoutTo(new Rectangle(LayoutTools._w(78), loginInfo.Y, loginInfo.Width, loginInfo.Height), Animations.duration, Easing.CubicOut);
			var goLoginAnim = goLoginButton.LayoutTo(new Rectangle(LayoutTools._w(78), goLoginButton.Y, goLoginButton.Width, goLoginButton.Height), Animations.duration, Easing.CubicOut);

			await signTitleAnim;
			await signCardAnim;
			await loginInfoAnim;
			await goLoginAnim;
			indexSection = 1;
			loginCardAnimationInProgress = false;
		}

		/// <summary>
		/// Moves the sign-up views right by one screen width, all starting together with CubicIn.
		/// It then sets indexSection to -1 so inLoginViews accepts the next slide.
		/// </summary>
		private async Task outSignViews()
		{
			if (loginCardAnimationInProgress | indexSection != 1)
				return;

			loginCardAnimationInProgress = true;
			var signTitleAnim = sign_title.LayoutTo(new Rectangle(sign_title.X + gb.screenWidth, sign_title.Y, sign_title.Width, sign_title.Height), Animations.duration, Easing.CubicIn);
			var signCardAnim = signCard.LayoutTo(new Rectangle(signCard.X + gb.screenWidth, signCard.Y, signCard.Width, signCard.Height), Animations.duration, Easing.CubicIn);
			var loginInfoAnim = loginInfo.LayoutTo(new Rectangle(loginInfo.X + gb.screenWidth, loginInfo.Y, loginInfo.Width, loginInfo.Height), Animations.duration, Easing.CubicIn);
			var goLoginAnim = goLoginButton.LayoutTo(new Rectangle(goLoginButton.X + gb.screenWidth, goLoginButton.Y, goLoginButton.Width, goLoginButton.Height), Animations.duration, Easing.CubicIn);

			await signTitleAnim;
			await signCardAnim;
			await loginInfoAnim;
			await goLoginAnim;
			indexSection = -1;
			loginCardAnimationInProgress = false;
		}

		private async void showTerms(object sender, EventArgs e)
		{
			await inTermsView();
		}

		private async void hideTerms(object sender, EventArgs e)
		{
			await outTermsView();
		}

		/// <summary>
		/// Shares overlayActive with the forgot-password overlay, so the terms overlay cannot open
		/// over it. hide() runs before inAnim(true), so the entry animation starts from the state
		/// hide sets.
		/// </summary>
		private async Task inTermsView()
		{
			if (overlayActive)
				return;

			overlayActive = true;
			termsView.IsVisible = true;
			termsView.hide();
			await termsView.inAnim(true);
		}

		/// <summary>
		/// Clears the shared flag first, then waits for outAnim to finish before hiding the view.
		/// </summary>
		private async Task outTermsView()
		{
			if (!overlayActive)
				return;

			overlayActive = false;
			await termsView.outAnim();
			termsView.IsVisible = false;
		}
	}
}
