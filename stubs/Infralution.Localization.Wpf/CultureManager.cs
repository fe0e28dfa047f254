// Stand-in for Infralution's WPF localization library: only the member the suite calls. Not the
// maker's code.
using System.Globalization;
using System.Threading;

namespace Infralution.Localization.Wpf
{
    /// <summary>
    /// The UI culture of the application: setting it switches the culture of the current thread, so
    /// that the resources are read in that language.
    /// </summary>
    public static class CultureManager
    {
        public static CultureInfo UICulture
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
            set { Thread.CurrentThread.CurrentUICulture = value; }
        }
    }
}
