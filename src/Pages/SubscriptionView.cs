/*
 * Shows a dimmed overlay with a popup that offers a subscription, with an unlock button and a
 * cancel button. show() resets the view, awaits Core.hideMenu(true) and loads the store product so
 * that its name, localized price and description replace the placeholder texts, then fades in. A
 * tap on the unlock box starts a purchase through Core.PurchaseSubscription, guarded by
 * purchaseInProgress. On success, if the parent is a ChartView, its subscription animation starts
 * and the popup dismisses itself. The button labels ignore input, so taps fall through to the fill
 * boxes beneath them.
 */
using footprint;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using footprint;
using System.Collections.Generic;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;

namespace footprint.Pages
{
    public class SubscriptionView: RelativeLayout
    {
        Label title;
        Label desc;
        Label freeDays;
        Label price;
        Label perMonth;
        Label cancel;
        Label purchaseItem;

        BoxView unlockFill;
        BoxView cancelFill;

        RBoxView popupBg;
        Image roundBg;
        Image footPrintLogo;
        /// <summary>
        /// Set while a purchase is running so that further unlock taps are ignored. It is reset
        /// once the purchase call and the overlay calls have completed.
        /// </summary>
        bool purchaseInProgress;
        public SubscriptionView()
        {
            InputTransparent = false;
            createViews();
            addViews();
            addListeners();
            initState();
        }

        void createViews()
        {
            // The layout's own background is tinted at 70% alpha, which dims whatever lies behind
            // the popup.
            BackgroundColor = Color.FromHex("#6F86D6").MultiplyAlpha(0.7);
            popupBg = new RBoxView() { BackgroundColor = Color.White, BorderRadius = LayoutTools._w(6) };
            unlockFill = new BoxView() { BackgroundColor = Color.FromHex("48C6EF") };
            cancelFill = new BoxView() { BackgroundColor = Color.Transparent };

            title = new Label()
            {
                FontFamily = gb.boldFont,
                FontSize = LayoutTools._h(18),
                Text = "MAKE IT BETTER",
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White
            };

            desc = new Label()
            {
                FontFamily = gb.regularFont,
                FontSize = LayoutTools._h(11),
                Opacity = 0.6,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Unlock feature to see your footprint score in dollars!!",
                TextColor = Color.White
            };

            // The text depends on the platform: on iOS this line and the price and perMonth labels
            // read "Only", "$5.99" and "for 6 months", and elsewhere they read a trial line,
            // "$0.99" and "per month". loadDetails can replace the price, but freeDays and
            // perMonth keep these texts.
            freeDays = new Label()
            {
                FontFamily = gb.boldFont,
                FontSize = LayoutTools._h(12),
                Opacity = 0.6,
                Text = Device.RuntimePlatform == "iOS" ? "Only" : "10 days free trial",
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            };

            price = new Label()
            {
                FontFamily = gb.boldFont,
                FontSize = LayoutTools._h(30),
                Text = Device.RuntimePlatform == "iOS" ? "$5.99" : "$0.99",
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("5DA4E2")
            };

            perMonth = new Label()
            {
                FontFamily = gb.regularFont,
                FontSize = LayoutTools._h(12),
                Opacity = 0.6,
                VerticalTextAlignment = TextAlignment.Start,
                Text = Device.RuntimePlatform == "iOS" ? "for 6 months" : "per month",
                TextColor = Color.Black.MultiplyAlpha(0.4)
            };

            cancel = new Label()
            {
                FontFamily = gb.regularFont,
                FontSize = LayoutTools._h(12),
                Text = "Cancel",
                TextColor = Color.DarkGray,
                InputTransparent = true
            };

            purchaseItem = new Label()
            {
                FontFamily = gb.blackFont,
                FontSize = LayoutTools._h(12),
                Text = "Unlock Feature",
                TextColor = Color.White,
                InputTransparent = true
            };
            roundBg = new Image
            {
                Source = "shapeBg",
                Aspect = Aspect.AspectFit
            };

            footPrintLogo = new Image
            {
                Source = "FootLogo",
                
            };

            cancel.TextColor = Color.DarkGray;
            cancel.InputTransparent = true;

            purchaseItem.TextColor = Color.White;
            purchaseItem.InputTransparent = true;
        }

