/*
 * Pairs a drawn chart position with its target height and data value.
 */
using SkiaSharp;

namespace footprint
{
    public class MyPoint
    {
        public SKPoint point;
        public float finalY;
        public double value;
    }
}
