/*
 * Bindable views whose drawing is left to platform renderers: RBoxView holds gradient, stroke,
 * corner and shadow settings, and RoundedImage holds a corner radius. Each property wraps a
 * BindableProperty, so it can be bound or styled and a renderer can watch it for changes.
 */
using Xamarin.Forms;

namespace footprint
{
    /// <summary>
    /// A box with rounded corners, an optional gradient (StartColor to EndColor), stroke and
    /// shadow, drawn by the platform renderer. BotBorderRadius rounds the bottom corners.
    /// </summary>
    public class RBoxView : BoxView
    {
        /// <summary>
        /// Each static field is named after its property plus "Property", the Xamarin.Forms
        /// convention that XAML and bindings rely on.
        /// </summary>
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create("StartColor", typeof(Color), typeof(RBoxView), Color.Default);
        public static readonly BindableProperty EndColorProperty = BindableProperty.Create("EndColor", typeof(Color), typeof(RBoxView), Color.Default);
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create("StrokeColor", typeof(Color), typeof(RBoxView), Color.Default);
        /// <summary>
        /// A default value must match the declared type. That is why the double properties use 0.0
        /// rather than 0, which BindableProperty.Create would reject.
        /// </summary>
        public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create("StrokeThickness", typeof(double), typeof(RBoxView), 0.0);
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create("BorderRadius", typeof(double), typeof(RBoxView), 0.0);
        public static readonly BindableProperty BotBorderRadiusProperty = BindableProperty.Create("BotBorderRadius", typeof(double), typeof(RBoxView), 0.0);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create("HasShadow", typeof(bool), typeof(RBoxView), false);

        public Color StartColor
        {
            // GetValue returns object, so each getter casts to the declared type. SetValue raises
            // PropertyChanged only when the value actually changes.
            get { return (Color)GetValue(StartColorProperty); }
            set { SetValue(StartColorProperty, value); }
        }

        public Color EndColor
        {
            get { return (Color)GetValue(EndColorProperty); }
            set { SetValue(EndColorProperty, value); }
        }

        public Color StrokeColor
        {
            get { return (Color)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public double BorderRadius
        {
            get { return (double)GetValue(BorderRadiusProperty); }
            set { SetValue(BorderRadiusProperty, value); }
        }

        /// <summary>
        /// Stored separately from BorderRadius; both default to 0.
        /// </summary>
        public double BotBorderRadius
        {
            get { return (double)GetValue(BotBorderRadiusProperty); }
            set { SetValue(BotBorderRadiusProperty, value); }
        }

        public bool HasShadow
        {
            get { return (bool)GetValue(HasShadowProperty); }
            set { SetValue(HasShadowProperty, value); }
        }
    }

    /// <summary>
    /// An image clipped to rounded corners by the platform renderer.
    /// </summary>
    public class RoundedImage : Image
    {
        /// <summary>
        /// A separate field from RBoxView.BorderRadiusProperty, registered for RoundedImage.
        /// </summary>
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create("BorderRadius", typeof(double), typeof(RoundedImage), 0.0);

        public double BorderRadius
        {
            get { return (double)GetValue(BorderRadiusProperty); }
            set { SetValue(BorderRadiusProperty, value); }
        }
    }
}
