/*
 * Holds one shared animation length in milliseconds, which GifImage passes to FadeTo.
 */
using Xamarin.Forms;

namespace footprint
{
    public static class Animations
    {
        public static uint duration = 250;
    }
}
