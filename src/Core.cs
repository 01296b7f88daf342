/*
 * Static helpers that pages call for app-wide work. init copies the screen size into gb, which
 * LayoutTools needs before it can scale anything, and then starts the API services. Popups and the
 * busy layer go into the overlays of the visible page, and only a page that implements IOverlay
 * shows them. The session and social-account lists live in Storage, and most server calls read
 * fp_user_id from the saved session, so those calls need a logged-in user. Social sign-in runs
 * through Xamarin.Auth and then the server, and each store method disconnects from billing in a
 * finally block whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using footprint.DataModels;
using footprint.Pages;
using footprint.Views.Overlays;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;

namespace footprint
{
    /// <summary>
    /// The app's glue: start-up, taps, popups, the busy overlay, field checks, session, social
    /// accounts and the store.
    /// </summary>
    public static class Core
    {
        /// <summary>
        /// Built on the first overlayVisible call and then reused; it moves from page to page
        /// instead of being rebuilt.
        /// </summary>
        static RelativeLayout busyLayer;

        /// <summary>
        /// Must run before any LayoutTools._w or _h call, because those multiply by gb.screenWidth
        /// and gb.screenHeight, which stay 0 until set here.
        /// </summary>
        public static void init()
        {
            var utilities = DependencyService.Get<IUtilities>();
            gb.screenWidth = utilities.screenWidth();
            gb.screenHeight = utilities.screenHeight();
            APIServices.initAPIServices();
        }

        /// <summary>
        /// Returns 1 or 0, not a bool. Logged in means a session file exists and deserializes to a
        /// non-null Session.
        /// </summary>
        public static int isLoggedin()
        {
            return Storage.getSession() != null ? 1 : 0;
        }

        public static async Task updatePlayerId(string playerId)
        {
            // Does nothing when logged out or when the id is null or empty, so it can be called as
            // soon as a push id arrives.
            if (isLoggedin() == 1 && !string.IsNullOrEmpty(playerId))
                await APIServices.updatePlayerId(Storage.getSession().fp_user_id, playerId);
        }

        #region Views

        /// <summary>
        /// Each call adds another recognizer, so calling it twice on one view runs both handlers on
        /// every tap.
        /// </summary>
        public static void addClick(View view, EventHandler handler)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += handler;
            view.GestureRecognizers.Add(tap);
        }

        public static void addClick(View view, Action action)
        {
            // Wraps the action in a handler that ignores sender and args.
            addClick(view, (sender, e) => action());
        }

        public static async Task scaleOnTap(View view)
        {
            if (view == null)
                return;
            // Shrinks to 90% over 50 ms and then grows back over 50 ms, so the task ends after
            // about 100 ms.
            await view.ScaleTo(0.9, 50);
            await view.ScaleTo(1, 50);
        }

        static Page currentPage()
        {
            var page = Application.Current?.MainPage;
            // Inside a NavigationPage the visible page is its CurrentPage; otherwise it is
            // MainPage itself, or null when there is no application.
            return page is NavigationPage navigationPage ? navigationPage.CurrentPage : page;
        }

        public static Task showPopup(string message)
        {
            return showPopup(null, message);
        }

        /// <summary>
        /// Ends when the user taps the popup's button.
        /// </summary>
        public static async Task showPopup(string title, string message)
        {
            // If the visible page does not implement IOverlay, nothing is shown and the task ends
            // at once.
            if (!(currentPage() is IOverlay page))
                return;
            var popup = new PoupView();
            // setMessage returns an object whose Task is awaited below; the popup completes it
            // when its button is tapped.
            var result = popup.setMessage(message, title);
            var popupOverlay = page.getPupupOverlay();
            // Placed in design units on the 375 x 667 reference: x 46, y 233, size 283 x 200. On a
            // screen 750 wide, x becomes 46 * 750 / 375 = 92.
            LayoutTools.addChild(popupOverlay, popup, LayoutTools._w(46), LayoutTools._h(233), LayoutTools._w(283), LayoutTools._h(200));
            await popup.animeteIn();
            try
            {
                // A cancelled task is handled like a tap, so the popup still animates out and is
                // removed.
                await result.Task;
            }
            catch (TaskCanceledException) { }
            await popup.animeteOut();
            // Removing the last child makes the popup overlay let taps through again (see
            // LayoutTools.newOverlay).
            popupOverlay.Children.Remove(popup);
            popup.Dispose();
        }

        /// <summary>
        /// A busy layer over the current page that takes every tap while shown.
        /// </summary>
        public static async Task overlayVisible(bool visible = true, bool transparent = false)
        {
            // The spinner sits in the middle tenth of the layer: x and y at 45%, width and height
            // 10%.
            if (busyLayer == null)
            {
                busyLayer = new RelativeLayout();
                LayoutTools.addChildFitParent(busyLayer, new ActivityIndicator { IsRunning = true, Color = Color.White }, 0.45, 0.45, 0.1, 0.1);
            }
            (busyLayer.Parent as RelativeLayout)?.Children.Remove(busyLayer);
            // The layer has just been detached from whichever page held it. So visible false hides
            // it, and visible true moves it onto the current page. If that page is not an
            // IOverlay, the layer stays detached.
            if (visible && currentPage() is IOverlay page)
            {
                // Transparent mode blocks taps in the same way, only without the 30% black dim.
                busyLayer.BackgroundColor = transparent ? Color.Transparent : Color.Black.MultiplyAlpha(0.3);
                LayoutTools.addChildFitParent(page.getOverlay(), busyLayer);
            }
        }

        public static async Task hideMenu(bool hide)
        {
            // Does nothing unless the visible page is MainPage.
            if (currentPage() is MainPage mainPage)
                await mainPage.hideMenu(hide);
        }

        #endregion

        #region Checks

        public static bool checkEmailEntry(string email)
        {
            return email != null && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static bool checkPlainEntry(string text)
        {
            // False for null, empty or whitespace-only text.
            return !string.IsNullOrWhiteSpace(text);
        }

        public static bool checkPasswordEntry(string password)
        {
            // Passwords get the same check as plain text, so any non-blank value passes.
            return checkPlainEntry(password);
        }

        #endregion

        public static void dumpObject(object obj)
        {
            // Reference loops are skipped instead of throwing, so objects that point back to their
            // parents can still be dumped.
            DependencyService.Get<IUtilities>().WriteLine(JsonConvert.SerializeObject(obj, Formatting.Indented,
                new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
        }

        public static async Task logOut()
        {
            // Serializing null writes the JSON text null, which loads back as null, so isLoggedin
            // returns 0 afterwards.
            Storage.saveSession(null);
            Storage.saveSocialAccountsData(null);
            // Replacing MainPage drops the whole navigation stack, so the user cannot navigate
            // back to a logged-in page.
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }

        #region Social accounts

        public static async Task checkSocialAccounts(bool showLastStep)
        {
            // Item1 is the server's account list. The stored list is replaced only when that list
            // is not null.
            var resp = await APIServices.getSocialAccounts(Storage.getSession().fp_user_id);
            if (resp.Item1 != null)
                Storage.saveSocialAccountsData(resp.Item1);
            // Linked means at least one account has account_status 1. A null list counts as not
            // linked.
            bool linked = resp.Item1 != null && resp.Item1.Any(account => account.account_status == 1);
            // The last login step is shown only when asked for, when nothing is linked and when
            // the login page is on screen.
            if (!linked && showLastStep && currentPage() is LoginPage loginPage)
                await loginPage.showLastStep();
        }

        public static async Task showSocialAccountAuth(socialPlatforms platform, bool send)
        {
            Authenticator authenticator;
            // Twitter uses OAuth 1 and is held in App.auth. Facebook and Instagram use OAuth 2 and
            // are held in App.auth2.
            if (platform == socialPlatforms.twitter)
            {
                App.auth = new OAuth1Authenticator(
                    "YOUR_TWITTER_CONSUMER_KEY",
                    "YOUR_TWITTER_CONSUMER_SECRET",
                    new Uri("https://api.twitter.com/oauth/request_token"),
                    new Uri("https://api.twitter.com/oauth/authorize"),
                    new Uri("https://api.twitter.com/oauth/access_token"),
                    new Uri("footprintoauth://"),
                    null,
                    true);
                authenticator = App.auth;
            }
            else
            {
                // Any platform other than facebook gets the Instagram settings.
                App.auth2 = platform == socialPlatforms.facebook
                    ? new OAuth2Authenticator("YOUR_FACEBOOK_APP_ID", "public_profile,user_posts",
                        new Uri("https://www.facebook.com/dialog/oauth/"), new Uri("footprintoauth://"), null, true)
                    : new OAuth2Authenticator("YOUR_INSTAGRAM_CLIENT_ID", "basic",
                        new Uri("https://api.instagram.com/oauth/authorize/"), new Uri("footprintoauth://"), null, true);
                authenticator = App.auth2;
            }

            // Lets this method wait until one of the two events fires. TrySetResult ignores any
            // later result, so a second event cannot throw.
            var done = new TaskCompletionSource<bool>();
            authenticator.Completed += async (sender, e) =>
            {
                try
                {
                    if (e.IsAuthenticated)
                        await saveSocialAccount(platform, e.Account, send);
                }
                finally
                {
                    // The finally block ends the wait even when saving throws.
                    done.TrySetResult(e.IsAuthenticated);
                }
            };
            authenticator.Error += async (sender, e) =>
            {
                // The wait ends only after the error popup has been dismissed.
                await showPopup(e.Message);
                done.TrySetResult(false);
            };
            new OAuthLoginPresenter().Login(authenticator);
            // The true or false outcome is awaited but not returned to the caller.
            await done.Task;
        }

        static async Task saveSocialAccount(socialPlatforms platform, Account account, bool send)
        {
            var properties = account.Properties;
            string token, secret = null, expireDate = null;
            // Twitter gives an oauth_token pair with no expiry. The OAuth 2 providers give
            // access_token and expires_in, a number of seconds. If a key is missing, the indexer
            // throws.
            if (platform == socialPlatforms.twitter)
            {
                token = properties["oauth_token"];
                secret = properties["oauth_token_secret"];
            }
            else
            {
                token = properties["access_token"];
                // The expiry becomes an absolute UTC time. For example, expires_in 3600 at
                // 10:00:00 UTC gives "…11:00:00" in yyyy-MM-dd HH:mm:ss form. double.Parse uses
                // the current culture.
                expireDate = DateTime.UtcNow.AddSeconds(double.Parse(properties["expires_in"])).ToString("yyyy-MM-dd HH:mm:ss");
            }
            // Starts from the stored list, or from an empty list when nothing is saved.
            var accounts = Storage.getSocialAccountsData();
            // The platform code is the enum number as text. The user id comes from the provider's
            // user_id when present, else from the username. The same token and secret fill both
            // the user_ and the oauth_ fields.
            addsocialAccountData(accounts, new SocialAccountData
            {
                social_platform = ((int)platform).ToString(),
                social_network_user_id = properties.TryGetValue("user_id", out var userId) ? userId : account.Username,
                user_handle = account.Username,
                user_token = token,
                user_secret = secret,
                oauth_token = token,
                oauth_secret = secret,
                token_expire_date = expireDate,
                account_status = 1
            });
            // With send set, the list is stored locally only after the server accepts it; if the
            // server refuses, nothing is stored. Without send, the list is stored at once.
            if (send && !await sendSocialAccountData(accounts))
            {
                await showPopup("An error occurred, please try again later.");
                return;
            }
            Storage.saveSocialAccountsData(accounts);
        }

        /// <summary>
        /// Replaces the entry of the same platform, else adds it.
        /// </summary>
        public static void addsocialAccountData(List<SocialAccountData> accounts, SocialAccountData account)
        {
            // Keeps one entry per platform. Matching is on the social_platform text, so a new "0"
            // entry replaces an earlier twitter one.
            int index = accounts.FindIndex(a => a.social_platform == account.social_platform);
            if (index >= 0)
                accounts[index] = account;
            else
                accounts.Add(account);
        }

        public static async Task<bool> sendSocialAccountData(List<SocialAccountData> accounts)
        {
            var resp = await APIServices.SetSocialAccounts(Storage.getSession().fp_user_id, accounts);
            // The result is the success flag of the server reply in Item1.
            return resp.Item1.success;
        }

        #endregion

        #region Store

        static string subscriptionItemId()
        {
            // Each platform sells its own subscription id.
            return Device.RuntimePlatform == Device.iOS ? gb.subscriptionItemIdiOS : gb.subscriptionItemIdAndroid;
        }

        /// <summary>
        /// Null when the store cannot be reached.
        /// </summary>
        public static async Task<List<InAppBillingProduct>> GetProductDetails(ItemType itemType, string[] productIds)
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                // A failed connection or any exception gives null. The finally block disconnects
                // in every case, including this early return.
                if (!await billing.ConnectAsync(itemType))
                    return null;
                // If the store returns no product list, the result is also null.
                return (await billing.GetProductInfoAsync(itemType, productIds))?.ToList();
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// True only when the server confirms the purchase token; null when the store cannot be
        /// reached.
        /// </summary>
        public static async Task<bool?> PurchaseSubscription(string productId, string payload)
        {
            // The flag stays set for the whole purchase and is cleared in the finally block,
            // whatever the outcome.
            gb.processingAPurchaseRequest = true;
            var billing = CrossInAppBilling.Current;
            try
            {
                if (!await billing.ConnectAsync(ItemType.Subscription))
                    return null;
                var purchase = await billing.PurchaseAsync(productId, ItemType.Subscription, payload);
                // A purchase that comes back null counts as not bought (false), not as an
                // unreachable store (null).
                if (purchase == null)
                    return false;
                // A purchase from the store is not enough: the result is what the server says
                // about its token.
                return await checkReceipt(purchase);
            }
            catch (InAppBillingPurchaseException)
            {
                // Purchase errors, such as the user cancelling, give false; any other exception
                // gives null.
                return false;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                await billing.DisconnectAsync();
                gb.processingAPurchaseRequest = false;
            }
        }

        public static async Task<bool?> checkSubscription()
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                if (!await billing.ConnectAsync(ItemType.Subscription))
                    return null;
                var purchases = await billing.GetPurchasesAsync(ItemType.Subscription);
                if (purchases == null)
                    return null;
                // Only purchases of this platform's subscription id are checked. The first one the
                // server confirms gives true; if none is confirmed, or there are none, the result
                // is false.
                foreach (var purchase in purchases.Where(p => p.ProductId == subscriptionItemId()))
                {
                    if (await checkReceipt(purchase))
                        return true;
                }
                return false;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        static async Task<bool> checkReceipt(InAppBillingPurchase purchase)
        {
            // Sends the purchase token with the user id, so it needs a saved session.
            var resp = await APIServices.checkReceitp(Storage.getSession().fp_user_id, purchase.PurchaseToken);
            return resp.Item1.success;
        }

        #endregion
    }
}
