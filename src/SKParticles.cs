/*
 * Throws a burst of confetti on a SkiaSharp canvas: circles and ribbon-shaped paths start near the
 * upper middle, fall under gravity, lose horizontal speed and sway sideways on a sine wave. animIn
 * seeds positions, velocities and colors from the current canvas size, then starts a repeating
 * Xamarin.Forms animation whose callback advances the physics and invalidates the surface.
 * OnPaintSurface draws whatever state the pos array holds, so physics and painting share that
 * array. animOut stops the loop and moves every particle above the view so the last repaint draws
 * nothing.
 */
using System;
using System.Threading.Tasks;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace footprint
{

    public class SKParticles : SKCanvasView
    {

        /// <summary>
        /// Sizes pos and particleColors in the constructor, so changing it later has no effect.
        /// </summary>
        int totalParticles = 40;
        /// <summary>
        /// Only used to turn per-frame gravity into a per-second rate, which particlesPhysics
        /// divides by the measured frame rate.
        /// </summary>
        int frameRate = 30;

        bool stopAnim;
        Pos[] pos;
        SKColor[] particleColors;
        SKColor[] colorsPalete;
        string[] colorsPaleteHex;
        SKPaint particlesPaint;
        SKPaint ribbonPaint;
        float gravity = 1;
        float gravitySec;
        float resistance = 0.1f;
        float h, w;
        float maxXvel = 20;
        float maxYvel = 10;
        DateTime lastIteration;
        Animation animation;
        string animationName = "particlesAnimation";
        bool animationRunning;
        float framesPerSecond;
        /// <summary>
        /// Indexed by a particle's isRibbon value; a value of 0 draws a circle instead.
        /// </summary>
        SKPath[] ribbon = new SKPath[3];

        public SKParticles()
        {
            // The callback ignores the 0..1 progress value; timing comes from DateTime in
            // particlesPhysics.
            animation = new Animation(animationAction, 0, 1, Easing.Linear, animationFinished);
            pos = new Pos[totalParticles];
            particleColors = new SKColor[totalParticles];
            colorsPaleteHex = new String[] { "#FCFC17", "#FF709D", "#44E0E3" };
            colorsPalete = new SKColor[colorsPaleteHex.Length];

            for (int x = 0; x < colorsPaleteHex.Length; x++)
            {
                colorsPalete[x] = SKColor.Parse(colorsPaleteHex[x]);
            }

            particlesPaint = new SKPaint
            {
                IsAntialias = true
            };

            ribbonPaint = new SKPaint
            {
                IsAntialias = true,
                StrokeCap = SKStrokeCap.Round,
                Style = SKPaintStyle.Stroke
            };

            if (Device.RuntimePlatform == Device.iOS)
            {
                // With the defaults this gives a horizontal limit of 14 and a vertical limit of 7.
                maxXvel *= 0.7f;
                maxYvel = 7;
            }

            gravitySec = gravity * frameRate;

            ribbon[0] = SKPath.ParseSvgPathData("M8.47,301.2c.26-10.83,8.11-17.56,14.41-23s10-9,10.15-14c.15-5.66-4.5-10.46-9.89-16-6.39-6.6-13.64-14.07-13.22-24.87S18.25,206.17,24.61,201c6-4.86,9.69-8.07,9.88-12.75.2-5.14-4.22-9.66-9.33-14.9-6.51-6.68-13.89-14.25-13.8-25.71s7.73-18.84,14.46-25.26c5.43-5.18,10.12-9.65,10.12-15.32,0-5.93-5-10.61-10.85-16C18.19,84.66,10.36,77.39,10.5,66.2S18.65,48,25.72,41.79c6.53-5.69,10.5-9.5,10.52-14.32S32.37,19,26,13.32l-2.28-2");
            ribbon[1] = SKPath.ParseSvgPathData("M22.52,251.06C15.65,244.47,7.86,237,8.31,226.2s9-17.19,15.79-22.33c6.46-4.86,10.42-8.07,10.62-12.75.21-5.14-4.53-9.66-10-14.9-7-6.68-14.93-14.25-14.83-25.71s8.31-18.84,15.55-25.26c5.84-5.18,10.87-9.65,10.88-15.32,0-5.93-5.4-10.61-11.67-16C17.19,87.49,8.78,80.22,8.93,69s8.76-18.24,16.36-24.41c7-5.69,11.29-9.5,11.3-14.32s-4.15-8.52-11-14.16l-2.45-2");
            ribbon[2] = SKPath.ParseSvgPathData("M24,183.09c-6.69-6.68-14.28-14.25-14.18-25.71s7.94-18.84,14.86-25.26c5.58-5.18,10.4-9.65,10.4-15.32,0-5.93-5.17-10.61-11.16-16-7.09-6.41-15.13-13.68-15-24.87S17.3,57.66,24.57,51.5c6.71-5.69,10.79-9.5,10.81-14.32s-4-8.52-10.55-14.16l-2.34-2");
            // Shifts each path so its (14, 148) point sits at the origin, which is where
            // OnPaintSurface translates each ribbon particle.
            for (int x = 0; x < ribbon.Length; x++)
            {
                ribbon[x].Transform
                (SKMatrix.MakeTranslation(-14, -148));
            }

            // v cycles 1, 2, 1, 2 because it resets on reaching 3, so the first four particles
            // become ribbons and the rest stay 0 and draw as circles.
            int amount = 4;
            int max = 3;
            int v = 1;
            for (int x = 0; x < amount && x < pos.Length; x++)
            {
                pos[x].isRibbon = v;
                v++;
                if (v >= max)
                {
                    v = 1;
                }
            }


        }

        void startParticles()
        {

            h = CanvasSize.Height;
            w = CanvasSize.Width;

            // CanvasSize is in pixels and Width/Height in device-independent units, so these
            // ratios scale sizes and speeds to the screen density; they need the view to be laid
            // out first.
            double yScale = (CanvasSize.Height / Height);
            double xScale = (CanvasSize.Width / Width);
            double yOffsetMin = 0.02;

            if (Device.RuntimePlatform == Device.iOS)
            {

                gravity = (float)(0.15f * yScale);
                yOffsetMin = 0.01;
            }
            else
            {

                gravity = (float)(0.3f * yScale);
            }
            gravitySec = gravity * frameRate;

            var rnd = new Random();

            for (int x = 0; x < pos.Length; x++)
            {
                // Next excludes its upper bound; with xScale 2 the radius is 10 to 23.
                pos[x].radius = rnd.Next((int)(5 * xScale), (int)(12 * xScale));
                pos[x].point.X = rnd.Next((int)(w * 0.33), (int)(w * 0.66));
                pos[x].point.Y = (h * 0.1f);
                // Gives a uniform speed between minus and plus the scaled maximum.
                pos[x].vel.X = (float)(rnd.NextDouble() - 0.5) * 2 * ((float)(maxXvel * yScale));
                pos[x].vel.Y = (float)(rnd.NextDouble() - 0.5) * 2 * ((float)(maxYvel * yScale));
                pos[x].fase = rnd.NextDouble();                
                pos[x].faseAmp = rnd.Next(5, 25) * xScale;
                // Phase step lies between half and one and a half times yOffsetMin, e.g. 0.01 to
                // 0.03 outside iOS.
                pos[x].faseSpeed = rnd.NextDouble() * yOffsetMin + (yOffsetMin / 2);
            }

            for (int x = 0; x < particleColors.Length; x++)
            {
                particleColors[x] = colorsPalete[rnd.Next(colorsPalete.Length)];
            }

            ribbonPaint.StrokeWidth = (int)(10 * xScale);
        }

        void startAnimation()
        {

            // Aborting first lets animIn be called again while a burst is still running.
            if (this.AnimationIsRunning(animationName))
            {
                this.AbortAnimation(animationName);
            }
            stopAnim = false;
            // Stays false until the first callback, so painting skips particles that have not
            // moved yet.
            animationRunning = false;
            lastIteration = DateTime.Now;

            // Each run lasts 1000 ms and repeats until stopAnim is set.
            this.Animate(animationName, animation, length: 1000, repeat: () => !stopAnim);

        }

        void startParticleAnimation()
        {

            startParticles();
            startAnimation();
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            // contexto del render
            SKCanvas canvas = e.Surface.Canvas;

            canvas.Clear(SKColors.Transparent);

            if (animationRunning)
            {

                for (int y = 0; y < pos.Length; y++)
                {

                    // Particles more than 10% of the height above the top are skipped; animOut
                    // relies on this by moving all of them to -30%.
                    if (pos[y].point.Y < -h * 0.1)
                    {
                        continue;
                    }



                    if (pos[y].isRibbon != 0)
                    {

                        ribbonPaint.Color = particleColors[y];

                        canvas.Translate(pos[y].point.X + pos[y].osilation, pos[y].point.Y);

                        canvas.DrawPath(ribbon[pos[y].isRibbon], ribbonPaint);
                        // Resetting after each ribbon keeps translations from adding up across
                        // particles.
                        canvas.ResetMatrix();

                    }
                    else
                    {
                        particlesPaint.Color = particleColors[y];

                        canvas.DrawCircle(pos[y].point.X + pos[y].osilation, pos[y].point.Y, pos[y].radius, particlesPaint);
                    }


                }
            }

        }

        /// <summary>
        /// Runs synchronously; the returned task is already complete.
        /// </summary>
        public async Task animIn()
        {
            startParticleAnimation();
        }

        public async Task animOut()
        {

            // Set before aborting so the repeat predicate does not restart the loop.
            stopAnim = true;

            if (this.AnimationIsRunning(animationName))
            {
                this.AbortAnimation(animationName);
            }

            for (int y = 0; y < pos.Length; y++)
            {

                pos[y].point.Y = (float)(-h * 0.3);
            }
            // Draws once more, now without the pieces.
            InvalidateSurface();
        }


        void animationAction(double value)
        {
            if (!animationRunning)
            {
                animationRunning = true;
            }

            bool moreParticles = particlesPhysics();

            if (moreParticles)
            {
                InvalidateSurface();
            }
            else
            {
                // Once no particle moved, the repeat predicate ends the loop after this cycle.
                animationRunning = false;
                stopAnim = true;
            }

        }

        bool particlesPhysics()
        {

            bool finished = false;

            var now = DateTime.Now;
            // At 33 ms since the previous step this is about 30 fps, so gravityNow equals the
            // per-frame gravity; at 60 fps it is half.
            framesPerSecond = TimeSpan.TicksPerSecond / (float)(now - lastIteration).Ticks;
            lastIteration = now;

            float gravityNow = gravitySec / framesPerSecond;

            for (int x = 0; x < pos.Length; x++)
            {
                // Particles outside -10% to 110% of the width, or below 130% of the height, stop
                // updating and no longer count as active.
                if (pos[x].point.X < -w * 0.1 || pos[x].point.X > w * 1.1 || pos[x].point.Y > h * 1.3)
                {
                    continue;
                }

                // With resistance 0.1 horizontal speed shrinks by 10% per step, e.g. 20, 18, 16.2.
                pos[x].vel.X *= Math.Abs(1 - resistance);
                pos[x].vel.Y += gravityNow;

                pos[x].point.X += pos[x].vel.X;

                // The sway is added only at draw time and never changes point.X.
                pos[x].osilation = (float)((1 * Math.Sin(2 * Math.PI * pos[x].fase)) * pos[x].faseAmp);

                pos[x].point.Y += pos[x].vel.Y;
                pos[x].fase += pos[x].faseSpeed;

                if (!finished)
                {
                    // The result is true if at least one particle was updated in this step.
                    finished = true;
                }
            }

            return (finished);

        }

        /// <summary>
        /// Passed as the animation's finished callback and does nothing.
        /// </summary>
        void animationFinished()
        {

        }


    }
}
