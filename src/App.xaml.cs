/*
 * Starts the app: initializes Core and OneSignal push, opens MainPage or LoginPage inside a
 * NavigationPage, and on start and resume checks the iOS trial period and refreshes the chart.
 * purchaseExpire reads the stored Session's trial_end_date and shows at most one trial popup per
 * process, guarded by the static MessageHasBeenShown flag. refreshChartScreen only runs when
 * MainPage is on top showing a ChartView and no purchase request is being processed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using footprint.Pages;
using Newtonsoft.Json;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using DateTime = System.DateTime;
using Com.OneSignal;
using Com.OneSignal.Abstractions;

namespace footprint
{
    public class App : Application
    {
        public static OAuth1Authenticator auth;
        public static OAuth2Authenticator auth2;
        public static Task<bool> SendSocialDataTask;
        public static CancellationToken CancellationSendInfoToken;

        static bool MessageHasBeenShown;

        public App()
        {
            // Core.init runs first, before the login check and player-id update below use Core.
            Core.init();

            OneSignal.Current.StartInit("YOUR_ONESIGNAL_APP_ID").
                InFocusDisplaying(OSInFocusDisplayOption.Notification).
                EndInit();

            // The callback stores the OneSignal player id globally and sends it to Core only when
            // it is not empty.
            OneSignal.Current.IdsAvailable((playerID, pushToken) =>
            {
                gb.playerId = playerID;
                if (playerID != string.Empty)
                {
                    Core.updatePlayerId(playerID);
                }
            });

            Page page = null;
            NavigationPage navPage = new NavigationPage();

            // Only a return value of exactly 1 counts as logged in; any other value opens
            // LoginPage.
            if (Core.isLoggedin()==1)
            {
                page = new MainPage();
            }
            else
            {
                page = new LoginPage();
            }

            if(page == null)
            {
                page = new TestPage();
            }

            // The first page is pushed without animation so the app opens directly on it.
            navPage.PushAsync(page,false);

            MainPage = navPage;
        }

        protected override void OnStart()
        {
            purchaseExpire();
        }

        protected override void OnSleep()
        {

        }

        protected override void OnResume()
        {
            // refreshChartScreen is not awaited, so the trial check below does not wait for the
            // chart refresh to finish.
            refreshChartScreen();
            purchaseExpire();
        }

        /// <summary>
        /// Checks the trial on iOS only, and returns early when there is no stored session.
        /// </summary>
        public void purchaseExpire()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                var session = Storage.getSession();
                if (session == null) return;

                var trialEndDate = Convert.ToDateTime(session.trial_end_date);
                // TimeSpan.Days truncates toward zero. With 5 days 3 hours left, Days is 5. With
                // 12 hours left, or 12 hours past the end, Days is 0.
                var daysRemain = trialEndDate - DateTime.Now;

                // Once the trial is a full day or more past its end, no popup is shown.
                if (daysRemain.Days < 0) return;
                if (MessageHasBeenShown) return;

                // With 1 to 10 whole days left, the countdown reminder is shown.
                if (daysRemain.Days <= 10 && daysRemain.Days > 0)
                {
                    Core.showPopup("You have " + daysRemain.Days.ToString() + " Days remaining in your free trial period. Don’t forget to subscribe by hitting the " + "$" + " icon on the upper right corner of the screen.");
                    MessageHasBeenShown = true;
                    return;
                }

                // Days is 0 within one day on either side of trial_end_date, so the expired
                // message is shown in that window.
                if (daysRemain.Days == 0)
                {
                    Core.showPopup("Your free trial has expired; you are no longer able to view your score dollar value. Don’t miss out, subscribe by hitting the " + "$" + " icon on the upper right corner of the screen.");
                    MessageHasBeenShown = true;
                    return;
                }
            }
        }

        public async Task refreshChartScreen()
        {
            // Skipped while a purchase is processing, so a resume during the store flow does not
            // refresh the chart.
            if (!gb.processingAPurchaseRequest)
            {
                if (((NavigationPage)this.MainPage).CurrentPage is MainPage)
                {
                    var currentPage = ((NavigationPage)this.MainPage).CurrentPage as MainPage;
                    if (currentPage.currentView is ChartView)
                    {
                        await((ChartView)currentPage.currentView).refresh();
                    }
                }
            }
        }
    }
}
