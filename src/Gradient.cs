/*
 * Paints its whole surface with a two-color diagonal linear gradient, repainting when either color
 * changes, and stamps paths from shapes onto a given canvas at a series' interior points, choosing
 * each path by a data value.
 */
using System.Collections.Generic;

using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace footprint
{
	public class Gradient : SKCanvasView
	{
		public List<SKPath> shapes;
		SKColor[] colors = new SKColor[2];
		SKPaint strokePaint;

		public Xamarin.Forms.Color startColor {
			get { return colors[0].ToFormsColor(); }
			set { colors[0] = value.ToSKColor(); InvalidateSurface(); }
		}

		public Xamarin.Forms.Color endColor {
			get { return colors[1].ToFormsColor(); }
			set { colors[1] = value.ToSKColor(); InvalidateSurface(); }
		}

		
		public Gradient()
		{
			shapes = new List<SKPath>();
			strokePaint = new SKPaint { IsAntialias = true, IsStroke = true };
		}

		protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
		{
			base.OnPaintSurface(e);

			SKCanvas canvas = e.Surface.Canvas;
			int width = e.Info.Width;
			int height = e.Info.Height;

			// Runs from the top-left toward a point set by height alone (height 1000 ends at 510,
			// 1050); the end color is reached at 90% of that line and Clamp holds it beyond.
			SKShader shader = SKShader.CreateLinearGradient(
				new SKPoint { X = 0f, Y =  0f},
				new SKPoint { X = (int)(height*.51), Y = (int)(height*1.05)},
				colors,
				new float[] { 0, .9f},
				SKShaderTileMode.Clamp);
			SKPaint paint = new SKPaint { Shader = shader };
			canvas.DrawPaint(paint);

			shader.Dispose();
			paint.Dispose();
			canvas.Dispose();
		}

		public void CreateScatter(SKCanvas AppendTo, SKPoint[] Points, List<double> data)
		{
			int reps = Points.Length;

			if (reps == 0) { return; }
			if (AppendTo == null) { return; }
			for (int i = 0; i < reps; ++i)
			{
				// Endpoints are skipped; point i reads data[i - 1], so four points mark points 1
				// and 2 from data[0] and data[1].
				if (!(i == 0 | i == reps - 1))
				{
					AppendTo.Translate(Points[i]);//depends on scale
					AppendTo.Scale(1.8f);//makes shape bigger 
					// Values 0, 1, 2 and 5 draw shapes[0], 3 draws shapes[1], 4 draws shapes[2];
					// any other value draws nothing.
					switch (data[i - 1])
					{
						case 0:
						case 1:
						case 2:
							AppendTo.DrawPath(shapes[0], strokePaint);
							break;
						case 3:
							AppendTo.DrawPath(shapes[1], strokePaint);
							break;
							
							case 4:
							AppendTo.DrawPath(shapes[2], strokePaint);
							break;
						case 5: 
							AppendTo.DrawPath(shapes[0], strokePaint);
							break;
						default:
							break;
					}
               	 
            	// Resets translate and scale so they don't accumulate across points.
            	AppendTo.ResetMatrix();
				}
			}
		}
	}
}
