/*
 * Pages are laid out in design units. _w and _h scale a value from the 375 x 667 reference to the
 * device size that Core.init stores in gb, so the same numbers fit every screen. addChild pins a
 * child at fixed coordinates, and addChildFitParent ties it to fractions of its parent.
 * initPageStructure builds each page's stack of layers, and newOverlay makes overlays that let
 * taps through while they are empty.
 */
using System;
using Xamarin.Forms;
using footprint.Pages;

namespace footprint
{
    /// <summary>
    /// Sizes in design units (a 375 x 667 screen) scaled to the device, and RelativeLayout helpers.
    /// </summary>
    public static class LayoutTools
    {
        /// <summary>
        /// The reference design size; changing these values rescales every _w and _h result.
        /// </summary>
        public static double widthRef = 375;
        public static double HeightRef = 667;

        public static double _w(double x)
        {
            // For example, on a screen 414 wide, _w(100) = 100 * 414 / 375 = 110.4.
            return x * gb.screenWidth / widthRef;
        }

        public static double _h(double y)
        {
            return y * gb.screenHeight / HeightRef;
        }

        public static double _wr(double x)
        {
            // On that same screen, _wr(100) gives 110.
            return Math.Round(_w(x));
        }

        public static void addChild(RelativeLayout parent, View child, double x, double y, double w, double h)
        {
            // Constant constraints do not follow later changes to the parent's size, unlike
            // addChildFitParent.
            parent.Children.Add(child, Constraint.Constant(x), Constraint.Constant(y), Constraint.Constant(w), Constraint.Constant(h));
        }

        /// <summary>
        /// x, y, w and h are fractions of the parent's width and height.
        /// </summary>
        public static void addChildFitParent(RelativeLayout parent, View child, double x = 0, double y = 0, double w = 1, double h = 1)
        {
            // The fractions are applied to the parent's current size on each layout pass. For
            // example, x = 0.45 on a parent 200 wide puts the child at 90.
            parent.Children.Add(child,
                Constraint.RelativeToParent(p => p.Width * x),
                Constraint.RelativeToParent(p => p.Height * y),
                Constraint.RelativeToParent(p => p.Width * w),
                Constraint.RelativeToParent(p => p.Height * h));
        }

        public static void initPageStructure(ContentPage page, out RelativeLayout rootContainer, out RelativeLayout container, out RelativeLayout layout, out RelativeLayout popupOverlay, out RelativeLayout overlay)
        {
            // This version is for pages without a menu: it wraps the container in a root layout
            // and sets the root as the page content.
            rootContainer = new RelativeLayout();
            initPageStructure(page, out container, out layout, out popupOverlay, out overlay, null);
            addChildFitParent(rootContainer, container);
            page.Content = rootContainer;
        }

        public static void initPageStructure(ContentPage page, out RelativeLayout container, out RelativeLayout layout, out RelativeLayout popupOverlay, out RelativeLayout overlay, out MenuView menuOverlay, bool hideMenu)
        {
            menuOverlay = new MenuView();
            // A hidden menu stays in the layout tree but is invisible and lets taps through.
            if (hideMenu)
            {
                menuOverlay.Opacity = 0;
                menuOverlay.InputTransparent = true;
            }
            initPageStructure(page, out container, out layout, out popupOverlay, out overlay, menuOverlay);
            page.Content = container;
        }

        /// <summary>
        /// Layers, bottom to top: the content layout, the menu (when given), the popup overlay and
        /// the busy overlay. An overlay takes taps only while it holds something.
        /// </summary>
        static void initPageStructure(ContentPage page, out RelativeLayout container, out RelativeLayout layout, out RelativeLayout popupOverlay, out RelativeLayout overlay, View menu)
        {
            // Children are drawn in the order they are added, with later ones on top. So the busy
            // overlay covers popups, which cover the menu, which covers the content.
            NavigationPage.SetHasNavigationBar(page, false);
            container = new RelativeLayout();
            layout = new RelativeLayout();
            popupOverlay = newOverlay();
            overlay = newOverlay();
            addChildFitParent(container, layout);
            if (menu != null)
                addChildFitParent(container, menu);
            addChildFitParent(container, popupOverlay);
            addChildFitParent(container, overlay);
        }

        static RelativeLayout newOverlay()
        {
            var overlay = new RelativeLayout { InputTransparent = true };
            // This empty recognizer makes the overlay catch taps once it holds something, so taps
            // do not reach the layers below.
            overlay.GestureRecognizers.Add(new TapGestureRecognizer());
            overlay.ChildAdded += (s, e) => overlay.InputTransparent = false;
            // Taps pass through again only when the overlay has no children left.
            overlay.ChildRemoved += (s, e) => overlay.InputTransparent = overlay.Children.Count == 0;
            return overlay;
        }
    }

    public static class LayoutToolsExtensions
    {
        public static void addChild(this RelativeLayout parent, View child, double x, double y, double w, double h)
        {
            LayoutTools.addChild(parent, child, x, y, w, h);
        }
    }
}
