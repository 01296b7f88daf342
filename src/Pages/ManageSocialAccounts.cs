/*
 * Shows a full-screen panel that lists the user's Twitter and Facebook accounts and lets the user
 * link, re-authenticate or unlink each one. The constructor builds and places the views, wires the
 * taps, then resets and hides the panel; inAnim shows it and calls setData to load account states
 * from the server. The per-platform state integers set by setData decide both the icon shown and
 * what a tap does, and each tap that may alter accounts reloads them through setData. The changes
 * flag, set by the tap handlers, is read by closeAction to ask an open MainPage to reload its
 * chart, and clear resets it.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using footprint.DataModels;

namespace footprint.Pages
{
	public class ManageSocialAccounts : RelativeLayout
	{
		Image close, twitterStateImage;
		BoxView closeArea;
		public FootprintButton dismiss;
		RBoxView bg;
		Label Title, twitterTitle, InstagramTitle, facebookTitle, twitterUserName, instagramUserName, facebookUserName;
		Image twitterB, instagramB, facebookB;
		/// <summary>
		/// isShown stops inAnim and dismiss from running twice; each tap flag drops a tap that
		/// arrives while an earlier async handler for the same platform is still awaiting.
		/// </summary>
		bool isShown, twitterTapInProgress, instaTapInProgress, faceTapInProgress;
		/// <summary>
		/// Server error text per platform, shown when a tap lands on a state other than -2, 0 or 1.
		/// </summary>
		string twitterMessage, instaMessage, faceMessage;

		/// <summary>
		/// Filled from the server's account_status: 0 shows the empty icon and a tap links the
		/// account, 1 shows the ok icon and a tap unlinks it, -2 asks to re-authenticate; setData
		/// sets -1 when the fetch fails.
		/// </summary>
		int twitterState = -1, instagramState = -1, facebookState = -1;

		ImageSource accountOk, accountEmpty, accountErr;

		/// <summary>
		/// While isLogin is true, the next closeAction pushes MainPage instead of hiding the panel;
		/// changes records whether a tap may have altered accounts.
		/// </summary>
		bool isLogin = true,changes;

		public ManageSocialAccounts()
		{
			createViews();
			addViews();
			addListeners();

			// The panel starts hidden at opacity 0 so that inAnim's FadeTo from 0 to 1 is visible;
			// clear also dims the icons.
			InputTransparent = false;
			clear();
			IsVisible = false;
			Opacity = 0;
		}

		private void createViews()
		{
			bg = new RBoxView()
			{
				StartColor = gb.secondaryColor,
				EndColor = gb.mainColor
			};

			close = new Image
			{
				Source = "btnCloseModal"
			};

			Title = new Label
			{
				Text = "MANAGE SOCIAL ACCOUNTS",
				FontFamily = gb.boldFont,
				FontSize = LayoutTools._h(15f),
				HorizontalTextAlignment = TextAlignment.Center
			};

			twitterTitle = new Label
			{
				Text = "TWITTER",
				FontFamily = gb.boldFont,
				FontSize = LayoutTools._h(14f),
				Opacity = 0.6,
				HorizontalTextAlignment = TextAlignment.Start
			};

			InstagramTitle = new Label
			{
				Text = "INSTAGRAM",
				FontFamily = gb.boldFont,
				FontSize = LayoutTools._h(14f),
				Opacity = 0.6,
				HorizontalTextAlignment = TextAlignment.Start
			};

			facebookTitle = new Label
			{
				Text = "FACEBOOK | INSTAGRAM",
				FontFamily = gb.boldFont,
				FontSize = LayoutTools._h(14f),
				Opacity = 0.6,
				HorizontalTextAlignment = TextAlignment.Start
			};

			twitterUserName = new Label
			{
				Text = "",
				FontFamily = gb.boldFont,
				FontSize = LayoutTools._h(22f),
				HorizontalTextAlignment = TextAlignment.Start,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			instagramUserName = new Label
			{
				Text = "",
				FontFamily = gb.boldFont,
				FontSize = LayoutTools._h(22f),
				HorizontalTextAlignment = TextAlignment.Start,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			facebookUserName = new Label
			{
				Text = "",
				FontFamily = gb.boldFont,
				FontSize = LayoutTools._h(22f),
				HorizontalTextAlignment = TextAlignment.Start,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			twitterStateImage = new Image
			{
				Source = "accept_blue"
			};

			accountOk = new FileImageSource { File = "button_white_ok" };
			accountErr = new FileImageSource { File = "button_white_err" };
			accountEmpty = new FileImageSource { File = "button_white_bg" };

			// The negative offset shifts all three account icons up and left by the same amount.
			double offset = -LayoutTools._w(8);
			twitterB = new Image
			{
				Source = accountOk,
				TranslationX = offset,
				TranslationY = offset
			};
			instagramB = new Image
			{
				Source = accountEmpty,
				TranslationX = offset,
				TranslationY = offset
			};
			facebookB = new Image
			{
				Source = accountEmpty,
				TranslationX = offset,
				TranslationY = offset
			};

			Image accept = new Image
			{
				Source = "accept"
			};

			dismiss = new FootprintButton(accept, LayoutTools._h(26));
		}

		private void addViews()
		{
			double tw = -11;
			// bg is added first so every later child draws above it.
			LayoutTools.addChildFitParent(this, bg, 0, 0, 1, 1);
			LayoutTools.addChild(this, Title, LayoutTools._w(0), LayoutTools._h(28), LayoutTools._w(LayoutTools.widthRef), LayoutTools._h(43));
			LayoutTools.addChild(this, twitterTitle, LayoutTools._w(47), LayoutTools._h(114), LayoutTools._w(283), LayoutTools._h(19));
			// tw is negative, so each handle row sits 11 reference units above its nominal top: 149 +
			// tw is 138.
			LayoutTools.addChild(this, twitterUserName, LayoutTools._w(47), LayoutTools._h(149 + tw), LayoutTools._w(258), LayoutTools._h(35));
			// The icon's height is scaled with _w like its width, while the label rows use _h.
			LayoutTools.addChild(this, twitterB, LayoutTools._w(302), LayoutTools._h(144), LayoutTools._w(41), LayoutTools._w(49));
			LayoutTools.addChild(this, facebookTitle, LayoutTools._w(47), LayoutTools._h(216), LayoutTools._w(283), LayoutTools._h(19));
			LayoutTools.addChild(this, facebookUserName, LayoutTools._w(47), LayoutTools._h(251 + tw), LayoutTools._w(258), LayoutTools._h(35));
			LayoutTools.addChild(this, facebookB, LayoutTools._w(302), LayoutTools._h(248), LayoutTools._w(41), LayoutTools._w(49));
			LayoutTools.addChild(this, dismiss, LayoutTools._w(274), LayoutTools._h(580), LayoutTools._w(56), LayoutTools._w(56));
		}

		private void addListeners()
		{
			dismiss.tap.Tapped += dismissAction;
			// The icon and the handle label of a platform share one handler, so either can be
			// tapped; that handler's in-progress flag stops a double run.
			Core.addClick(twitterB, twitterTapHandler);
			Core.addClick(facebookB, faceTapHandler);

			Core.addClick(twitterUserName, twitterTapHandler);
			Core.addClick(facebookUserName, faceTapHandler);
		}

		/// <summary>
		/// Get information about user's auth states, set UI accordingly
		/// </summary>
		/// <returns>The data.</returns>
		private async Task setData()
		{
			// States and labels are reset before the fetch so that a platform missing from the
			// response shows state 0 and "Not set".
			twitterState = 0;
			instagramState = 0;
			facebookState = 0;
			instagramUserName.Text = facebookUserName.Text = twitterUserName.Text = "Not set";

			Session session = Storage.getSession();
			// The overlay stays up for the whole network call and is hidden before the result is
			// used.
			await Core.overlayVisible();
			var resp = await APIServices.getSocialAccounts(session.fp_user_id);
			await Core.overlayVisible(false);
			// Item1 holds the account records and Item2 the call status with its success flag and
			// message.
			if (resp.Item2.success)
			{
				foreach (var s in resp.Item1)
				{
					// Platforms are matched by string code; if a code appears twice, the last
					// record wins.
					if (s.social_platform == "0")
					{
						twitterState = s.account_status;
						if (!string.IsNullOrEmpty(s.user_handle))
							twitterUserName.Text = s.user_handle;
						twitterMessage = s.error_message;
					}
					if (s.social_platform == "1")
					{
						facebookState = s.account_status;
						if (!string.IsNullOrEmpty(s.user_handle))
							facebookUserName.Text = s.user_handle;
						faceMessage = s.error_message;
					}
					if (s.social_platform == "2")
					{
						instagramState = s.account_status;
						if (!string.IsNullOrEmpty(s.user_handle))
							instagramUserName.Text = s.user_handle;
						instaMessage = s.error_message;
					}
				}
			}
			else
			{
				await Core.showPopup(resp.Item2.message);
				// On failure every state becomes -1, so all icons show the error image and taps
				// show the stored message.
				twitterState = instagramState = facebookState = -1;
			}

			//Update logos based on states
			if (twitterState == 0)
			{
				twitterB.Source = accountEmpty;
				twitterB.Opacity = 1;
			}
			if (twitterState == 1)
			{
				twitterB.Source = accountOk;
				twitterB.Opacity = 1;
			}
			if (twitterState < 0)
			{
				twitterB.Source = accountErr;
				twitterB.Opacity = 1;
			}

			if (instagramState == 0)
			{
				instagramB.Source = accountEmpty;
				instagramB.Opacity = 1;
			}
			if (instagramState == 1)
			{
				instagramB.Source = accountOk;
				instagramB.Opacity = 1;
			}
			if (instagramState < 0)
			{
				instagramB.Source = accountErr;
				instagramB.Opacity = 1;
			}

			if (facebookState == 0)
			{
				facebookB.Source = accountEmpty;
				facebookB.Opacity = 1;
			}
			if (facebookState == 1)
			{
				facebookB.Source = accountOk;
				facebookB.Opacity = 1;
			}
			if (facebookState < 0)
			{
				facebookB.Source = accountErr;
				facebookB.Opacity = 1;
			}
		}

		/// <summary>
		/// Resets states, messages, icons and the changes flag but not the handle labels; the next
		/// setData overwrites those.
		/// </summary>
		private void clear()
		{
			twitterState = 0;
			instagramState = 0;
			facebookState = 0;
			faceMessage = instaMessage = twitterMessage = "";

			twitterB.Source = instagramB.Source = facebookB.Source = accountEmpty;
			twitterB.Opacity = instagramB.Opacity = facebookB.Opacity = 0.6;

			changes = false;
		}

		private async void dismissAction(object sender, System.EventArgs e)
		{
			// Ignores the dismiss tap while the panel is hidden.
			if (!isShown)
				return;

			await closeAction();
		}

		public async Task inAnim()
		{
			if (isShown)
				return;

			// isShown is set before the first await, so a second call made during loading returns
			// at once; the panel becomes visible at opacity 0, loads data, then fades in.
			isShown = true;
			await Core.hideMenu(true);
			IsVisible = true;
			await setData();
			await this.FadeTo(1, Animations.duration);
		}

		private async void twitterTapHandler(object sender, System.EventArgs e)
		{
			if (twitterTapInProgress) return;
			twitterTapInProgress = true;
			// Worked example: state 0 opens the auth screen, then setData reloads, so the icon
			// turns to ok when the server reports 1.
			switch (twitterState)
			{
				case -2:
					if (await App.Current.MainPage.DisplayAlert("Re-authenticate", "Do you want to re-authenticate your twitter account?", "Continue", "Cancel"))
					{
						await Core.showSocialAccountAuth(socialPlatforms.twitter, true);
						changes = true;
						await setData();
					}
					break;
				case 0:
					await Core.showSocialAccountAuth(socialPlatforms.twitter, true);
					changes = true;
					await setData();
					break;
				case 1:
					//Tap existing account - unlink
					await unsetSocialAccount(2);
					changes = true;
					await setData();
					break;
				default:
					await Core.showPopup(twitterMessage);
					break;
			}
			twitterTapInProgress = false;
		}

		private async void instaTapHandler(object sender, System.EventArgs e)
		{
			if (instaTapInProgress) return;
			instaTapInProgress = true;
			switch (instagramState)
			{
				case -2:
					if (await App.Current.MainPage.DisplayAlert("Re-authenticate", "Do you want to re-authenticate your instagram account?", "Continue", "Cancel"))
						await Core.showSocialAccountAuth(socialPlatforms.instagram, true);
					break;
				case 0:
					await Core.showSocialAccountAuth(socialPlatforms.instagram, true);
					break;
				case 1:
					break;
				default:
					await Core.showPopup(instaMessage);
					break;
			}
			instaTapInProgress = false;
		}

		private async void faceTapHandler(object sender, System.EventArgs e)
		{
			if (faceTapInProgress) return;
			faceTapInProgress = true;
			// changes is set before the switch, so even a tap that only shows an error message
			// marks MainPage for a chart reload.
			changes = true;
			switch (facebookState)
			{
				case -2:
					if (await App.Current.MainPage.DisplayAlert("Re-authenticate", "Do you want to re-authenticate your facebook account?", "Continue", "Cancel"))
					{
						await Core.showSocialAccountAuth(socialPlatforms.facebook, true);
						changes = true;
						await setData();
					}
					break;
				case 0:
					await Core.showSocialAccountAuth(socialPlatforms.facebook, true);
					changes = true;
					await setData();
					break;
				case 1:
					//Tap existing account - unlink
					await unsetSocialAccount(1);
					changes = true;
					await setData();
					break;
				default:
					await Core.showPopup(faceMessage);
					break;
			}
			faceTapInProgress = false;
		}

		/// <summary>
		/// Decides whether the next closeAction navigates to MainPage or fades the panel out.
		/// </summary>
		public void islogin(bool loger)
		{
			isLogin = loger;
		}

		public async Task unsetSocialAccount(int socialAccountId)
		{
			// Only the "Remove" choice continues; Cancel or dismissing the sheet returns with
			// nothing changed.
			string resp = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Remove Social Account", "Cancel", "Remove", "");

			if (resp == "Remove")
			{
				int socialPlatform = -1;
				// Ids other than 1 or 2 return without touching storage or the server.
				switch (socialAccountId)
				{
					case 1:
						socialPlatform = 1;
						break;
					case 2:
						socialPlatform = 0;
						break;
					default:
						return;
				}
				List<SocialAccountData> socialAccountData = Storage.getSocialAccountsData();
				// The record for the chosen platform has every credential field null and status 0,
				// and it is merged into the stored list.
				Core.addsocialAccountData(socialAccountData, new SocialAccountData()
				{
					social_platform = socialPlatform.ToString(),
					social_network_user_id = null,
					user_handle = null,
					user_token = null,
					user_secret = null,
					oauth_token = null,
					oauth_secret = null,
					account_status = 0
				});
				Core.dumpObject(socialAccountData);

				//Call server
				await Core.overlayVisible();
				// The updated list is written to Storage only after the server accepts it; on
				// failure a popup is shown and the stored list is not saved.
				bool serverResp = await Core.sendSocialAccountData(socialAccountData);
				await Core.overlayVisible(false);
				if (serverResp)
					Storage.saveSocialAccountsData(socialAccountData);
				else
					await Core.showPopup("An error occurred, please try again later.");
			}
		}

		public async Task closeAction()
		{
			// The login path clears isLogin and pushes MainPage, leaving isShown, visibility and
			// the changes flag unchanged.
			if (isLogin)
			{
				isLogin = false;
				await Navigation.PushAsync(new MainPage());
			}
			else
			{
				await this.FadeTo(0, Animations.duration);
				isShown = false;
				if (changes)
				{
					// Expects the app's main page to be a NavigationPage; the cast throws
					// otherwise. reloadChart is only set when its current page is a MainPage.
					Page page = ((NavigationPage)App.Current.MainPage).CurrentPage;
					if (page is MainPage)
						((MainPage)page).reloadChart = true;
				}
				// clear runs after the fade so the icons do not visibly dim while the panel is
				// still showing.
				clear();
				await Core.hideMenu(false);
				IsVisible = false;
			}
		}

		private async Task<bool> checkAccounts()
		{
			await setData();
			if (twitterState == 1 | facebookState == 1)
			{
				return true;
			}
			await Core.showPopup("At least one account needed");
			return false;
		}
	}
}
