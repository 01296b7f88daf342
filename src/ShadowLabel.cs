/*
 * Layers a transparent shadowed box and an optional label in a layout padded by the shadow width
 * on each side, forwarding text, text color and background to those children.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace footprint
{
	public class ShadowLabel : AbsoluteLayout
	{
		public Label label;
		public RBoxView bg;
        public double shadowThickness;

		public string Text {
			get { return label.Text; }
			set { label.Text = value; }
		}

        /// <summary>
        /// Hides the layout's own background so the color lands on the box instead.
        /// </summary>
        public new Color BackgroundColor {
			get { return bg.BackgroundColor; }
			set { bg.BackgroundColor = value; }
		}

		public Color TextColor {
			get { return label.TextColor; }
			set { label.TextColor = value; }
		}

		//build a view with an rbox and a label
		public ShadowLabel(double w, double h, double shadow, bool noLabel = false)
		{
			// A 100 by 40 view with shadow 5 requests 110 by 50.
			WidthRequest = w + shadow*2;
			HeightRequest = h + shadow*2;

			bg = new RBoxView { StrokeThickness = shadow, HasShadow = true, BorderRadius = 0, 
				BackgroundColor = Color.Transparent,
				StrokeColor = Color.Transparent, InputTransparent = true };
            Children.Add(bg);
			SetLayoutBounds(bg, new Rectangle(0,0, WidthRequest, HeightRequest));
            SetLayoutFlags(bg, AbsoluteLayoutFlags.None);

			if (!noLabel)
			{
				label = new Label { InputTransparent = true };
				SetLayoutBounds(label, new Rectangle(shadow, shadow, w, h));         
				SetLayoutFlags(label, AbsoluteLayoutFlags.None);
				Children.Add(label);
                // Shifting by -shadow draws the label at the layout's origin; the box, moved the
                // same way, starts shadow units above and left of it.
                label.TranslationX = -shadow;
                label.TranslationY = -shadow;
            }
            bg.TranslationX = -shadow;
            bg.TranslationY = -shadow;
		}

	}
}
