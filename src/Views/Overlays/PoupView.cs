/*
 * A popup card that shows a message under either a title or an alert image and reports dismissal
 * through a TaskCompletionSource. Callers use setMessage, which cancels any pending result and
 * returns a fresh one, then animeteIn to scale the card from 0 to 1. Tapping the white footer band
 * completes that result with true, and animeteOut scales the card back to 0. Dispose removes the
 * footer tap and all children, once.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace footprint.Views.Overlays
{
    public class PoupView : RelativeLayout, IDisposable
    {
        RBoxView body, footer;
        public Image image, acceptIcon;
        Label title;
        Label message;
        /// <summary>
        /// The pending outcome for the current message. setMessage replaces it, and a footer tap
        /// sets it to true.
        /// </summary>
        TaskCompletionSource<bool> result;

        public PoupView()
        {
            {
                // The body is enlarged by shadowThickness on every side so its stroke and shadow
                // reach past the popup's bounds, and marginFix pulls each edge back in by 0.7. For
                // example, with a thickness t, x is -t + 0.7 and width is parent width + 2t - 1.4.
                var shadowThickness = LayoutTools._w(4);
                var marginFix = 0.7;

                body = new RBoxView
                {
                    StartColor = gb.secondaryColor,
                    EndColor = gb.mainColor,
                    BorderRadius = gb.borderRadius,
                    StrokeThickness = shadowThickness,
                    StrokeColor = Color.Transparent,
                    BackgroundColor = gb.secondaryColor,
                    HasShadow = true
                };
                footer = new RBoxView
                {
                    BackgroundColor = Color.White,
                    BorderRadius = 0,
                    BotBorderRadius = gb.borderRadius
                };

                title = new Label { FontFamily = gb.boldFont, FontSize = LayoutTools._h(16), HorizontalTextAlignment = TextAlignment.Start, IsVisible = false };
                image = new Image { Source = "alert_icon", IsVisible = false };

                // InputTransparent lets taps on the icon pass through to the footer beneath it,
                // which holds the dismiss gesture.
                acceptIcon = new Image { Source = "popup_accept", InputTransparent = true };

                this.Children.Add(body, Constraint.RelativeToParent(p => { return 0 - shadowThickness + marginFix; }),
                    Constraint.RelativeToParent(p => { return 0 - shadowThickness + marginFix; }),
                    Constraint.RelativeToParent(p => { return p.Width + shadowThickness * 2 - marginFix * 2; }),
                    Constraint.RelativeToParent(p => { return p.Height + shadowThickness * 2 - marginFix * 2; }));

                // The footer and the accept icon share the same bottom band, starting
                // LayoutTools._h(44) above the bottom and spanning that height.
                this.Children.Add(footer, Constraint.RelativeToParent(p => { return 0; }),
                    Constraint.RelativeToParent(p => { return p.Height - LayoutTools._h(44); }),
                    Constraint.RelativeToParent(p => { return p.Width; }),
                    Constraint.RelativeToParent(p => { return LayoutTools._h(44); }));

                this.Children.Add(acceptIcon, Constraint.RelativeToParent(p => { return p.Width / 2 - LayoutTools._w(24) / 2; }),
                    Constraint.RelativeToParent(p => { return p.Height - LayoutTools._h(44); }),
                    Constraint.RelativeToParent(p => { return LayoutTools._w(24); }),
                    Constraint.RelativeToParent(p => { return LayoutTools._h(44); }));

            }

            LayoutTools.addChild(this, title, LayoutTools._w(31), LayoutTools._h(36), LayoutTools._w(221), LayoutTools._h(25));
            LayoutTools.addChild(this, image, LayoutTools._w(113), LayoutTools._h(20), LayoutTools._w(53), LayoutTools._w(53));

            message = new Label { FontSize = LayoutTools._h(11), HorizontalTextAlignment = TextAlignment.Start };
            LayoutTools.addChild(this, message, LayoutTools._w(31), LayoutTools._h(78), LayoutTools._w(221), LayoutTools._h(76));

            // Starting at scale 0 keeps the card unseen until animeteIn.
            Scale = 0;
            Core.addClick(footer, dismissAction);
        }

        public async Task animeteIn()
        {
            await this.ScaleTo(1, Animations.duration, Easing.CubicOut);
        }

        public async Task animeteOut()
        {
            await this.ScaleTo(0, Animations.duration, Easing.CubicIn);
        }

        /// <summary>
        /// A null title shows the alert image and hides the title; any other title shows the title
        /// and hides the image. An earlier result that is still pending is cancelled, so a caller
        /// awaiting it gets a TaskCanceledException instead of waiting forever. TrySetCanceled has
        /// no effect if that result has already finished.
        /// </summary>
        public TaskCompletionSource<bool> setMessage(string message, string title = null)
        {
            if (title == null)
            {
                this.title.IsVisible = false;
                image.IsVisible = true;
            }
            else
            {
                image.IsVisible = false;
                this.title.Text = title;
                this.title.IsVisible = true;
            }

            this.message.Text = message;

            if (result != null)
                result.TrySetCanceled();
            result = new TaskCompletionSource<bool>();

            return result;
        }

        /// <summary>
        /// Needs setMessage to have run first, since result starts null. TrySetResult ignores
        /// repeat taps after the first.
        /// </summary>
        private void dismissAction(object sender, EventArgs e)
        {
            result.TrySetResult(true);
        }

        #region IDisposable Support

        bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// The disposing argument is not read. The first call clears the footer's gestures and all
        /// children and drops the view references, and later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                footer.GestureRecognizers.Clear();
                Children.Clear();

                title = null;
                image = null;
                body = footer = null;       

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
