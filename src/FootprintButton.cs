/*
 * Builds a tappable 56-unit button: a background image sits behind a centered content view, and a
 * tap runs Core.scaleOnTap on the whole layout. The two default background sources are static, so
 * all instances share them; they are created by the first instance constructed. Every child is
 * made input-transparent, so taps reach the layout's own recognizer and not the child views.
 */
using Xamarin.Forms;

namespace footprint
{
    public class FootprintButton : RelativeLayout
    {
        Image bg;
        public View content;

        static FileImageSource bgSourceBlue,bgSourcePurple;

        public TapGestureRecognizer tap;

        /// <summary>
        /// type 2 with a non-null customSource uses that source. type 0 uses bgSourceBlue, and any
        /// other type uses bgSourcePurple. viewWith is the content size in design units.
        /// </summary>
        public FootprintButton(View view,double viewWith = -1,int type = 0,FileImageSource customSource = null)
        {
            if (bgSourceBlue == null)
            {
                bgSourceBlue = new FileImageSource()
                {
                    File = "button_bg",
                };
            }

            if (bgSourcePurple == null)
            {
                bgSourcePurple = new FileImageSource()
                {
                    File = "bgSourceBlue",
                };
            }

            if (type == 2 && customSource is FileImageSource)
            {
                bg = new Image()
                {
                    Aspect = Aspect.AspectFit,
                    Source = customSource
                };
            }
            else
            {
                bg = new Image()
                {
                    Aspect = Aspect.AspectFit,
                    Source = (type == 0) ? bgSourceBlue : bgSourcePurple
                };
            }

            // A negative viewWith, the default, makes the content fill the full 56-unit square.
            if (viewWith < 0) viewWith = 56;

            // The 72x80 background is shifted up and left by 8 units, so it overhangs the 56-unit
            // button area.
            bg.TranslationX = -LayoutTools._w(8);
            bg.TranslationY = -LayoutTools._w(8);

            LayoutTools.addChild(this, bg
                , LayoutTools._w(0)
                , LayoutTools._h(0)
                , LayoutTools._w(72)
                , LayoutTools._w(80)
                );

            // Centers the content in the 56 square. With viewWith 40, both offsets are
            // LayoutTools._w(16) * 0.5.
            LayoutTools.addChild(this, view
                , LayoutTools._w(56 - viewWith) * 0.5
                , LayoutTools._w(56 - viewWith) * 0.5
                , LayoutTools._w(viewWith)
                , LayoutTools._w(viewWith)
                );

            foreach (var item in this.Children)
            {
                item.InputTransparent = true;
            }

            tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                Core.scaleOnTap(this);
            };
            GestureRecognizers.Add(tap);
        }
    }
}
