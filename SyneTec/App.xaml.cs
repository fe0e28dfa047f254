using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using SWTOOLS;
using System.Windows.Threading;
using System.Windows.Controls;
using System.CodeDom.Compiler;

namespace SyneTec
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
           
           
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            // this code enables that all GUI elements in all Windows are in the same language as the user wants
            swtools.DataDirMode = DataDirMode.Automatic;
            swtools.DataDir = swtools.GetDataDir ((DataDirMode)SyneTec.Properties.Settings.Default.DataDirMode );
            String LogFileName = swtools.DataDir + "ERRORS.LOG";
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(LogFileName));
             LogTextWriter ltw = new LogTextWriter();

             TextWriterTraceListener textListener = new TextWriterTraceListener(ltw, "ERRORS");
             textListener.TraceOutputOptions = textListener.TraceOutputOptions | TraceOptions.DateTime;

             Trace.Listeners.Add(textListener);
             Trace.AutoFlush = true;

            Trace.WriteLine(DateTime.Now.ToString() + string.Format (" Gerätemanager V{0} gestartet!",swtools.GetMainAssemblyName().Version.ToString()));
                 FrameworkElement.LanguageProperty.OverrideMetadata(
               typeof(FrameworkElement),
               new FrameworkPropertyMetadata(
                   System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag ) )   );





        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs  e)
        {



            Trace.WriteLine(String.Format ("===>BEGIN: {0}<===",e.Exception.GetType().ToString()));
            Trace.WriteLine (swtools.GetCompleteExceptionMessage(e.Exception));
            Trace.WriteLine(String.Format("===>END: {0}<===", e.Exception.GetType().ToString()));

            MessageBox.Show(swtools.GetCompleteExceptionMessage(e.Exception), "Fehler in der Anwendung aufgetreten!");



        }





        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            this.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
        }
    





       
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), STAThread, DebuggerNonUserCode]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
}





    public class LogTextWriter : TextWriter
    {
     


        const int MaxLength = 100000000;  // 100 MByte
        string Filename;
        public LogTextWriter() : base()
        {
            
            Filename = swtools.DataDir + "ERRORS.LOG";
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Filename));
           


        }

        public override void WriteLine(string value)
        {

            try
            {
                if (File.Exists(Filename))
                {
                    FileInfo fi = new FileInfo(Filename);

                    if (fi.Length > MaxLength)
                    {
                        String StrExt = System.IO.Path.GetExtension(Filename);
                        String StrFn = System.IO.Path.GetFileNameWithoutExtension(Filename);
                        String StrDir = System.IO.Path.GetDirectoryName(Filename);
                        String NewName = System.IO.Path.Combine(StrDir, StrFn) + "_OLD" + StrExt;
                        try
                        {
                            File.Delete(NewName);
                        }
                        catch (Exception)
                        {


                        }
                        File.Move(Filename, NewName);

                    }

                }

                if (!File.Exists(Filename))
                {

                    // Create a file to write to.
                    using (StreamWriter sw = File.AppendText(Filename))
                    {
                        sw.WriteLine(String.Format ("*** Logfile gestartet am {0} ***",DateTime.Now) );
                        sw.WriteLine(value);

                    }

                }
                else
                {
                    // This text is always added, making the file longer over time
                    // if it is not deleted.
                    using (StreamWriter sw = File.AppendText(Filename))
                    {
                        sw.WriteLine(value);

                    }

                }

            }
            catch (Exception)
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Filename));


            }





        }
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }









}
