using System.ServiceProcess;

namespace CalmeLor
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // ServiceBase.Run blocks until the service stops. Service1's constructor already
            // starts its timers.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
			{
				new Service1()
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
