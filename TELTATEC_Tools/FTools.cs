using System;

namespace TELTATEC_Tools
{
    /// <summary>
    /// Paths of the installation, as FRAKONET_Tools.FTools gives them, and the interval grid.
    /// </summary>
    public static partial class FTools
    {
        public static string GetSystempfad()
        {
            return FRAKONET_Tools.FTools.GetSystempfad();
        }

        public static string GetProgrammpfad()
        {
            return FRAKONET_Tools.FTools.GetProgrammpfad();
        }

        /// <summary>
        /// The first point Start + k * Intervall after now (UTC); Start itself while it lies ahead.
        /// </summary>
        public static DateTime GetTimeStampNextIntervall(DateTime Start, TimeSpan Intervall)
        {
            DateTime now = DateTime.UtcNow;
            if (Start > now) return Start;
            return Start.AddTicks(((now - Start).Ticks / Intervall.Ticks + 1) * Intervall.Ticks);
        }
    }
}
