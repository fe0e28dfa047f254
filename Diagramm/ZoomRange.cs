/*
 * Stores one pair of lower and upper range bounds, exactly as given.
 */
namespace Diagramm
{
    public class ZoomRange
    {
        public double Min;
        public double Max;
        public ZoomRange(double Min, double Max)
        {
            this.Min = Min;
            this.Max = Max;
        }
    }
}
