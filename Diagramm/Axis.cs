/*
 * Holds the styling, value range and tick count shared by the diagram's axes, and raises
 * PropertyChanged through Changed whenever a property setter runs. GetInterv turns a value range
 * and a tick-count limit into a rounded tick step, which derived axes store in TickInterv before
 * drawing ticks.
 */
namespace Diagramm
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media;

    public class Axis : INotifyPropertyChanged
    {
        public Diagram D = null;

        /// <summary>
        /// Tick step in user units. It is written by the derived axis while drawing and read back
        /// when ticks are classified.
        /// </summary>
        internal double TickInterv = 0;
        /// <summary>
        /// Grid-line pen. It is left unset here, and YAxis.Draw rebuilds it on every call.
        /// </summary>
        protected Pen DashPen;
        public double LastMin;
        protected double axisThickness = 0, majorTickThickness = 0, minorTickThickness = 0, majorTickLength = 0, minorTickLength = 0;
        private double axisTextSize = 0;
        protected Color color = Colors.Black;
        protected double min = 0, max = 0;

        protected int majorTickCount = 0;

        public Stack<ZoomRange> ZoomRangeStack = new Stack<ZoomRange>();

        /// <summary>
        /// Defaults are in screen units: tick lengths of 5 and 3, thicknesses of 1.5 and 1, and a
        /// text size of 10. Min and Max both stay 0 until they are set, so a range must be assigned
        /// before values are mapped.
        /// </summary>
        public Axis(Diagram D)
        {
            this.D = D;
            color = Colors.Black;
            majorTickLength = 5;
            minorTickLength = 3;
            majorTickThickness = 1.5;
            minorTickThickness = 1;
            axisThickness = 1.5;
            axisTextSize = 10;
        }

        #region Axiseigenschaften

        public double AxisThickness
        {
            get { return this.axisThickness; }
            set
            {
                this.axisThickness = value;
                this.Changed("AxisThickness");
            }
        }

        public double MajorTickThickness
        {
            get { return this.majorTickThickness; }
            set
            {
                this.majorTickThickness = value;
                this.Changed("MajorTickThickness");
            }
        }

        public double MinorTickThickness
        {
            get { return this.minorTickThickness; }
            set
            {
                this.minorTickThickness = value;
                this.Changed("MinorTickThickness");
            }
        }

        public double MajorTickLength
        {
            get { return this.majorTickLength; }
            set
            {
                this.majorTickLength = value;
                this.Changed("MajorTickLength");
            }
        }

        public double MinorTickLength
        {
            get { return this.minorTickLength; }
            set
            {
                this.minorTickLength = value;
                this.Changed("MinorTickLength");
            }
        }

        public double AxisTextSize
        {
            get { return this.axisTextSize; }
            set
            {
                this.axisTextSize = value;
                this.Changed("AxisTextSize");
            }
        }

        public Color Color
        {
            get { return this.color; }
            set
            {
                this.color = value;
                this.Changed("Color");
            }
        }

        /// <summary>
        /// This setter only raises PropertyChanged. YAxis hides it with its own Min and Max to add
        /// a range event.
        /// </summary>
        public double Min
        {
            get { return this.min; }
            set
            {
                this.min = value;
                this.Changed("Min");
            }
        }

        public double Max
        {
            get { return this.max; }
            set
            {
                this.max = value;
                this.Changed("Max");
            }
        }

        public int MajorTickCount
        {
            get { return this.majorTickCount; }
            set
            {
                this.majorTickCount = value;
                this.Changed("MajorTickCount");
            }
        }

        #endregion Axiseigenschaften

        /// <summary>
        /// Walks the 1-2-5 series from 1e-9 upward and returns the first step that splits the range
        /// into fewer than Tickcount parts. Example: Min 0, Max 100, Tickcount 20 gives 5 (100/5 =
        /// 20, not below 20) and then 10 (10 &lt; 20), so the result is 10. A zero or negative
        /// range returns 1e-9 at once. If even 5e9 is too small, the range is divided evenly by
        /// Tickcount instead.
        /// </summary>
        protected double GetInterv(double Min, double Max, int Tickcount)
        {
            int[] faktors = { 1, 2, 5 };
            double interv = 0;
            double len = Max - Min;

            for (int i = -9; i <= 9; i++)
            {
                for (int j = 0; j <= 2; j++)
                {
                    interv = faktors[j] * System.Math.Pow(10, i);
                    if (((len / interv) < Tickcount))
                    { return interv; }
                }
            }
            return len / Tickcount;
        }

        #region PropertyChated

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Passes the property name to any subscribers. When nobody subscribes, nothing happens.
        /// </summary>
        protected void Changed(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion PropertyChated
    }
}
