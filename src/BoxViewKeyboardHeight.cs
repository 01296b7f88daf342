/*
 * Invisible, transparent, zero-size RBoxView that exposes an onKeyboardChange callback field. Its
 * property-change and size overrides only forward to the base class.
 */
using System;
using Xamarin.Forms;

namespace footprint
{
    public class BoxViewKeyboardHeight : RBoxView
    {
        public Action<double> onKeyboardChange;

        public BoxViewKeyboardHeight()
        {
            this.IsVisible = false;
            this.BackgroundColor = Color.Transparent;
            this.HeightRequest = 0;
            this.WidthRequest = 0;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
    }
}
