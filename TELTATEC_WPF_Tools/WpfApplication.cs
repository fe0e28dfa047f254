namespace TELTATEC_WPF_Tools
{
    public static class WpfApplication
    {
        /// <summary>
        /// Lets the dispatcher work off what is pending, e.g. to show a status text before a long
        /// task: FRAKONET_WPF_Tools.WpfApplication.DoEvents.
        /// </summary>
        public static void DoEvents()
        {
            FRAKONET_WPF_Tools.WpfApplication.DoEvents();
        }
    }
}
