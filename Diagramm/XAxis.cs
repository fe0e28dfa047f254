/*
 * Maps X values between user coordinates and screen pixels, raises events when the visible range
 * changes, and draws the X axis line, ticks, dashed grid lines and labels. On the time axis types
 * the range is a count of microseconds, read through swtools. On the Float type it is a plain
 * number. Draw picks a routine by AxisType. DateTime and Float choose a tick interval, find the
 * last tick at or below max, walk back in half-intervals to min, then walk forward and alternate
 * minor and major ticks. Day and Month step whole calendar units instead. Drawing stores
 * TickInterv, and cursor text formatting later reads that value.
 */
using SWTOOLS;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace Diagramm
{
    public class XAxis : Axis
    {
        public event XDateTimeTickTextDrawingEventhandler OnDateTimeTickTextDraw;
        public event XFloatTickTextDrawingEventhandler OnFloatTickTextDraw;
        public event RangeChangedEventHandler OnXRangeChanged;
        public event TimeRangeChangedEventHandler OnTimeRangeChanged;
        public event XAxisTypeChangedEventHandler OnXAxisTypeChanged;
        
        /// <summary>
        /// Unchanged values are ignored. A change raises OnXRangeChanged with the diagram and the
        /// full range, then the property notice.
        /// </summary>
        public double Min { get { return min; } set { if (value == min) return; min = value; if (OnXRangeChanged != null) OnXRangeChanged(D, Min, Max); Changed("Min"); } }
        public double Max { get { return max; } set { if (value == max) return; max = value; if (OnXRangeChanged != null) OnXRangeChanged(D, Min, Max);  Changed("Max"); } }
        /// <summary>
        /// Writes both fields directly, skipping the equality checks of the Min and Max setters, so
        /// the range event is always raised. The time range event and the Min and Max property
        /// notices follow only for the DateTime, Day and Month types.
        /// </summary>
        public void SetXRange(double Min, double Max)
        {
            this.min = Min;
            this.max = Max;
            if (OnXRangeChanged != null) OnXRangeChanged(D, Min, Max);
            if (axisType == XAxisType.DateTime || axisType == XAxisType.Day || axisType == XAxisType.Month)
            {
                DateTime TMin = swtools.Time1980µsToTime((long)Min);
                DateTime TMax = swtools.Time1980µsToTime((long)Max);
                if (OnTimeRangeChanged != null) OnTimeRangeChanged(D, TMin, TMax);
                Changed("Min");
                Changed("Max");
            }
        }
        /// <summary>
        /// The width is in microsecond units. A range narrower than 1 is widened to one second by
        /// moving min down to max minus 1E6. No event is raised here, so callers fire their own
        /// events afterwards.
        /// </summary>
        private void SetMinTimeRangeIfToSmall()   // wenn man bis to small reinzommt
        {
            if (Math.Abs(max - min) < 1.0)
            {
                min = max - 1E6; // eine Sekunde Minimum zeigen
            }
        }

        /// <summary>
        /// A DateTime tick is 100 ns, so differences under 10 ticks (1 µs) count as unchanged.
        /// Assigning through Min raises OnXRangeChanged before the one-second minimum is applied.
        /// OnTimeRangeChanged then reports the adjusted range.
        /// </summary>
        public DateTime Tmin { get { return swtools.Time1980µsToTime((long)min); } set { if (Math.Abs(value.Ticks - swtools.Time1980µsToTime((long)min).Ticks) < 10) return; Min = swtools.TimeToTime1980µs(value); SetMinTimeRangeIfToSmall(); if (OnTimeRangeChanged != null) OnTimeRangeChanged(D, Tmin, Tmax); } }
        public DateTime Tmax { get { return swtools.Time1980µsToTime((long)max); } set { if (Math.Abs(value.Ticks - swtools.Time1980µsToTime((long)max).Ticks) < 10) return; Max = swtools.TimeToTime1980µs(value); SetMinTimeRangeIfToSmall(); if (OnTimeRangeChanged != null) OnTimeRangeChanged(D, Tmin, Tmax); } }
        /// <summary>
        /// Returns early only when both ends are within 1 µs of the current range. Otherwise it
        /// sets both ends before raising any event, so handlers never see half of the update.
        /// </summary>
        public void SetXRangeTime(DateTime TMin, DateTime TMax)
        {
            if (Math.Abs(TMin.Ticks - Tmin.Ticks) < 10L && Math.Abs(TMax.Ticks - Tmax.Ticks) < 10L)
                return;
            this.min = swtools.TimeToTime1980µs(TMin);
            this.max = swtools.TimeToTime1980µs(TMax);
            SetMinTimeRangeIfToSmall();
            if (OnXRangeChanged != null) OnXRangeChanged(D, Min, Max);
            if (OnTimeRangeChanged != null) OnTimeRangeChanged(D, Tmin, Tmax);
            Changed("Min"); Changed("Max");
        }
        /// <summary>
        /// Raises both range events again without changing anything. The time event is raised even
        /// on a Float axis, with min and max read as times.
        /// </summary>
        public void Refresh()
        {
            if (OnXRangeChanged != null) OnXRangeChanged(D, Min, Max);
            if (OnTimeRangeChanged != null) OnTimeRangeChanged(D, Tmin, Tmax);
        }


        /// <summary>
        /// Candidate tick intervals in microseconds, in ascending order. GetZeitInterv scans them
        /// from the start and depends on that order.
        /// </summary>
        private readonly long[] fµs = new long[]
        {
            1,2,5, // 1 2 5
            10,20,50, // 10 20 50
            100,200,500, // 100 200 500
            1000,2000,5000, // 1ms 2ms 5ms
            10000,20000,50000, // 10 20 50 
            100000,200000,500000, // 0.1, 0.2 0.5 sek
            1000000,2000000,5000000,10000000,30000000,60000000, // 1  2  5  10  30  60 sek
            120000000, 300000000, 900000000, // 2min 5min 15min
            1800000000, 3600000000, 7200000000, 21600000000, // 30min 1h 2h 6h
            43200000000, 86400000000, 172800000000, // 12h 1d 2d
            604800000000, 1209600000000, 2419200000000, 4838400000000, // 1w 2w 4w 8w
            9676800000000, 19353600000000, 38707200000000, 77414400000000, 154828800000000 // 16w 32 64 128 256
        };

        XAxisType axisType = XAxisType.DateTime;
        public XAxis(Diagram D, XAxisType AxisType)
            : base(D)
        {
            axisType = AxisType;
            // Ten major ticks is the target density that the DateTime and Float interval choice
            // divides the range by.
            majorTickCount = 10;
            DashPen = new Pen(new SolidColorBrush(Colors.DarkGray) { Opacity = 0.5, }, 1);
            // The grid pen is half-transparent dark gray, drawn as 2 units of dash followed by 4
            // units of gap.
            DashPen.DashStyle = new DashStyle(new double[] { 2, 4 }, 0);
        }
        /// <summary>
        /// Raises OnXAxisTypeChanged on every assignment, even when the type stays the same.
        /// </summary>
        public XAxisType AxisType { get { return axisType; } set { axisType = value; if (OnXAxisTypeChanged != null) OnXAxisTypeChanged(this); } }
        /// <summary>
        /// Linear mapping of the range onto the plot width. For example, with min 0, max 100, width
        /// 500 and left 50, the value 20 maps to 100 + 50 = 150.
        /// </summary>
        public double UserCordToScreen(double ux)
        {
            double xx = (ux - min) / (max - min) * D.DiagramWidth;
            return xx + D.DiagramLeft;
        }
        public double ScreenToUserCord(double x)
        {
            return (x - D.DiagramLeft) * (max - min) / D.DiagramWidth + min;
        }

        /// <summary>
        /// Takes the first table entry larger than range/TickCount, or the last entry if none is
        /// larger. For example, a 60 s range with 10 ticks gives 6,000,000 µs; 5,000,000 is not
        /// larger, so the result is 10,000,000 (10 s).
        /// </summary>
        private long GetZeitInterv(long Min, long Max, int TickCount)
        {
            long range = Max - Min;
            long interval = range / TickCount;
            int i = 0;
            while (fµs[i] <= interval && i < fµs.Length - 1) i++;
            return fµs[i];
        }
        /// <summary>
        /// Rounds Tmax down to a multiple of the interval. For example, Tmax 125,000,000 with
        /// interval 10,000,000 gives 120,000,000. The loop covers negative Tmax, where integer
        /// division rounds toward zero and lands above Tmax.
        /// </summary>
        private long FindLastTickPos(long Tmax, long Intervall)
        {
            long ltp, ltp0;
            DateTime T1 = swtools.Time1980µsToTime(Tmax);
            T1 = T1.Date;
            ltp0 = swtools.TimeToTime1980µs(T1.AddDays(1));
            ltp = ltp0;
            ltp = (Tmax / Intervall) * Intervall;
            while (ltp > Tmax) { ltp -= Intervall; }
            return ltp;
        }
        public double FromTime(DateTime DT)
        {
            return swtools.TimeToTime1980µs(DT);
        }
        public DateTime ToTime(double X)
        {
            return swtools.Time1980µsToTime((long)X);
        }
        private void DrawTick(DrawingContext dc, double uX, bool MajorTick)
        {
            DrawTick(dc, uX, MajorTick, Color);
        }

        private void DrawTick(DrawingContext dc, double uX, bool MajorTick, Color CL)
        {
            double Länge;
            if (MajorTick) Länge = majorTickLength; else Länge = minorTickLength;
            // Screen Y grows downward, so adding the length puts the tick bottom below the
            // baseline at the Y axis minimum. The point is converted back to user coordinates
            // because D.DrawLine takes user values throughout this class.
            double tickBottom = D.AktYAxis.UserCordToScreen(D.AktYAxis.Min) + Länge;

            SolidColorBrush Br = new SolidColorBrush(CL);
            Pen P;
            if (MajorTick) P = new Pen(Br, majorTickThickness); else P = new Pen(Br, minorTickThickness);
            D.DrawLine(dc, uX, D.AktYAxis.Min, uX, D.AktYAxis.ScreenToUserCord(tickBottom), P, false);
        }

        internal void Draw(DrawingContext dc)
        {
            switch (axisType)
            {
                case XAxisType.DateTime: DrawDateTime(dc); break;
                case XAxisType.Day: DrawDay(dc); break;
                case XAxisType.Month: DrawMonth(dc); break;
                case XAxisType.Float: DrawFloat(dc); break;
            }
        }
        /// <summary>
        /// TickInterv is in microseconds. Each step down by a factor of ten adds one fractional
        /// digit, from none at 1 s or more to six at 1 µs. Intervals below 1 fall back to whole
        /// seconds. For example, 20,000 gives HH:mm:ss.ff.
        /// </summary>
        internal string getTimeStr(DateTime DT, double TickInterv)
        {
            if (TickInterv >= 1E6)
                return DT.ToString("HH:mm:ss");
            if (TickInterv >= 100000)
                return DT.ToString("HH:mm:ss.f");
            if (TickInterv >= 10000)
                return DT.ToString("HH:mm:ss.ff");
            if (TickInterv >= 1000)
                return DT.ToString("HH:mm:ss.fff");
            if (TickInterv >= 100)
                return DT.ToString("HH:mm:ss.ffff");
            if (TickInterv >= 10)
                return DT.ToString("HH:mm:ss.fffff");
            if (TickInterv >= 1)
                return DT.ToString("HH:mm:ss.ffffff");
            return DT.ToString("HH:mm:ss");
        }
        /// <summary>
        /// Uses the same precision steps as getTimeStr, with the date placed in front.
        /// </summary>
        internal string getDateTimeStr(DateTime DT, double TickInterv)
        {
            if (TickInterv >= 1E6)
                return DT.ToString("dd.MM.yy HH:mm:ss");
            if (TickInterv >= 100000)
                return DT.ToString("dd.MM.yy HH:mm:ss.f");
            if (TickInterv >= 10000)
                return DT.ToString("dd.MM.yy HH:mm:ss.ff");
            if (TickInterv >= 1000)
                return DT.ToString("dd.MM.yy HH:mm:ss.fff");
            if (TickInterv >= 100)
                return DT.ToString("dd.MM.yy HH:mm:ss.ffff");
            if (TickInterv >= 10)
                return DT.ToString("dd.MM.yy HH:mm:ss.fffff");
            if (TickInterv >= 1)
                return DT.ToString("dd.MM.yy HH:mm:ss.ffffff");
            return DT.ToString("dd.MM.yy HH:mm:ss");
        }
        /// <summary>
        /// Chooses the largest unit that the span reaches; negative spans are compared by absolute
        /// value. For example, 90 s gives 1m 30s 000ms, and 0.25 s falls through to 250ms.
        /// </summary>
        internal string getTimeSpanStr(TimeSpan TS)
        {
            if (Math.Abs(TS.TotalDays) >= 1)
                return string.Format("{0}T {1}h {2}m {3}s", TS.Days, TS.Hours, TS.Minutes, TS.Seconds).Trim();
            if (Math.Abs(TS.TotalHours) >= 1)
                return string.Format("{0}h {1}m {2}s", TS.Hours, TS.Minutes, TS.Seconds).Trim();
            if (Math.Abs(TS.TotalMinutes) >= 1)
                return string.Format("{0}m {1}s {2:D3}ms", TS.Minutes, TS.Seconds, TS.Milliseconds).Trim();
            if (Math.Abs(TS.TotalSeconds) >= 1)
                return string.Format("{0}s {1:D3}ms", TS.Seconds, TS.Milliseconds).Trim();
            return string.Format("{0:G}ms", TS.TotalMilliseconds);
        }
        /// <summary>
        /// TickInterv is stored on the axis so cursor text formatting can match the precision that
        /// was drawn.
        /// </summary>
        private void DrawDateTime(DrawingContext dc)
        {
            TickInterv = GetZeitInterv((long)min, (long)max, MajorTickCount);
            double tpos = FindLastTickPos((long)max, (long)TickInterv);

            Pen P = new Pen(Brushes.Black, axisThickness);
            D.DrawLine(dc, min, D.AktYAxis.Min, max, D.AktYAxis.Min, P, false);

            // The backward walk below checks every half-interval position from the last tick down
            // to min. timeonly stays true only if all of those positions fall on midnight. day
            // becomes true if any of them does.
            bool timeonly = true;
            bool day = false;
            bool haveMajorTick = true;
            // Walk back from the last major tick, flipping major and minor, until the position
            // falls below min. For example, with min 5, interval 10 and last tick 20, the walk
            // visits 15, 10, 5 and stops at 0.
            while (tpos >= min)
            {
                if (ToTime(tpos).TimeOfDay.TotalSeconds != 0) timeonly = false; else day = true;
                tpos -= TickInterv / 2; haveMajorTick = !haveMajorTick;
            }
            // Step forward once so tpos is the first half-interval position at or above min, with
            // its flag restored. In the example this is 5, a minor tick, followed by a major tick
            // at 10.
            tpos += TickInterv / 2; haveMajorTick = !haveMajorTick;
            while (tpos <= Max)
            {
                DrawTick(dc, tpos, haveMajorTick);
                if (haveMajorTick)
                {
                    D.DrawLine(dc, tpos, D.AktYAxis.Min, tpos, D.AktYAxis.Max, DashPen, false);
                    DateTime DT = ToTime(tpos);
                    string Time = getTimeStr(DT, TickInterv);
                    string weekDayDateMonth = DT.Date.ToString("ddd dd.MM.yy");
                    if (OnDateTimeTickTextDraw != null)
                    {
                        string[] text = new string[] { Time, weekDayDateMonth };
                        OnDateTimeTickTextDraw(DT, ref text);
                        if (text.Length > 0) Time = text[0];
                        if (text.Length > 1) weekDayDateMonth = text[1];
                    }
                    Color C;
                    if (DT.DayOfWeek == DayOfWeek.Sunday) C = Colors.Red; else C = Colors.Black;
                    // If every tick is at midnight, only the date is shown, in size 10.
                    if (timeonly)
                    {
                        D.DrawText(dc, weekDayDateMonth, tpos, D.AktYAxis.Min, 0, 4, 10, C, TextAlignment.Center);
                    }
                    else
                    {
                        // Ticks not at midnight show only the time once a date has been shown or
                        // midnight lies in view. Otherwise the tick gets both lines, and day is
                        // set so later ticks that are not at midnight drop the date.
                        if (swtools.Time1980µsToTime((long)tpos).TimeOfDay.TotalSeconds != 0 && day)
                        {
                            D.DrawText(dc, Time, tpos, D.AktYAxis.Min, 0, 4, 10, C, TextAlignment.Center);
                        }
                        else
                        {
                            D.DrawText(dc, Time, tpos, D.AktYAxis.Min, 0, 4, AxisTextSize, C, TextAlignment.Center);
                            if (weekDayDateMonth != string.Empty) D.DrawText(dc, weekDayDateMonth, tpos, D.AktYAxis.Min, 0, 15, AxisTextSize, C, TextAlignment.Center);
                            day = true;
                        }
                    }
                }
                tpos += TickInterv / 2; haveMajorTick = !haveMajorTick;
            }
        }
        /// <summary>
        /// Lays out calendar day ticks starting exactly at Tmin. Major ticks carry day and year
        /// labels, and minor ticks fall on each day in between. Sundays are drawn in red.
        /// </summary>
        private void DrawDay(DrawingContext dc)
        {
            double ScreenSize = UserCordToScreen(max) - UserCordToScreen(min);
            TimeSpan diff = Tmax.Subtract(Tmin);
            var days = diff.Days;

            double PixelPerDay = ScreenSize / days;
            // Targets about 55 pixels between labels. For example, 1100 pixels over 100 days gives
            // 11 px per day, so labels fall every 5 days, with at least 1 day between them.
            int Days = (int)Math.Round(55 / PixelPerDay);
            if (Days < 1) Days = 1;

            DateTime Tzeitpos = Tmin;
            double tpos = swtools.TimeToTime1980µs(Tzeitpos);

            Pen P = new Pen(Brushes.Black, axisThickness);
            D.DrawLine(dc, min, D.AktYAxis.Min, max, D.AktYAxis.Min, P, false);
            while (tpos <= Max)
            {
                DrawTick(dc, tpos, true);
                D.DrawLine(dc, tpos, D.AktYAxis.Min, tpos, D.AktYAxis.Max, DashPen, false);
                DateTime DT = ToTime(tpos);
                string day = DT.Date.ToString("dd. MMM");
                string year = DT.Date.ToString("yyyy");
                if (OnDateTimeTickTextDraw != null)
                {
                    string[] text = new string[] { day, year };
                    // The handler receives the default texts by ref and may replace the array.
                    // Only the entries that are present override the defaults.
                    OnDateTimeTickTextDraw(DT, ref text);
                    if (text.Length > 0) day = text[0];
                    if (text.Length > 1) year = text[1];
                }
                Color C = Colors.Black;
                if (DT.DayOfWeek == DayOfWeek.Sunday) C = Colors.Red; else C = Colors.Black;
                D.DrawText(dc, day, tpos, D.AktYAxis.Min, 0, 4, AxisTextSize, C, TextAlignment.Center);
                D.DrawText(dc, year, tpos, D.AktYAxis.Min, 0, 15, AxisTextSize, C, TextAlignment.Center);
                // Steps one day at a time, drawing minor ticks. The position reached after Days
                // steps becomes the next major tick. Passing Max stops the steps, and the outer
                // loop then ends as well.
                for (int i = 0; i < Days; i++)
                {
                    Tzeitpos = Tzeitpos.AddDays(1);
                    tpos = swtools.TimeToTime1980µs(Tzeitpos);
                    if (tpos > Max) { break; }
                    DrawTick(dc, tpos, false);
                }
                tpos = swtools.TimeToTime1980µs(Tzeitpos);
            }
        }

        /// <summary>
        /// Returns the first day of the month after T, even when T is already the first of a month.
        /// For example, both 15 March and 1 March give 1 April.
        /// </summary>
        private DateTime FindFirstMonth(DateTime T)
        {
            DateTime T2 = T.AddMonths(1);
            return new DateTime(T2.Year, T2.Month, 1);
        }
        private void DrawMonth(DrawingContext dc)
        {
            double ScreenSize = UserCordToScreen(max) - UserCordToScreen(min);
            TimeSpan diff = Tmax.Subtract(Tmin);
            // Months are estimated as 30 days each and are used only to space the labels.
            var month = diff.Days / 30;

            double PixelPerMonth = ScreenSize / month;
            // For example, 900 pixels over 10 months gives 90 px per month; 45/90 rounds to 1, so
            // every month is labelled.
            int Months = (int)Math.Round(45 / PixelPerMonth);    //  180 Pixel / 4 (3 MonatsTicks) = 45 Pixel pro Monats tick
            if (Months < 1) Months = 1;

            DateTime Tpos = FindFirstMonth(Tmin);
            double tpos = swtools.TimeToTime1980µs(Tpos);

            Pen P = new Pen(Brushes.Black, axisThickness);
            D.DrawLine(dc, min, D.AktYAxis.Min, max, D.AktYAxis.Min, P, false);
            while (tpos <= Max)
            {
                DrawTick(dc, tpos, true);
                D.DrawLine(dc, tpos, D.AktYAxis.Min, tpos, D.AktYAxis.Max, DashPen, false);
                DateTime DT = ToTime(tpos);
                string day = DT.Date.ToString("d. MMM");
                string year = DT.Date.ToString("yyyy");
                if (OnDateTimeTickTextDraw != null)
                {
                    string[] text = new string[] { day, year };
                    OnDateTimeTickTextDraw(DT, ref text);
                    if (text.Length > 0) day = text[0];
                    if (text.Length > 1) year = text[1];
                }
                Color C = Colors.Black;
                D.DrawText(dc, day, tpos, D.AktYAxis.Min, 0, 4, AxisTextSize, C, TextAlignment.Center);
                D.DrawText(dc, year, tpos, D.AktYAxis.Min, 0, 15, AxisTextSize, C, TextAlignment.Center);
                for (int i = 0; i < Months; i++)
                {
                    Tpos = Tpos.AddMonths(1);
                    tpos = swtools.TimeToTime1980µs(Tpos);
                    if (tpos > Max) { break; }
                    DrawTick(dc, tpos, false);
                }
                tpos = swtools.TimeToTime1980µs(Tpos);
            }
        }

        /// <summary>
        /// Normalizes range/TickCount by its power of ten and rounds it up to a step of 1, 2 or 5.
        /// For example, a range of 37 with 10 ticks gives 3.7, which becomes 5. Log10 is truncated
        /// toward zero, so intervals below 1 leave interval10 under 1, which is why 0.2 and 0.5 are
        /// needed: 0.037 becomes 0.37, which becomes 0.05.
        /// </summary>
        private double GetFloatInterv(double Min, double Max, int TickCount)
        {
            double range = Max - Min;
            double interval = range / TickCount;
            double exp10 = Math.Truncate(Math.Log10(interval));
            double exp10_V = Math.Pow(10, exp10);
            double interval10 = interval / exp10_V;
            double IntFakt;

            if (interval10 <= 0.2) IntFakt = 0.2;
            else if (interval10 <= 0.5) IntFakt = 0.5;
            else if (interval10 <= 1.0) IntFakt = 1;
            else if (interval10 <= 2.0) IntFakt = 2;
            else if (interval10 <= 5.0) IntFakt = 5;
            else IntFakt = 10;
            return IntFakt * Math.Pow(10,exp10);
        }
        private double FindLastTickPos(double Max, double Intervall)
        {
            // Truncate rounds toward zero. For a negative Max the product lies above Max and the
            // loop steps down: Max -7 with interval 5 gives -5, then -10.
            double ltp = Math.Truncate(Max / Intervall) * Intervall;
            while (ltp > Max) { ltp -= Intervall; }
            return ltp;
        }

        /// <summary>
        /// Uses the same half-interval walk as DrawDateTime, back below min and then forward to
        /// Max, with numeric labels on the major ticks.
        /// </summary>
        private void DrawFloat(DrawingContext dc)
        {
            TickInterv = GetFloatInterv(min, max, MajorTickCount);
            double tpos = FindLastTickPos(max, TickInterv);

            Pen P = new Pen(Brushes.Black, axisThickness);
            D.DrawLine(dc, min, D.AktYAxis.Min, max, D.AktYAxis.Min, P, false);

            bool haveMajorTick = true;
            while (tpos >= min)
            {
                tpos -= TickInterv / 2; haveMajorTick = !haveMajorTick;
            }
            tpos += TickInterv / 2; haveMajorTick = !haveMajorTick;
            while (tpos <= Max)
            {
                DrawTick(dc, tpos, haveMajorTick);
                if (haveMajorTick)
                {
                    D.DrawLine(dc, tpos, D.AktYAxis.Min, tpos, D.AktYAxis.Max, DashPen, false);
                    Color C = Colors.Black;
                    // Repeated half-interval additions can leave a tiny residue near zero.
                    // Snapping it to zero makes the label read 0 instead of a value in exponent
                    // form.
                    if (Math.Abs(tpos) < 1e-10) tpos = 0.0;
                    string t = tpos.ToString("G8");
                    string[] text = new string[] { t, string.Empty };
                    if (OnFloatTickTextDraw != null)
                    {
                        OnFloatTickTextDraw(tpos, ref text);
                    }
                    // The handler may replace or shorten the array; a missing first entry keeps the
                    // default text. The second line is drawn only when a handler filled it in.
                    D.DrawText(dc, text.Length > 0 ? text[0] : t, tpos, D.AktYAxis.Min, 0, 4, 10, C, TextAlignment.Center);
                    if (text.Length > 1 && text[1] != string.Empty) D.DrawText(dc, text[1], tpos, D.AktYAxis.Min, 0, 15, 10, C, TextAlignment.Center);
                }
                tpos += TickInterv / 2; haveMajorTick = !haveMajorTick;
            }
        }
    }
}
