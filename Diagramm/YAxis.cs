/*
 * Maps values of one vertical axis to screen Y inside the diagram's plot area, places the axis
 * beside the others in D.YAxisList, and draws its line, ticks, labels, grid lines and unit. Draw
 * is the entry point. It rebuilds the pens, recomputes the diagram margins, derives the axis X
 * position, picks a tick step by AxisType, and sends each tick through DrawTickLines, DrawTick and
 * DrawTickText. DashPen and NullPen are created in Draw and read while ticks are drawn. Range
 * changes raise OnYRangeChanged before PropertyChanged.
 */
namespace Diagramm
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Media;

    public class YAxis : Axis
    {
        /// <summary>
        /// Horizontal screen space this axis takes beside the plot. SetMargins sums it per side,
        /// and GetXPos uses it to push later axes outward.
        /// </summary>
        private double distance = 50;
        private string formatStr = "G9";
        private string unit = string.Empty;
        /// <summary>
        /// Screen X of the axis line, recomputed by GetXPos on every Draw.
        /// </summary>
        private double xPosYAxis = 0;
        private YAxisPos axisPos = YAxisPos.Left;
        private YAxisType axisType;
        private AutorangeMode autoSize = AutorangeMode.Full;
        private Pen NullPen;
        private bool autoSetMajorTickCount;

        public event YTickTextDrawingEventhandler OnTickTextDraw;

        public event YAxisTypeChangedEventHandler OnYAxisTypeChanged;

        public event RangeChangedEventHandler OnYRangeChanged;

        #region Propertys

        public YAxis(Diagram D, YAxisType AxisType)
            : base(D)
        {
            // This count is the upper bound GetInterv uses for the number of intervals on Curve
            // and CosPhi axes.
            majorTickCount = 20;
            this.AutoSetMajorTickCount = true;
            this.axisType = AxisType;
        }

        public double Distance
        {
            get { return this.distance; }
            set
            {
                this.distance = value;
                this.Changed("Distance");
            }
        }

        public string FormatStr
        {
            get { return this.formatStr; }
            set
            {
                this.formatStr = value;
                this.Changed("FormatStr");
            }
        }

        public string Unit
        {
            get { return this.unit; }
            set
            {
                this.unit = value;
                this.Changed("Unit");
            }
        }

        public double XPosYAxis
        {
            get { return this.xPosYAxis; }
        }

        public YAxisPos AxisPos
        {
            get { return this.axisPos; }
            set
            {
                this.axisPos = value;
                this.Changed("AxisPos");
            }
        }

        public YAxisType AxisType
        {
            get { return this.axisType; }
            set
            {
                this.axisType = value;
                // OnYAxisTypeChanged fires before PropertyChanged, and it fires even when the
                // assigned type equals the current one.
                if (this.OnYAxisTypeChanged != null) this.OnYAxisTypeChanged(this);
                this.Changed("AxisType");
            }
        }

        public AutorangeMode AutoSize
        {
            get { return this.autoSize; }
            set
            {
                this.autoSize = value;
                this.Changed("AutoSize");
            }
        }

        /// <summary>
        /// Hides the base Min, so only assignments made through a YAxis reference raise
        /// OnYRangeChanged. Setting Min and then Max raises the event twice, and the first event
        /// still carries the old Max.
        /// </summary>
        public new double Min
        {
            get { return this.min; }
            set
            {
                this.min = value;
                if (this.OnYRangeChanged != null) this.OnYRangeChanged(D, Min, Max);
                this.Changed("Min");
            }
        }

        public new double Max
        {
            get { return this.max; }
            set
            {
                this.max = value;
                if (this.OnYRangeChanged != null) this.OnYRangeChanged(D, Min, Max);
                this.Changed("Max");
            }
        }

        public bool AutoSetMajorTickCount
        {
            get { return this.autoSetMajorTickCount; }
            set
            {
                this.autoSetMajorTickCount = value;
                this.Changed("AutoSetMajorTickCount");
            }
        }

        #endregion Propertys

        /// <summary>
        /// Writes both bounds before notifying, so listeners get a single OnYRangeChanged with the
        /// final pair and never see a half-updated range.
        /// </summary>
        public void SetYRange(double Min, double Max)
        {
            this.min = Min;
            this.max = Max;
            if (this.OnYRangeChanged != null) this.OnYRangeChanged(D, Min, Max);
            this.Changed("Min");
            this.Changed("Max");
        }

        /// <summary>
        /// Min maps to the bottom edge (DiagramTop + DiagramHeight) and max to DiagramTop, so max
        /// must differ from min. Example: top 10, height 200, range 0..100, value 25 gives 10 + 200
        /// - 0.25 * 200 = 160.
        /// </summary>
        public double UserCordToScreen(double uy)
        {
            return D.DiagramTop + D.DiagramHeight - (uy - min) / (max - min) * D.DiagramHeight;
        }

        /// <summary>
        /// Inverse of UserCordToScreen. With the same numbers, y 160 gives 0 - (160 - 10 - 200) *
        /// 100 / 200 = 25.
        /// </summary>
        public double ScreenToUserCord(double y)
        {
            return Min - (y - D.DiagramTop - D.DiagramHeight) * (max - min) / D.DiagramHeight;
        }

        /// <summary>
        /// Starts from the screen edges of the X range and walks D.YAxisList up to YAx. Each
        /// earlier Left axis moves the left edge outward by its distance, and each earlier Right
        /// axis moves the right edge. Example: two earlier left axes of 50 put a third left axis
        /// 100 left of the plot. The side chosen at the end is this axis's own, and Draw passes
        /// this.
        /// </summary>
        private double GetXPos(YAxis YAx)
        {
            double L = D.XAxis.UserCordToScreen(D.XAxis.Min), R = D.XAxis.UserCordToScreen(D.XAxis.Max);
            foreach (YAxis YAxis in D.YAxisList)
            {
                if (YAxis == YAx)
                {
                    break;
                }
                else if (YAxis.axisPos == YAxisPos.Left)
                    L -= YAxis.distance;
                else if (YAxis.axisPos == YAxisPos.Right)
                    R += YAxis.distance;
            }
            if (axisPos == YAxisPos.Left)
                return L;
            else
                return R;
        }

        /// <summary>
        /// Sums Distance per side, with every non-Left axis counted on the right, and assigns each
        /// sum as a diagram margin of at least 30. Example: two left axes of 50 give DiagramLeft
        /// 100, and no right axes give DiagramRight 30.
        /// </summary>
        private void SetMargins()
        {
            double Left = 0;
            double Right = 0;
            foreach (YAxis YAxis in D.YAxisList)
            {
                if (YAxis.axisPos == YAxisPos.Left)
                    Left += YAxis.Distance;
                else
                    Right += YAxis.Distance;
            }

            if (Left > 30) D.DiagramLeft = Left;
            else D.DiagramLeft = 30;

            if (Right > 30) D.DiagramRight = Right;
            else D.DiagramRight = 30;
        }

        private bool DrawTickText(DrawingContext dc, double uY)
        {
            // Snaps values within 1e-12 of zero to 0, so rounding left over from half-step tick
            // stepping prints as 0 and not as a tiny exponent.
            if (Math.Abs(uY) < 0.000000000001) uY = 0;
            string[] texts;

            // A CosPhi label shows the absolute value of AnzeigeWertAusCos with a sign suffix. For
            // example, 0.2 becomes 0.8 ind, -0.3 becomes 0.7 cap, and anything under 0.001 prints
            // as 0.
            if (axisType == YAxisType.CosPhi)
            {
                string end;
                if (uY < 0) end = " cap";
                else end = " ind";
                double cos = Math.Abs(AnzeigeWertAusCos(uY));
                if (cos < 0.001) texts = new string[] { "0" + end, string.Empty };
                else texts = new string[] { cos.ToString(formatStr) + end, string.Empty };
            }
            else texts = new string[] { uY.ToString(formatStr), string.Empty };

            // The handler may replace both entries by ref. A non-empty second entry adds a second
            // label line.
            if (OnTickTextDraw != null) OnTickTextDraw(this, uY, ref texts);

            double OffsetY1, OffsetY2;

            // A single line is centred on the tick. With two lines, the first sits one text height
            // above the tick and the second starts at the tick.
            if (texts[1] == string.Empty)
            {
                OffsetY1 = -AxisTextSize / 2;
                OffsetY2 = 0;
            }
            else
            {
                OffsetY1 = -AxisTextSize;
                OffsetY2 = 0;
            }

            // Labels are anchored at the outer end of a major tick, converted to X-axis user
            // units. A left axis right-aligns its text, and a right axis left-aligns it.
            if (axisPos == YAxisPos.Left)
            {
                D.DrawText(dc, this, texts[0], D.XAxis.ScreenToUserCord(xPosYAxis - majorTickLength), uY, -2, OffsetY1, AxisTextSize, color, TextAlignment.Right);
                if (texts[1] != string.Empty) D.DrawText(dc, this, texts[1], D.XAxis.ScreenToUserCord(xPosYAxis - majorTickLength), uY, -2, OffsetY2, AxisTextSize, color, TextAlignment.Right);
            }
            else
            {
                D.DrawText(dc, this, texts[0], D.XAxis.ScreenToUserCord(xPosYAxis + majorTickLength), uY, 2, OffsetY1, AxisTextSize, color, TextAlignment.Left);
                if (texts[1] != string.Empty) D.DrawText(dc, this, texts[1], D.XAxis.ScreenToUserCord(xPosYAxis + majorTickLength), uY, 2, OffsetY2, AxisTextSize, color, TextAlignment.Left);
            }
            // False only when both texts are empty. DrawTick then skips the tick mark, so a
            // handler that blanks both texts hides the whole tick.
            return (texts[0] != string.Empty || texts[1] != string.Empty);
        }

        /// <summary>
        /// The tick mark is always requested. A horizontal grid line across the full X range is
        /// added only on major ticks of the axis that is D.AktYAxis, and the zero value gets the
        /// dash-dot NullPen.
        /// </summary>
        private void DrawTickLines(DrawingContext dc, double YPos, bool MajorTick)
        {
            DrawTick(dc, YPos, MajorTick);
            if (D.AktYAxis == this)
            {
                Pen pen;
                if (Math.Abs(YPos) < 0.000000000001) pen = NullPen;
                else pen = DashPen;

                if (MajorTick)
                    D.DrawLine(dc, D.XAxis.Min, YPos, D.XAxis.Max, YPos, pen, false);
            }
        }

        /// <summary>
        /// Ticks come in half-step increments, and a tick is major when it lies on a multiple of
        /// TickInterv within 1e-8. A remainder just under TickInterv also counts, because % on
        /// doubles can leave one. With a step of 10, 20 is major and 25 is minor.
        /// </summary>
        private bool isMajorTick(double TickPos, double TickInterv)
        {
            double eps = 0.00000001;
            double rem = Math.Abs(TickPos % TickInterv);
            return (rem < eps || Math.Abs(rem - TickInterv) < eps);
        }

        /// <summary>
        /// A positive value c maps to 1 - c and any other value to -1 - c. For example, 0.2 gives
        /// 0.8, -0.3 gives -0.7, and 0 gives -1.
        /// </summary>
        internal double AnzeigeWertAusCos(double cos)
        {
            if (cos > 0) return 1 - cos;
            else return -1 - cos;
        }

        #region Drawing

        /// <summary>
        /// Pens are rebuilt from the current color on each call. DashPen is at half opacity and 0.5
        /// wide with a 2-on, 8-off dash, and NullPen uses a dash-dot pattern.
        /// </summary>
        internal void Draw(DrawingContext dc)
        {
            var brush = new SolidColorBrush(color);
            var light = new SolidColorBrush(color);
            light.Opacity = 0.5;
            DashPen = new Pen(light, 0.5);
            DashPen.DashStyle = new DashStyle(new double[] { 2, 8 }, 0);
            var nullBrush = new SolidColorBrush(color);
            nullBrush.Opacity = 1;
            NullPen = new Pen(nullBrush, 1);
            NullPen.DashStyle = new DashStyle(new double[] { 8, 6, 1, 6 }, 0);

            // Margins are recomputed from the whole YAxisList for every axis drawn, before this
            // axis's X position is taken from the X-axis edges.
            SetMargins();
            xPosYAxis = GetXPos(this);
            Pen pen = new Pen(brush, axisThickness);
            //Axisline
            dc.DrawLine(pen, new Point(xPosYAxis, UserCordToScreen(min)), new Point(xPosYAxis, UserCordToScreen(max)));

            // State axes use a fixed step of 1. Curve and CosPhi derive the step from the range
            // and majorTickCount.
            switch (AxisType)
            {
                case YAxisType.Curve:
                    TickInterv = GetInterv(min, max, majorTickCount);
                    break;

                case YAxisType.CosPhi:
                    TickInterv = GetInterv(min, max, majorTickCount);
                    break;

                case YAxisType.State:
                    TickInterv = 1;
                    break;
            }
            // The upward walk starts at min truncated toward zero to a whole step, moves in half
            // steps, and draws only positions inside [min, max].
            double TickStart = Math.Truncate(min / TickInterv) * TickInterv;
            while (TickStart <= max)
            {
                if (TickStart >= min)
                    DrawTickLines(dc, TickStart, isMajorTick(TickStart, TickInterv));
                TickStart += (TickInterv / 2);
            }

            // The downward walk from max reaches positions the upward walk skips. Example: range
            // -27..7 with step 10 starts the upward walk at -20, missing -25, while the downward
            // walk from 0 reaches -25.
            TickStart = Math.Truncate(max / TickInterv) * TickInterv;
            while (TickStart >= min)
            {
                if (TickStart < max)
                    DrawTickLines(dc, TickStart, isMajorTick(TickStart, TickInterv));
                TickStart -= (TickInterv / 2);
            }
            DrawUnit(dc);
        }

        /// <summary>
        /// On State axes, minor ticks are never drawn. Major ticks on any axis are drawn only when
        /// DrawTickText produced some text, and that label is drawn first.
        /// </summary>
        private void DrawTick(DrawingContext dc, double uY, bool MajorTick)
        {
            double uL;
            double TickLength;
            if (MajorTick)
                TickLength = majorTickLength;
            else
                TickLength = minorTickLength;

            bool txtExists = (axisType != YAxisType.State);
            if (MajorTick)
                txtExists = DrawTickText(dc, uY);
            if (txtExists)
            {
                if (axisPos == YAxisPos.Left)
                {
                    uL = D.XAxis.ScreenToUserCord(xPosYAxis - TickLength);
                }
                else
                {
                    uL = D.XAxis.ScreenToUserCord(xPosYAxis + TickLength);
                }
                var brush = new SolidColorBrush(color);
                Pen pen = null;
                if (MajorTick)
                    pen = new Pen(brush, majorTickThickness);
                else
                    pen = new Pen(brush, minorTickThickness);

                // The Y value is given in this axis's units. Both X ends are converted from screen
                // positions to X-axis user units, from the tick's outer end to the axis line.
                D.DrawLine(dc, this, uL, uY, D.XAxis.ScreenToUserCord(xPosYAxis), uY, pen, false);
            }
        }

        /// <summary>
        /// Draws the unit text in Arial at size 15 and 60% opacity, above the top of the axis at
        /// max and lifted by its own height plus 5. It is right-aligned on a left axis and
        /// left-aligned on a right axis.
        /// </summary>
        private void DrawUnit(DrawingContext dc)
        {
            Typeface txtFont = new Typeface("Arial");
            var light = new SolidColorBrush(color);
            light.Opacity = 0.6;
            FormattedText txt = new FormattedText(Unit, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, txtFont, 15, light);

            if (axisPos == YAxisPos.Left)
            {
                txt.TextAlignment = TextAlignment.Right;
                D.DrawText(dc, txt, this, D.XAxis.ScreenToUserCord(xPosYAxis), max, -majorTickLength - 2, -txt.Height - 5);
            }
            else
            {
                txt.TextAlignment = TextAlignment.Left;
                D.DrawText(dc, txt, this, D.XAxis.ScreenToUserCord(xPosYAxis), max, majorTickLength + 2, -txt.Height - 5);
            }
        }

        #endregion Drawing
    }
}
