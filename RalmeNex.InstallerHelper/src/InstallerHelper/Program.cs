using log4net;
using System;

namespace RalmeNex.InstallerHelper
{
    static class Program
    {
        private static ILog log;
        [STAThread]
        static void Main(string[] args)
        {
            log = LogManager.GetLogger(typeof(InstallerHelper));
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionTrapper);

            var installHelper = new InstallerHelper(new FileAccess(),
                                                            new DirectoryAccess(),
                                                            new AssemblyInstallerHelper(),
                                                            new WebAccess(),
                                                            new ProcessHelper());
            if (args.Length > 0 && args[0].Equals("-r"))
            {                
                installHelper.Uninstall();
                return;
            }

            if (args.Length > 1 && args[0].Equals("-license"))
            {
                var OneLicense = args[1];
                installHelper.License = OneLicense;
            }
            installHelper.Install();
        }

        private static void UnhandledExceptionTrapper(object sender, UnhandledExceptionEventArgs e)
        {
            log.Error("Exception", (Exception)e.ExceptionObject);

            Environment.Exit(1);
        }
    }
}