        void addViews()
        {
            //add views
            LayoutTools.addChild(this, popupBg, LayoutTools._w(37), LayoutTools._h(183), LayoutTools._w(301), LayoutTools._h(340));
            // Children added later are drawn over earlier ones, so the order is popup background,
            // logo, round shape and then the texts on top.
            LayoutTools.addChild(this, footPrintLogo, LayoutTools._w(200), LayoutTools._h(220), LayoutTools._w(144), LayoutTools._h(277.5));
            LayoutTools.addChild(this, roundBg, LayoutTools._w(36), LayoutTools._h(145), LayoutTools._w(302), LayoutTools._h(180));

            LayoutTools.addChild(this, title, LayoutTools._w(80), LayoutTools._h(200), LayoutTools._w(216), LayoutTools._h(30));
            LayoutTools.addChild(this, desc, LayoutTools._w(68), LayoutTools._h(222), LayoutTools._w(236), LayoutTools._h(54));
            LayoutTools.addChild(this, freeDays, LayoutTools._w(80), LayoutTools._h(330), LayoutTools._w(216), LayoutTools._h(18));
            LayoutTools.addChild(this, price, LayoutTools._w(68), LayoutTools._h(345), LayoutTools._w(229), LayoutTools._h(51));
            LayoutTools.addChild(this, perMonth, LayoutTools._w(107), LayoutTools._h(396), LayoutTools._w(159), LayoutTools._h(18));

            // Each fill box is added before its label. The label is drawn above it but ignores
            // input, so the box receives the click.
            LayoutTools.addChild(this, cancelFill, LayoutTools._w(37), LayoutTools._h(482), LayoutTools._w(301), LayoutTools._h(40));
            LayoutTools.addChild(this, cancel, LayoutTools._w(112), LayoutTools._h(480), LayoutTools._w(151), LayoutTools._h(44));
            LayoutTools.addChild(this, unlockFill, LayoutTools._w(37), LayoutTools._h(442), LayoutTools._w(301), LayoutTools._h(40));
            LayoutTools.addChild(this, purchaseItem, LayoutTools._w(112), LayoutTools._h(440), LayoutTools._w(151), LayoutTools._h(44));
        }

        void addListeners()
        {
            //clickListener
            Core.addClick(cancelFill, dismiss);
            Core.addClick(unlockFill, purchaseItemHandler);
        }

        public async void purchaseItemHandler(Object sender, EventArgs e)
        {
            // Returns at once if a purchase is already running, so a double tap cannot start a
            // second store purchase.
            if (purchaseInProgress) return;
            purchaseInProgress = true;
            await Core.overlayVisible(true);
            // The product id is chosen by platform, and the same id is used in loadDetails. The
            // result is nullable, and only true counts as success; null or false leaves the popup
            // open.
            bool? result = await Core.PurchaseSubscription(Device.RuntimePlatform == "iOS" ? gb.subscriptionItemIdiOS : gb.subscriptionItemIdAndroid, "payload");
            await Core.overlayVisible(false);
           
            if (result != null && (bool)result == true)
            {
                // The success path acts only when the direct parent is a ChartView. Under any
                // other parent the popup stays open after a successful purchase.
                if (this.Parent is ChartView)
                {
                    ((ChartView)Parent).startSubscriptionAnimation();
                    dismiss(null, null);
                }
            }
            purchaseInProgress = false;
        }
        void initState()
        {
            Opacity = 0;
            IsVisible = false;
        }

        /// <summary>
        /// loadDetails is awaited before IsVisible is set, so the store texts are already in place
        /// when the popup appears.
        /// </summary>
        public async Task show()
        {
            initState();
            await Core.hideMenu(true);
            await loadDetails();
            IsVisible = true;
            await this.FadeTo(1, Animations.duration);
        }
        async Task loadDetails()
        {
            // These overlayVisible calls are not awaited, so the product request starts without
            // waiting for the overlay call to finish.
            Core.overlayVisible(true);
            List<InAppBillingProduct> currentSubscriptionItem = await Core.GetProductDetails(ItemType.Subscription, new string[] { Device.RuntimePlatform == "iOS" ? gb.subscriptionItemIdiOS : gb.subscriptionItemIdAndroid });
            // If the lookup returns null or an empty list, the texts set in createViews stay. Only
            // the first product in the list is used.
            if (currentSubscriptionItem != null && currentSubscriptionItem.Count > 0)
            {
                title.Text = currentSubscriptionItem[0].Name;
                price.Text = currentSubscriptionItem[0].LocalizedPrice;
                desc.Text = currentSubscriptionItem[0].Description;
            }
            Core.overlayVisible(false);
        }

        /// <summary>
        /// Runs the menu call and the fade-out together, and hides the view only after both have
        /// completed.
        /// </summary>
        public async void dismiss(Object sender, EventArgs e)
        {
            Task taskMenu = Core.hideMenu(false);
            Task<bool>  taskFade = this.FadeTo(0, Animations.duration);
            await taskMenu;
            await taskFade;
            IsVisible = false;
        }



    }
}
