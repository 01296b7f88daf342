/*
 * Checks the premium dollar-value feature against a fake in-app billing store and the fake server.
 * The dollar value stays hidden unless the server confirms a subscription, and resuming the app
 * reruns both the chart refresh and the trial reminder.
 */
using System;
using System.Linq;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xunit;

namespace footprint.Tests
{
    public class StoreTests : AppTest
    {
        /// <summary>
        /// The chart's dollar value: the screen-wide label where the medal is.
        /// </summary>
        bool dollarValueShown() => phone.Items().Any(i => i.Text != null && i.Text.StartsWith("$") && i.Bounds.Width >= 370);

        [Fact]
        public void the_offer_shows_the_stores_product_unlock_stays_unpaid_and_cancel_closes()
        {
            // Registers the iOS subscription product in the fake store, so the offer dialog can
            // show its name and description.
            CrossInAppBilling.Current.AddProduct(new InAppBillingProduct
            {
                ProductId = gb.subscriptionItemIdiOS, Name = "FootPrint Premium", LocalizedPrice = "$5.99", Description = "Your score in dollars"
            });
            onMainPage();
            Assert.False(dollarValueShown());
            phone.Tap("ico_dollar");
            seen("FootPrint Premium");
            seen("Your score in dollars");
            // Unlocking here leaves no lasting purchase: no request stays in progress, the offer
            // stays open and the value stays hidden.
            phone.Tap("Unlock Feature");
            Assert.False(gb.processingAPurchaseRequest);
            seen("FootPrint Premium");
            Assert.False(dollarValueShown());
            phone.Tap("Cancel");
            phone.settle();
            notSeen("FootPrint Premium");
        }

        [Fact]
        public void a_purchase_the_server_does_not_confirm_keeps_the_dollar_value_hidden()
        {
            // A store purchase exists locally, yet the server's subscription check returns false,
            // so the value stays hidden.
            CrossInAppBilling.Current.AddPurchase(new InAppBillingPurchase { ProductId = gb.subscriptionItemIdiOS, PurchaseToken = "token" });
            onMainPage();
            Assert.False(Core.checkSubscription().GetAwaiter().GetResult());
            Assert.False(dollarValueShown());
        }

        [Fact]
        public void resume_refreshes_the_chart_and_repeats_the_trial_check()
        {
            // Resets the private shown-once trial flag, as freshProcess does elsewhere, so the
            // reminder can appear on resume.
            typeof(App).GetField("MessageHasBeenShown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            var session = onMainPageWithoutAccount();
            seen("BRONZE");
            notSeen("free trial");

            // Links an account and sets a trial ending in three days plus an hour, saved before
            // the app sleeps so that resume picks up both changes.
            linkTwitter(session);
            session.trial_end_date = DateTime.Now.AddDays(3).AddHours(1).ToString("yyyy-MM-dd HH:mm:ss");
            Storage.saveSession(session);
            phone.Sleep();
            phone.Resume();
            seen("You have 3 Days remaining");
            phone.Tap("popup_accept");
            seen("Congratulations");
            phone.Tap("accept");
            seen("GOLD");
        }
    }
}
