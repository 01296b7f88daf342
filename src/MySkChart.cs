/*
 * Draws up to three animated line series, kept as data, fbdata and indata, on a SkiaSharp canvas,
 * along with a grid and index labels. Callers pass values to showDays, showWeeks or showMonths,
 * which pad or cut them to the mode's length, store them and call updateData. updateData rebuilds
 * a series' points only when its data changed or its reload flag is set, and it scales every
 * series against one shared maximum. startAnimation then runs animationAction from 0 to 1, which
 * raises points from the bottom toward their finalY, fades in labels and grid, and repaints
 * through OnPaintSurface. A quick, long enough horizontal pan invokes swipeLeft or swipeRight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace footprint
{
    public class MySkChart : SKCanvasView
    {
        /// <summary>
        /// Static, so every chart instance shares them: they decide which series count toward
        /// getMaxValue and which are drawn in OnPaintSurface.
        /// </summary>
        public static Boolean fbActive = true, inActive = true, twActive = true;
        /// <summary>
        /// When set, updateData rebuilds that series' points even if its data is unchanged; nothing
        /// in this class sets them back to false.
        /// </summary>
        public static Boolean fbActiveReload = false, inActiveReload = false, twActiveReload = false;
        public enum ViewMode {Days,Week, Month};

        /// <summary>
        /// Label colour per theme level, where level L uses index L - 1; changeTheme and the dot
        /// colours in drawLineAndPoint read it that way.
        /// </summary>
        public SKColor[] labelsColors;

        SKPaint strokePaint;
        SKPaint dotPaint;
        SKPaint fillPaint;
        SKPaint labelPaint;
        SKPaint gridPaint;
        SKPaint fbfillPaint;
        SKPaint infillPaint;
        
        /// <summary>
        /// Canvas-pixel points of each series, with two extra edge points at each end from
        /// createPoints; Points (the data series) also positions the grid lines and labels.
        /// </summary>
        List<MyPoint> Points;
        List<MyPoint> fbPoints;
        List<MyPoint> inPoints;
        /// <summary>
        /// Canvas size when updateData last ran; OnSizeAllocated compares against it to decide
        /// whether points must be rebuilt.
        /// </summary>
        SKSize pointsSize;
        /// <summary>
        /// Scales the stroke width and how far the outer edge points sit beyond each side of the
        /// canvas.
        /// </summary>
        public double strokeMultiplier = 3;
        public Boolean enableDots = false;
        /// <summary>
        /// The data lists hold the values to show; the current lists hold the values the points
        /// were last built from, so updateData can skip series that did not change.
        /// </summary>
        public List<double> data;
        public List<double> fbdata;
        public List<double> indata;
        public List<double> currentData;
        public List<double> currentFbData;
        public List<double> currentInData;
        /// <summary>
        /// Layout values that are multiplied by the canvas-to-view ratio before use; minPoint is
        /// how far above the bottom the smallest value sits.
        /// </summary>
        double topPaddin;
        double botPaddin;
        double minPoint;
        double LRPadding;
        /// <summary>
        /// dotFinalSize is the full dot radius; animationAction sets dotSize to the radius for the
        /// current frame.
        /// </summary>
        double dotFinalSize;
        double dotSize;
        public ViewMode viewMode;
        SKTypeface font;

        SKColor[] currentGradientColors = new SKColor[2];
        public SKColor[] levelsColors = new SKColor[6];
        SKColor[] chartcolor = new SKColor[3]; 

        /// <summary>
        /// Stored by changeTheme and used as the dot level of the fb series.
        /// </summary>
        public int themeLevel = 0;

        /// <summary>
        /// Filled in by validateValues for every position the input does not cover.
        /// </summary>
        private double defaultNumberValue = 1;
        private string fontFileName = "Montserrat-Regular.otf";

        /// <summary>
        /// Number of values each view mode shows; validateValues pads or cuts each input to this
        /// length.
        /// </summary>
        public int daysLength = 30;
        public int monthsLength = 3;
        public int weeksLength = 4;
        /// <summary>
        /// Minimum horizontal pan distance for a swipe; the constructor replaces this default.
        /// </summary>
        public int swipeDistance = 60;

        Xamarin.Forms.Animation animation;
        const String animationName = "ChartAnimation";
        Xamarin.Forms.PanGestureRecognizer panGesture;
        public Action swipeLeft;
        public Action swipeRight;
        /// <summary>
        /// Carry the pan's start time and latest horizontal offset from the Started and Running
        /// events to Completed.
        /// </summary>
        DateTime startGesture;
        double totalX;

        public MySkChart()
        {
            Points = new List<MyPoint>();
            fbPoints = new List<MyPoint>();
            inPoints = new List<MyPoint>();

            data = new List<double>();
            fbdata = new List<double>();
            indata = new List<double>();
            currentData = new List<double>();
            currentFbData = new List<double>();
            currentInData = new List<double>();
            
            chartcolor[0] = SKColor.Parse("#3b5998");
            chartcolor[1] = SKColor.Parse("#FD1D1D");
            chartcolor[2] = SKColor.Parse("#1dcaff");

            levelsColors[5] = SKColor.Parse("#48C6EF");
            levelsColors[4] = SKColor.Parse("#B0BEC5");
            levelsColors[3] = SKColor.Parse("#FFFF00");
            levelsColors[2] = SKColor.Parse("#6B6C67");
            levelsColors[1] = SKColor.Parse("#B0BEC5");
            levelsColors[0] = SKColors.Gray.WithAlpha(100);
            
            string[,] gradientcolors = { { "#33FBC02D", "#FBC02D" }, { "#146B6C67", "#6B6C67" }, { "#33FFFF00", "#FFFF00" }, { "#3378909C", "#78909C" }, { "#6648C6EF", "#48C6EF" } };

            // Label colours for theme levels 1 to 5, parsed into labelsColors below.
            String[] LabelColors = { "#FF7B05", "#444542", "#FCD717", "#78909C", "#8ADFE9" };
            labelsColors = new SKColor[LabelColors.Length];

            for (int i = 0; i < labelsColors.Length; i++)
            {
                labelsColors[i] = SKColor.Parse(LabelColors[i]);
            }

            strokePaint = new SKPaint { IsAntialias = true, IsStroke = true };
            fillPaint = new SKPaint { IsAntialias = true };
            fbfillPaint = new SKPaint { IsAntialias = true };
            infillPaint = new SKPaint { IsAntialias = true };
            dotPaint = new SKPaint { IsAntialias = true };
            gridPaint = new SKPaint { Color = SKColor.Parse("#7a7a7a"), IsAntialias = true, IsStroke = true };
            // The grid starts fully transparent; animationAction fades it in to 30% of the label
            // opacity.
            gridPaint.Color = gridPaint.Color.WithAlpha(0);

            // The font is loaded per platform; on any other platform font stays null when it is
            // assigned to labelPaint.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    font = DependencyService.Get<IAndroidUtilities>().GetSKTypeface(fontFileName);
                    break;
                case Device.iOS:
                    font = SKTypeface.FromFile(fontFileName);
                    break;
            }

            labelPaint = new SKPaint { Color = SKColor.Parse("#78909C"), IsAntialias = true, Typeface = font, TextAlign = SKTextAlign.Center };

            topPaddin = LayoutTools._h(19);
            botPaddin = 0;
            minPoint = LayoutTools._h(108);
            LRPadding = LayoutTools._w(15.5);
            dotFinalSize = LayoutTools._h(3);
            swipeDistance = (int)(gb.screenWidth / 6);


            // One Animation object is reused by every startAnimation call; it drives
            // animationAction from 0 to 1 with cubic ease-out.
            animation = new Xamarin.Forms.Animation(animationAction, 0.0, 1.0, Easing.CubicOut, animationFinished);
            swipeGesture();
        }
        
        void swipeGesture()
        {
            panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += PanGesture_PanUpdated;
            GestureRecognizers.Add(panGesture);
        }

        /// <summary>
        /// A pan counts as a swipe only if it finishes within a second and its last horizontal
        /// offset exceeds swipeDistance. For example, with swipeDistance 60, a 400 ms pan ending at
        /// TotalX 80 calls swipeLeft, and one ending at -80 calls swipeRight.
        /// </summary>
        void PanGesture_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    startGesture = DateTime.Now;
                    totalX = 0;
                    break;
                case GestureStatus.Running:
                    // Completed uses the value stored here rather than reading TotalX from the
                    // Completed event.
                    totalX = e.TotalX;
                    break;
                case GestureStatus.Completed:
                    if ((DateTime.Now.Subtract(startGesture)).TotalMilliseconds < 1000 && Math.Abs(totalX) > swipeDistance)
                    {
                        if (totalX > 0) swipeLeft?.Invoke();
                        else swipeRight?.Invoke();
                    }
                    break;
            }
        }

        /// <summary>
        /// Stores any level, but only levels 1 to 4 recolour the labels, using labelsColors[level -
        /// 1]; 0, negatives and 5 or above keep the current label colour.
        /// </summary>
        public void changeTheme(int themeLevel)
        {
            this.themeLevel = themeLevel;
            if (themeLevel >= 5 || themeLevel <= 0) return;
            labelPaint.Color = labelsColors[themeLevel - 1];
        }

        /// <summary>
        /// Each show method pads or cuts all three inputs to its mode's length, sets viewMode,
        /// stores the data and restarts the rise animation. A null input becomes a series filled
        /// entirely with defaultNumberValue.
        /// </summary>
        public void showDays(double[] inputTwValues = null, double[] inputFbValues = null, double[] inputInValues = null)
        {
            double[] twValues = validateValues(inputTwValues, daysLength);
            double[] fbValues = validateValues(inputFbValues, daysLength);
            double[] inValues = validateValues(inputInValues, daysLength);


            viewMode = ViewMode.Days;
            setData(twValues, fbValues, inValues);
            startAnimation();
        }

        /// <summary>
        /// Same as showDays, with monthsLength values per series.
        /// </summary>
        public void showMonths(double[] inputTwValues = null, double[] inputFbValues = null, double[] inputInValues = null)
        {
            double[] twValues = validateValues(inputTwValues, monthsLength);
            double[] fbValues = validateValues(inputFbValues, monthsLength);
            double[] inValues = validateValues(inputInValues, monthsLength);

            viewMode = ViewMode.Month;
            setData(twValues, fbValues, inValues);
            startAnimation();
        }

        /// <summary>
        /// Same as showDays, with weeksLength values per series.
        /// </summary>
        public void showWeeks(double[] inputTwValues = null, double[] inputFbValues = null, double[] inputInValues = null)
        {
            double[] twValues = validateValues(inputTwValues, weeksLength);
            double[] fbValues = validateValues(inputFbValues, weeksLength);
            double[] inValues = validateValues(inputInValues, weeksLength);

            viewMode = ViewMode.Week;
            setData(twValues, fbValues, inValues);
            startAnimation();
        }

        /// <summary>
        /// Copies up to maxLength inputs and fills the rest with defaultNumberValue, dropping any
        /// extra inputs. For example, maxLength 4 and input {3, 7} gives {3, 7, 1, 1}.
        /// </summary>
        private double[] validateValues(double[] inputValues, int maxLength)
        {
            double[] valueArray = new double[maxLength];
            if (inputValues == null) inputValues = new double[] { };
            for (int i = 0; i < maxLength; i++)
            {
                if (i < inputValues.Length) 
                    valueArray[i] = inputValues[i];
                else 
                    valueArray[i] = defaultNumberValue;
            }
            return valueArray;
        }

        /// <summary>
        /// All three lists are replaced before updateData, so the shared maximum is computed from
        /// the new values of every series.
        /// </summary>
        private void setData(double[] values, double[] fbValues, double[] inValues)
        {
            this.data.Clear();
            this.data.AddRange(values);

            fbdata.Clear();
            fbdata.AddRange(fbValues);

            indata.Clear();
            indata.AddRange(inValues);
            updateData();
        }

        

        /// <summary>
        /// Converts the paddings to canvas pixels, finds one maximum across the active series, and
        /// rebuilds only the series whose data differ from the values their points were last built
        /// from, or whose reload flag is set. Copying the data into the current lists afterwards is
        /// what lets the next call skip unchanged series.
        /// </summary>
        public void updateData()
        {

            // Ratio of canvas pixels to view units, used to turn the layout paddings into pixels.
            double _h = CanvasSize.Height / Height;
            pointsSize = CanvasSize;

            var _minPoint = (int)Math.Round(minPoint * _h);
            var _topPaddin = (int)Math.Round(topPaddin * _h);

            // The same maximum is shared by all three series so they are drawn on one scale;
            // getMaxValue never returns less than 5.
            var maxValue = getMaxValue(data, fbdata, indata);

            if (!data.SequenceEqual(currentData) || twActiveReload) {
                // The value range runs from at most 1 up to at least the shared maximum.
                createPoints(Points, data, (int)CanvasSize.Width, (int)CanvasSize.Height, _minPoint, _topPaddin, initialMin: 1, initialMax: maxValue);
                currentData.Clear();
                currentData.AddRange(data);
            }

            if (!fbdata.SequenceEqual(currentFbData) || fbActiveReload)
            {
                createPoints(fbPoints, fbdata, (int)CanvasSize.Width, (int)CanvasSize.Height, _minPoint, _topPaddin, initialMin: 1, initialMax: maxValue);
                currentFbData.Clear();
                currentFbData.AddRange(fbdata);
            }

            if (!indata.SequenceEqual(currentInData) || inActiveReload)
            {
                createPoints(inPoints, indata, (int)CanvasSize.Width, (int)CanvasSize.Height, _minPoint, _topPaddin, initialMin: 1, initialMax: maxValue);
                currentInData.Clear();
                currentInData.AddRange(indata);
            }
        
        }

        /// <summary>
        /// Points made for another canvas size, as when the data came before the first layout, are
        /// made again for this one and rise again.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // With no data, or with points already built for this canvas size, there is nothing to
            // rebuild.
            if (data.Count == 0 || CanvasSize == pointsSize) return;
            // Emptying the last-built copies makes updateData treat every series as changed.
            currentData.Clear();
            currentFbData.Clear();
            currentInData.Clear();
            updateData();
            startAnimation();
        }

        /// <summary>
        /// Empties the data, the last-built copies and the points, so the grid and lines have
        /// nothing to draw and a later non-empty data set counts as changed.
        /// </summary>
        public void clearData()
        {
            currentData.Clear();
            currentFbData.Clear();
            currentInData.Clear();

            data.Clear();
            fbdata.Clear();
            indata.Clear();

            Points.Clear();
            fbPoints.Clear();
            inPoints.Clear();
        }

        /// <summary>
        /// Staggers the rise of each point. With count points, point k moves during value from
        /// k*periods to 0.5 + k*periods. For example, with count 34 the step is about 0.0147, so
        /// the last point finishes at 0.5 + 34*0.0147, which is 1.0.
        /// </summary>
        void animationAction(double value) {

            var cs = CanvasSize;
            var _canvasHeight = cs.Height;

            // Timing comes from Points.Count for all three series; with no data points, nothing
            // moves and no repaint is requested.
            if (Points.Count <= 0) return;

            int count = Points.Count;
            double periods = 0.5 / count;
            double add = 1;

            foreach (MyPoint point in Points)
            {
                // MapLimit clamps the rise: before its window a point stays at the bottom, and
                // after it the point sits at finalY. With count 10, periods is 0.05, the first
                // point moves between 0.05 and 0.55, and at value 0.3 it is halfway up.
                point.point.Y = _canvasHeight - (float)MapLimit(value, 0 + (periods) * add, 0.5 + (periods) * add, 0, _canvasHeight - point.finalY);
                add++;
            }

            add = 1;
            foreach (MyPoint point in fbPoints) {
                point.point.Y = _canvasHeight - (float)MapLimit(value, 0 + (periods) * add, 0.5 + (periods) * add, 0, _canvasHeight - point.finalY);
                add++;
            }

            add = 1;
            foreach (MyPoint point in inPoints) {
                point.point.Y = _canvasHeight - (float)MapLimit(value, 0 + (periods) * add, 0.5 + (periods) * add, 0, _canvasHeight - point.finalY);
                add++;
            }

            // Map is not clamped. The radius is zero at value 0.8 and full at 1, and it is negative
            // before 0.8.
            dotSize = dotFinalSize * Map(value, 0.8, 1, 0, 1);
            // Labels fade in over the first half of the animation; the grid alpha ends at 255 *
            // 0.3, which is 76 after truncation.
            var opacity = (byte)(255 * MapLimit(value, 0, 0.5, 0, 1));
            labelPaint.Color = labelPaint.Color.WithAlpha(opacity);
            gridPaint.Color = gridPaint.Color.WithAlpha((byte)(opacity * 0.3));

            InvalidateSurface();
        }

        void animationFinished()
        {
            
        }

        /// <summary>
        /// A running animation is aborted first, so each call restarts the rise from 0; the
        /// animation updates every 16 ms over 1500 ms.
        /// </summary>
        public void startAnimation()
        {
            if (this.AnimationIsRunning(animationName)) this.AbortAnimation(animationName);
            this.Animate(animationName, animation, 16, 1500);
        }


        /// <summary>
        /// Each repaint clears the canvas and draws the grid and labels from the data points. Then,
        /// for each active series, it builds one path through all of its points, including the edge
        /// points below the canvas, and strokes it in drawLineAndPoint.
        /// </summary>
        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            SKCanvas canvas = e.Surface.Canvas;
            var width = e.Info.Width;
            var height = e.Info.Height;

            canvas.Clear(SKColors.Transparent);

            drawGridAndLables(canvas, Points, data, width, height);

            // A fully transparent shader makes the fill invisible, so only the strokes show.
            fillPaint.Shader = SKShader.CreateColor(SKColors.Transparent);

            SKPath path = null;
            if(twActive) {
                path = new SKPath();

                // With no points the path stays empty, but it is still passed on to
                // drawLineAndPoint.
                if (Points.Count > 0)
                {
                    // CreateLine starts with a LineTo back to this same point, so the first
                    // segment has zero length.
                    path.MoveTo(Points[0].point);
                    CreateLine(path, Points.ToArray());
                    canvas.DrawPath(path, fillPaint);
                }

                // Dot levels differ per series: the data series uses 1, fb uses the current
                // themeLevel, and in uses 2.
                drawLineAndPoint(canvas, Points, path, width, height, "#1dcaff", 1);
                path.Dispose();
            }

            if (fbActive)
            {
                path = new SKPath();

                if (fbPoints.Count > 0)
                {
                    path.MoveTo(fbPoints[0].point);
                    CreateLine(path, fbPoints.ToArray());
                    canvas.DrawPath(path, fillPaint);
                }

                drawLineAndPoint(canvas, fbPoints, path, width, height, "#3b5998", themeLevel);
                path.Dispose();
            }

            if (inActive)
            {
                path = new SKPath();

                if (inPoints.Count > 0)
                {
                    path.MoveTo(inPoints[0].point);
                    CreateLine(path, inPoints.ToArray());
                    canvas.DrawPath(path, fillPaint);
                }
                
                drawLineAndPoint(canvas, inPoints, path, width, height, "#FD1D1D", 2);
                path.Dispose();
            }
        }

        /// <summary>
        /// Strokes the path with a horizontal linear gradient that has one stop per point at x
        /// divided by canvas width; for example, x 540 on a 1080-wide canvas gives a stop at 0.5.
        /// Every stop takes the colour passed in, so the line shows in that colour. Dots are drawn
        /// only when enableDots is set.
        /// </summary>
        void drawLineAndPoint(SKCanvas canvas, List<MyPoint> points, SKPath path, int width, int height, String color, int dotsLevel)
        {

            var cs = CanvasSize;
            var _height = cs.Height / Height;
            var _width = cs.Width / Width;

            List<float> stops = new List<float>();
            List<SKColor> colors = new List<SKColor>();

            // Stroke width scales with strokeMultiplier and with the ratio of canvas width to view
            // width.
            strokePaint.StrokeWidth = (float)(LayoutTools._w(0.75 * strokeMultiplier) * _width);

            int i = 0;
            foreach (MyPoint point in points)
            {
                dotPaint.Color = SKColor.Parse(color);
                var x = point.point.X;
                if (x != 0 && x != width)
                    if (point.value > 0) dotPaint.Color = SKColor.Parse(color);
                if (i != 0 && i != Points.Count - 1)
                {
                    stops.Add(point.point.X / width);
                    colors.Add(dotPaint.Color);
                }
                i++;
            } 

            strokePaint.Shader = SKShader.CreateLinearGradient(
                new SKPoint(0, 0), new SKPoint(width, 0),
                colors.ToArray(), stops.ToArray(),
                SKShaderTileMode.Clamp);
            canvas.DrawPath(path, strokePaint);


            if (enableDots)
            {
                // A level without a label colour (0, or past the last) keeps the series colour.
                SKColor dotColor = dotsLevel >= 1 && dotsLevel <= labelsColors.Length ? labelsColors[dotsLevel - 1] : dotPaint.Color;

                foreach (MyPoint point in points)
                {
                    dotPaint.Color = dotColor;
                    var x = point.point.X;
                    // Only points strictly inside the canvas get dots, which leaves out the edge
                    // points at and beyond both sides.
                    if (x > 0 && x < width)
                    {
                        if (point.value > 0) dotPaint.Color = dotColor;
                        canvas.DrawCircle(point.point.X, point.point.Y, (float)(dotSize * _width), dotPaint);
                    }
                }
            }

        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Draws a horizontal line at the top padding, plus a vertical line from there to the
        /// bottom at each on-canvas data point. Each of those points gets a 1-based index label
        /// whose baseline is _minPoint below the top. In Days mode, only indexes 1, 7, 13, 19, 25
        /// and 30 are labelled.
        /// </summary>
        private void drawGridAndLables(SKCanvas canvas, List<MyPoint> Points, List<double> data, int width, int height)
        {

            var cs = CanvasSize;
            var _height = cs.Height / Height;
            var _width = cs.Width / Width;

            var _topPaddin = (int)Math.Round(topPaddin * _height);
            var _minPoint = LayoutTools._h(13) *_height;

            gridPaint.StrokeWidth = (float)(0.5 * _width);
            labelPaint.TextSize = (float)(LayoutTools._h(10) * _height);

            canvas.DrawLine(new SKPoint(0, _topPaddin), new SKPoint(width, _topPaddin), gridPaint);

            int i = 1;
            switch (viewMode)
            {
                case ViewMode.Days:
                    foreach (MyPoint point in Points)
                    {
                        var x = point.point.X;
                        // The bounds test keeps the edge points out of both the grid and the label
                        // count i.
                        if (x > 0 && x < width)
                        {
                            canvas.DrawLine(x, _topPaddin, x, height, gridPaint);
                            if ((i%6 == 1) | (i == 30)) canvas.DrawText(i.ToString(), x, (float)(_minPoint), labelPaint);
                            i++;
                        }
                    }

                    break;
                case ViewMode.Week:
                case ViewMode.Month:
                    foreach (MyPoint point in Points)
                    {
                        var x = point.point.X;
                        if (x > 0 && x < width)
                        {
                            canvas.DrawLine(x, _topPaddin, x, height, gridPaint);
                            canvas.DrawText(i.ToString(), x, (float)(_minPoint), labelPaint);
                            i++;
                        }
                    }

                    break;
            }
        }
        

        /// <summary>
        /// Builds a series from two edge points at each end plus one point per value, all starting
        /// at the bottom (y = maxHeight) with their target in finalY. Values are spaced evenly
        /// between the left and right padding and mapped linearly, so the range minimum sits
        /// minHeight above the bottom and the maximum sits topPaddingPixels below the top. For
        /// example, with maxHeight 1000, minHeight 200, padding 40 and range 1 to 5, the value 3
        /// maps to 580, giving finalY 420.
        /// </summary>
        public void createPoints(List<MyPoint> Points, List<double> data, int maxWidth, int maxHeight, int minHeight, double topPaddingPixels = 0, double initialMin = Double.MinValue, double initialMax = Double.MaxValue)
        {

            double _min = initialMin;
            double _max = initialMax;
            // Number of gaps between values; with one value it is 0, so padd is infinite in float
            // division, but only the first x is used.
            int count = data.Count - 1;

            var _h = CanvasSize.Height / Height;
            var _w = CanvasSize.Width / Width;

            var lRPadding = Math.Round(LRPadding * _w);

            Points.Clear();
            // The outer edge points lie just past each side with their target at the bottom, so
            // the path closes below the canvas; the inner ones at x 0 and maxWidth rise to
            // minHeight.
            Points.Add(new MyPoint { point = new SKPoint(0 - (float)(_w * strokeMultiplier), maxHeight), finalY = maxHeight });
            Points.Add(new MyPoint { point = new SKPoint(0, maxHeight), finalY = maxHeight - minHeight });

            float padd = (float)(maxWidth - lRPadding * 2) / count;
            float x = (int)lRPadding;

            // The range starts at initialMin and initialMax and only widens with the data;
            // updateData passes 1 and at least 5, so the span is never zero there.
            foreach (double a in data)
            {
                _max = Math.Max(_max, a);
                _min = Math.Min(_min, a);
            }
            foreach (double a in data)
            {
                Points.Add(new MyPoint { point = new SKPoint(x, maxHeight), finalY = (float)(maxHeight - Map(a, _min, _max, minHeight, maxHeight - topPaddingPixels)), value = a });
                x += padd;
            }

            Points.Add(new MyPoint { point = new SKPoint(maxWidth, maxHeight), finalY = maxHeight - minHeight });
            Points.Add(new MyPoint { point = new SKPoint(maxWidth + (float)(_w * strokeMultiplier), maxHeight), finalY = maxHeight });
        }

        /// <summary>
        /// Returns the largest value across the active series, but never less than 5. For example,
        /// values up to 3 give 5, and a 12 in fbdata gives 12 while fbActive is set.
        /// </summary>
        private double getMaxValue(List<double> data, List<double> fbdata, List<double> indata) {
            double _max = 5;
            if (twActive) foreach (double a in data) _max = Math.Max(_max, a);
            if (fbActive) foreach (double a in fbdata) _max = Math.Max(_max, a);
            if (inActive) foreach (double a in indata) _max = Math.Max(_max, a);
            return _max;
        }

        /// <summary>
        /// A linear rescale without clamping: Map(0.9, 0.8, 1, 0, 1) is 0.5, and values outside the
        /// source range extrapolate. Equal source ends give infinity or NaN.
        /// </summary>
        public double Map(double value, double fromSource, double toSource, double fromTarget, double toTarget)
        {
            return (value - fromSource) / (toSource - fromSource) * (toTarget - fromTarget) + fromTarget;
        }

        /// <summary>
        /// Map followed by a clamp to the target range, e.g. MapLimit(0.3, 0, 0.5, 0, 1) is 0.6.
        /// Because the upper bound is applied first, a fromTarget above toTarget always yields
        /// fromTarget.
        /// </summary>
        public double MapLimit(double value, double fromSource, double toSource, double fromTarget, double toTarget)
        {
            var output = (value - fromSource) / (toSource - fromSource) * (toTarget - fromTarget) + fromTarget;
            if (output > toTarget) output = toTarget;
            if (output < fromTarget) output = fromTarget;
            return output;
        }

        /// <summary>
        /// Adds a LineTo for every point from index 0 onward; given a null path, it first creates
        /// one and moves to the first point. With no points it returns null and leaves AppendTo
        /// untouched.
        /// </summary>
        public static SKPath CreateLine(SKPath AppendTo, params MyPoint[] Points)
        {

            int i;
            int l = Points.Length;

            if (l == 0) return null;

            if (AppendTo == null)
            {
                AppendTo = new SKPath();
                AppendTo.MoveTo(Points[0].point);
            }

            for (i = 0; i < l; i++) AppendTo.LineTo(Points[i].point);

            return AppendTo;
        }

        /// <summary>
        /// Joins points with cubic Béziers whose control coordinates are solved separately for x
        /// and y by GetCubicBezierCoefficients. A single point only adds a line to it, and two
        /// points are joined by a straight line.
        /// </summary>
        public static SKPath CreateSpline(SKPath AppendTo,params SKPoint[] Points)
        {

            int i;
            int l = Points.Length;

            if (l == 0) return null;

            if (AppendTo == null)
            {
                AppendTo = new SKPath();
                AppendTo.MoveTo(Points[0]);
            }
            else AppendTo.LineTo(Points[0]);

            if (l == 1) return AppendTo;
            if (l == 2)
            {
                AppendTo.LineTo(Points[1]);
                return AppendTo;
            }

            // how many points are there to join together with beziers
            double[] Values = new double[l];

            // prepare the x values to produce values
            for (i = 0; i < l; i++) Values[i] = Points[i].X;
            // get the beziers - A and B
            double[] A,B;
            GetCubicBezierCoefficients(Values, out A, out B);
            // apply the new control points to the X values
            for (i = 0; i < l; i++) Values[i] = Points[i].Y;
            // get the beziers - C and D
            double[] C,D;
            GetCubicBezierCoefficients(Values, out C, out D);

            // for i between 0 and l - 1
            for (i = 0; i < l - 1; i++) AppendTo.CubicTo((float)A[i], (float)C[i], (float)B[i], (float)D[i], Points[i + 1].X, Points[i + 1].Y);

            // return the created path
            return AppendTo;
        }
        
        /// <summary>
        /// Solves for the two inner control values of each of the n = V.Length - 1 segments of a
        /// curve through V, storing them in A and B. Each inner value ties B[i-1] + A[i] to 2*V[i],
        /// the first row is 2*A[0] - B[0] = V[0], and the last is -A[n-1] + 2*B[n-1] = V[n]. The
        /// rows are eliminated forward into the grid W, two rows per segment, then
        /// back-substituted. It expects at least three values; CreateSpline handles fewer itself.
        /// </summary>
        public static void GetCubicBezierCoefficients(double[] V, out double[] A, out double[] B)
        {

            int n = V.Length - 1; // number of points - 1
            int c = n << 1; // twice the value of n

            // current row in the grid
            int level = 0;

            // counter for values
            int v = 0;

            // current row values
            double R;
            double X;
            double Y;
            double Pt;
            double Pl;
            double H;

            // next row values
            double P;
            double Q;
            double Z;
            double K;

            // scaling factor
            double f;

            // this array holds the grid points
            double[,] W = new double[c, 3];

            A = new double[n];
            B = new double[n];

            R = 2;
            X = -1;
            Y = V[v++];
            Pt = 1;
            Pl = 1;
            H = 2 * V[v++];
            P = -2;
            Q = 2;
            Z = -1;
            K = 0;

            for (; ; )
            {
                f = 1 / R;

                X *= f;
                Y *= f;

                P -= X;
                K -= Y;

                // Clears the next row's leading term using the row pair just stored.
                if (P != 0)
                {
                    Q -= P * Pl;
                    K -= P * H;
                    P = 0;
                }

                W[level, 0] = X;
                W[level, 1] = 0;
                W[level, 2] = Y;
                level++;

                W[level, 0] = Pt;
                W[level, 1] = Pl;
                W[level, 2] = H;
                level++;

                if (level >= c - 2) break;

                R = Q;
                X = Z;
                Y = K;
                Pt = 1;
                Pl = 1;
                H = 2 * V[v++];
                P = -2;
                Q = 2;
                Z = -1;
                K = 0;
            }

            // last row
            R = Q;
            X = Z;
            Y = K;
            Pt = 2;
            Pl = 0;
            H = V[v++];
            f = 1 / R;

            X *= f;
            Y *= f;

            Pt += X;
            H += Y;
            H /= Pt;
            Pt = 1;

            W[level, 0] = X;
            W[level, 1] = 0;
            W[level, 2] = Y;
            level++;

            W[level, 0] = Pt;
            W[level, 1] = Pl;
            W[level, 2] = H;
            level++;

            // v ends one past the last value, so after this step B[--v] starts filling at index n
            // - 1.
            v--;

            // back substitution from the bottom row to the top
            while (level > 0)
            {
                level--;

                // The bottom row has no row beneath it to eliminate against.
                if (level < c - 1)
                {
                    f = W[level, 1];

                    if (f != 0)
                    {
                        W[level, 1] = 0;
                        W[level, 2] = W[level, 2] - f * W[level + 1, 2];
                    }
                }

                // Each pass fills one segment, B and then A, going from the last segment to the
                // first.
                B[--v] = W[level, 2];

                level--;

                f = W[level, 0];

                if (f != 0)
                {
                    W[level, 0] = 0;
                    W[level, 2] = W[level, 2] - f * W[level + 1, 2];
                }

                A[v] = W[level, 2];
            }

        }
    }
}
