/*
 * Label subclass that adds a bindable LineHeight double property. Its default is 1.0, and it is
 * stored through the bindable property system.
 */
using Xamarin.Forms;

namespace footprint
{
    public class MyLabel : Label
    {
        public static readonly BindableProperty LineHeightProperty = BindableProperty.Create(
            "LineHeight",
            typeof(double),
            typeof(MyLabel),
            1.0,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((MyLabel)bindable).LineHeight = (double)newValue;
            });

        public double LineHeight
        {
            get { return (double)GetValue(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }
    }
}
