/*
 * Declares loading a SkiaSharp typeface from a file name.
 */
using SkiaSharp;

namespace footprint
{
    public interface IAndroidUtilities
        {
            SKTypeface GetSKTypeface(string filename);
        }
}
