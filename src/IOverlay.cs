/*
 * Declares two getters, each returning a RelativeLayout overlay.
 */
using Xamarin.Forms;

namespace footprint
{
    public interface IOverlay
    {
        RelativeLayout getOverlay();
        RelativeLayout getPupupOverlay();
    }
}
