using SkiaSharp;

namespace footprint
{
	/// <summary>
	/// SkiaSharp point with velocity, plus phase, phase speed and amplitude fields for an
	/// oscillating motion.
	/// </summary>
	public struct Pos
    {
        public SKPoint point;
        public SKPoint vel;
        public double fase;
        public double faseSpeed;
        public double faseAmp;
        public float radius, osilation;
        public int isRibbon;
    }
}
