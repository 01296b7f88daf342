/*
 * The root page. It builds its layer layouts and the menu overlay through
 * LayoutTools.initPageStructure, then swaps three reusable content views in and out of _layout,
 * showing the chart view on first appearance. Every menu tap handler uses one shared in-progress
 * flag and disables the menu icons. It then collapses the menu while the new view animates in, and
 * waits for both before accepting another tap. The chart handlers also set MySkChart's static
 * per-network flags, reload data when reloadChart is set, and pick a social view index before
 * showing the chart. Through IOverlay the page exposes its overlay layers and fades the menu in or
 * out.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using footprint;

namespace footprint.Pages
{
    public class MainPage : ContentPage, IOverlay
    {
        public RelativeLayout _container;
        public RelativeLayout _layout;
        public RelativeLayout _popupOverlay;
        public RelativeLayout _overlay;
        public MenuView _menuOverlay;

        private ChartView chartView;
        private ProfileView profileView;
        private TermsView termsView;

        /// <summary>
        /// Shared by all six menu handlers. It is set before any await, so a tap during a running
        /// collapse and transition returns immediately.
        /// </summary>
        private bool menuNavigationInProgress;

        /// <summary>
        /// Holds the view currently in _layout. Each in*View method compares against it to skip
        /// re-entering the same view, and outCurrentView removes it.
        /// </summary>
        public View currentView = null;
        /// <summary>
        /// When true, the next chart menu tap reloads chart data for the stored session before
        /// drawing, then clears this flag.
        /// </summary>
        public bool reloadChart = false;

        /// <summary>
        /// Ensures appearingOnce runs only on the first OnAppearing, not each time the page
        /// reappears.
        /// </summary>
        private bool appearing = true;

        private int viewIndex = -1;

        public MainPage()
        {
            LayoutTools.initPageStructure(this, out _container, out _layout, out _popupOverlay, out _overlay, out _menuOverlay, false);
            BackgroundColor = Color.White;

            // Created once and reused, so each view keeps its state across menu navigation; only
            // its membership in _layout changes.
            chartView = new ChartView();
            profileView = new ProfileView();
            termsView = new TermsView();

            addListeners();
        }

        private void addListeners() {
            Core.addClick(_menuOverlay.profile, menuProfileHandler);
            Core.addClick(_menuOverlay.chart, menuChartHandler);
            Core.addClick(_menuOverlay.settings, menuTermsHandler);

            Core.addClick(_menuOverlay.twChart, twChartHandler);
            Core.addClick(_menuOverlay.inChart, inChartHandler);
            Core.addClick(_menuOverlay.fbChart, fbChartHandler);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (appearing)
            {
                // Not awaited. The flag is cleared as soon as the call reaches its first await, so
                // a later OnAppearing cannot start it again.
                appearingOnce();
                appearing = false;
            }
            
        }

        private async void appearingOnce() {
            await inMainPage();
            await inChartView(true);
        }

        private async Task inMainPage()
        {
            
        }

        /// <summary>
        /// Order matters. The old view is animated out and removed first, then the chart fills
        /// _layout and is hidden before inAnim runs. reload is passed through: appearingOnce uses
        /// true, while the menu handlers pass false because they have already updated the chart
        /// themselves.
        /// </summary>
        private async Task inChartView(bool reload = true)
        {
             if (currentView == chartView)
                 return;
            
            await outCurrentView();
            currentView = chartView;

            LayoutTools.addChildFitParent(_layout, chartView, 0, 0, 1, 1);
            // Hiding first makes the entrance animation start from the view's hidden state instead
            // of briefly showing it fully.
            chartView.hide();
            await chartView.inAnim(reload);
        }

        private async Task inProfileView() {
            if (currentView == profileView)
                return;

            await outCurrentView();
            currentView = profileView;

            LayoutTools.addChildFitParent(_layout, profileView, 0, 0, 1, 1);
            profileView.hide();
            await profileView.inAnim();
        }

        private async Task inTermsView() {
            if (currentView == termsView)
                return;

            await outCurrentView();
            currentView = termsView;

            LayoutTools.addChildFitParent(_layout, termsView, 0, 0, 1, 1);
            termsView.hide();
            await termsView.inAnim();
        }

        /// <summary>
        /// Null on the very first navigation. Only views implementing AnimInOut get an exit
        /// animation; any other view is removed at once.
        /// </summary>
        private async Task outCurrentView() {
            if (currentView == null)
                return;
            if (currentView is AnimInOut)
                await ((AnimInOut)currentView).outAnim();
            _layout.Children.Remove(currentView);
        }

        #region menuTapActions
        private async void menuProfileHandler(object sender, EventArgs e) {
            if (menuNavigationInProgress)
                return;
            
            menuNavigationInProgress = true;
            Core.scaleOnTap(sender as View);
            _menuOverlay.disableButtons(true);

            // Both tasks are started before either is awaited, so the menu collapse and the view
            // transition run at the same time.
            var menuTask = _menuOverlay.expand(false);
            var animTask = inProfileView();

            await menuTask;
            await animTask;

            menuNavigationInProgress = false;
        }

        private async void menuChartHandler(object sender, EventArgs e) {
            if (menuNavigationInProgress)
                return;
            
            menuNavigationInProgress = true;
            Core.scaleOnTap(sender as View);
            _menuOverlay.disableButtons(true);

            var menuTask = _menuOverlay.expand(false);

            // All three networks are enabled for the combined chart, which uses social view index
            // 0.
            MySkChart.fbActive = true;
            MySkChart.inActive = true;
            MySkChart.twActive = true;
            MySkChart.twActiveReload = true;
            MySkChart.fbActiveReload = true;
            MySkChart.inActiveReload = true;

            // The reload is awaited before setSocialViewAsync and updateData, so the chart is
            // drawn from fresh data; the menu collapse is already running meanwhile.
            if(reloadChart) {
                var session = Storage.getSession();
                await chartView.loadData(session, true);
                reloadChart = false;
            }

            chartView.setSocialViewAsync(0);
            chartView.chart.updateData();
            var animTask = inChartView(false);

            await menuTask;
            await animTask;

            menuNavigationInProgress = false;
        }

        private async void twChartHandler(object sender, EventArgs e)
        {
            if (menuNavigationInProgress)
                return;
            
            menuNavigationInProgress = true;
            Core.scaleOnTap(sender as View);
            _menuOverlay.disableButtons(true);

            var menuTask = _menuOverlay.expand(false);

            // Only the Twitter flags are set, paired with index 1. The other handlers use 2 for
            // Facebook and 3 for Instagram, each with only its own network's flags true.
            MySkChart.fbActive = false;
            MySkChart.inActive = false;
            MySkChart.twActive = true;
            MySkChart.twActiveReload = true;
            MySkChart.inActiveReload = false;
            MySkChart.fbActiveReload = false;

            if(reloadChart) {
                var session = Storage.getSession();
                await chartView.loadData(session, true);
                reloadChart = false;
            }
 
            chartView.setSocialViewAsync(1);
            chartView.chart.updateData();
            var animTask = inChartView(false);

            await menuTask;
            await animTask;

            menuNavigationInProgress = false;
        }

        private async void inChartHandler(object sender, EventArgs e)
        {
            if (menuNavigationInProgress)
                return;
            
            menuNavigationInProgress = true;
            Core.scaleOnTap(sender as View);
            _menuOverlay.disableButtons(true);


            var menuTask = _menuOverlay.expand(false);

            // Only the Instagram flags are turned on.
            MySkChart.fbActive = false;
            MySkChart.inActive = true;
            MySkChart.twActive = false;
            MySkChart.twActiveReload = false;
            MySkChart.inActiveReload = true;
            MySkChart.fbActiveReload = false;

            if(reloadChart) {
                var session = Storage.getSession();
                await chartView.loadData(session, true);
                reloadChart = false;
            }

            chartView.setSocialViewAsync(3);
            var animTask = inChartView(false);
            chartView.chart.updateData();

            await menuTask;
            await animTask;

            menuNavigationInProgress = false;
        }

        private async void fbChartHandler(object sender, EventArgs e)
        {
            if (menuNavigationInProgress)
                return;
            
            menuNavigationInProgress = true;
            Core.scaleOnTap(sender as View);
            _menuOverlay.disableButtons(true);

            var menuTask = _menuOverlay.expand(false);

            // Only the Facebook flags are turned on.
            MySkChart.fbActive = true;
            MySkChart.inActive = false;
            MySkChart.twActive = false;
            MySkChart.twActiveReload = false;
            MySkChart.inActiveReload = false;
            MySkChart.fbActiveReload = true;

            if(reloadChart) {
                var session = Storage.getSession();
                await chartView.loadData(session, true);
                reloadChart = false;
            }

            chartView.setSocialViewAsync(2);
            chartView.chart.updateData();
            var animTask = inChartView(false);

            await menuTask;
            await animTask;

            menuNavigationInProgress = false;
        }


        /// <summary>
        /// Same pattern as the profile handler: collapse the menu and switch to the terms view at
        /// the same time, then release the shared flag.
        /// </summary>
        private async void menuTermsHandler(object sender, EventArgs e) {
            if (menuNavigationInProgress)
                return;
            
            menuNavigationInProgress = true;
            Core.scaleOnTap(sender as View);
            _menuOverlay.disableButtons(true);

            var menuTask = _menuOverlay.expand(false);
            var animTask = inTermsView();

            await menuTask;
            await animTask;

            menuNavigationInProgress = false;
        }
        
        
        #endregion

        #region IOverlay

        public RelativeLayout getOverlay()
        {
            // Returns the layer created by initPageStructure in the constructor.
            return _overlay;
        }
        public RelativeLayout getPupupOverlay()
        {
            return _popupOverlay;
        }

        /// <summary>
        /// When hiding, input is cut off before the fade so taps cannot reach the fading menu. When
        /// showing, input is restored only after the fade completes.
        /// </summary>
        public async Task hideMenu(bool hide) {
            if (hide) {
                _menuOverlay.InputTransparent = true;
                await _menuOverlay.FadeTo(0, Animations.duration);
            }
            else {
                await _menuOverlay.FadeTo(1, Animations.duration);
                _menuOverlay.InputTransparent = false;
            }
        }

        #endregion
    }
}
