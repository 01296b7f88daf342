/*
 * Provides a scratch page of three stacked boxes, a button that starts a Twitter OAuth1 login, and
 * a chart filled with fixed sample data. A single toggle flag is shared by the two box tap
 * handlers. So each tap flips the state that the other handler reads next.
 */
using Plugin.InAppBilling;
using System;
using System.Threading.Tasks;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Essentials;
using Xamarin.Forms;
using footprint.Pages;

namespace footprint
{
    public class TestPage : ContentPage
	{
		/// <summary>
		/// Flipped by both click handlers. A tap on either box changes which branch the other box's
		/// next tap takes.
		/// </summary>
		private bool toggle = false;
		private Gradient gradient = default;
		private RelativeLayout layout;
		private MySkChart mychart;

		public TestPage ()
		{	
			NavigationPage.SetHasNavigationBar (this, false);
			layout = new RelativeLayout { BackgroundColor = Color.White };
			Content = layout;
			var box = new BoxView { BackgroundColor = Color.Gold };
			var box2 = new RBoxView {  
				BackgroundColor = Color.Green,
				BorderRadius = 200,
				StrokeThickness = 0,
				StrokeColor = Color.Transparent,
				StartColor = gb.secondaryColor,
				EndColor = gb.mainColor,
				HasShadow = true
			};
			
			var box3 = new BoxView { BackgroundColor = Color.Blue, Opacity = 0.1 };
			mychart = new MySkChart();

            LayoutTools.addChild(layout, box, LayoutTools._wr(100), LayoutTools._wr(100), LayoutTools._wr(100), LayoutTools._wr(100));
            LayoutTools.addChild(layout, box2, LayoutTools._wr(100), LayoutTools._wr(100), LayoutTools._wr(100), LayoutTools._wr(100));
            // Insets box3 by 10 on every side of the shared square: x and y gain 10, while width
            // and height lose 20.
            LayoutTools.addChild(layout, box3, LayoutTools._wr(100)+10, LayoutTools._wr(100)+10, LayoutTools._wr(100)-20, LayoutTools._wr(100)-20);

			var twitterLayoutB = new Button
			{
				Text = "Twitter login"
			};

			twitterLayoutB.Clicked += (sender2, ee) =>
			{
				Uri callbackUri = new Uri("footprintoauth://");
				// Every click builds a fresh authenticator and stores it in App.auth. The handlers
				// below are attached to that new instance.
				App.auth = new OAuth1Authenticator(
					"YOUR_TWITTER_CONSUMER_KEY",//consumerKey
					"YOUR_TWITTER_CONSUMER_SECRET",//consumerSecret
					new Uri("https://api.twitter.com/oauth/request_token"),//requestTokenUrl
					new Uri("https://api.twitter.com/oauth/authorize"),//authorizeUrl
					new Uri("https://api.twitter.com/oauth/access_token"),//accessTokenUrl
					callbackUri,//callbackUrl
					null,//getUsernameAsyncFunc
					true
				);


				App.auth.Completed += (object sender, AuthenticatorCompletedEventArgs e) =>
				{
					Core.dumpObject(e);
				};
				App.auth.Error += (object sender, AuthenticatorErrorEventArgs e) =>
				{
					Core.dumpObject(e);
				};
				var loginPresenter = new OAuthLoginPresenter();
				try
				{
					// Any exception thrown while presenting the login is caught and discarded, so
					// nothing further happens on failure.
					loginPresenter.Login(App.auth);
                } catch (Exception) { }
			};

            LayoutTools.addChild(layout, twitterLayoutB , LayoutTools._wr(0), LayoutTools._h(40), LayoutTools._wr(100), LayoutTools._wr(40));
            LayoutTools.addChild(layout, mychart,0, LayoutTools._h(377), LayoutTools._w(LayoutTools.widthRef), LayoutTools._h(290));

			Core.addClick(box, () =>
			{
				// With toggle false, the height loses 0 and the layout fills the screen. The flag
				// then becomes true, so the next tap shrinks the height by 300.
				layout.LayoutTo(new Rectangle(0, 0, gb.screenWidth, gb.screenHeight - (toggle? 300 : 0)), 500, Easing.BounceIn);
				toggle = !toggle;
			});
			
			Core.addClick(box2, () =>
			{
				box.LayoutTo(new Rectangle(LayoutTools._w(20), LayoutTools._h(20), LayoutTools._w(20), LayoutTools._w(20)), 500, Easing.CubicOut);
				// Scales to 5 when toggle is false and back to 1 when it is true.
				box2.ScaleTo(toggle ? 1 : 5, 1000, Easing.BounceIn);
				toggle = !toggle;
			});

			// Not awaited. createElements contains no await, so showDays runs before the
			// constructor returns.
			createElements();
		}


		private async Task createElements()
		{
			// Thirty values, each between 1 and 5.
			double[] values = { 1, 5, 1, 3, 1, 1, 2, 4, 3, 5, 5, 4, 4, 5, 4, 5, 4, 3, 1, 1, 3, 3, 3, 4, 4, 4, 4, 4, 4, 4 };
			mychart.showDays(values);
		}
	}

}
