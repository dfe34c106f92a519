using RalmeNex.Controller;
using RalmeNex.Helpers;
using RalmeNex.Services;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.UI;
using log4net;
using System;
using System.IO;
using System.Linq;

namespace RalmeNex
{
    /// <summary>
    /// Starts the program: each service and controller is created once here, in the order the
    /// message subscriptions need.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The log file lies in the folder the settings screen opens as the log folder.
            GlobalContext.Properties["LogFolder"] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex", "Logfiles");
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            ILog log = LogManager.GetLogger(typeof(Program));
            log.Info("Starting " + string.Join(" ", args));

            if (PlatformHelper.RunningPlatform() == Platform.Mac)
                ApplicationWrapper.InitializeMac();
            else
                ApplicationWrapper.Initialize();

            var unhandeledExceptionController = new UnhandeledExceptionController();
            unhandeledExceptionController.SetViews(ApplicationWrapper.CreateUnhandeledExceptionForm(), ApplicationWrapper.CreateExceptionDetailsForm());
            var memoryAppender = LogManager.GetRepository().GetAppenders().OfType<MemoryAppenderWithEvents>().FirstOrDefault();
            if (memoryAppender != null)
                memoryAppender.Updated += (sender, e) => unhandeledExceptionController.NewLogEntry(memoryAppender.GetEvents());

            var loggingService = new LoggingService();
            new ErrorMessageService();
            new StatisticsService();
            new CommandLineService();
            new TestSuiteFileService();
            new ScreenRecorderService();
            new UpdateService();
            new SeleniumGridService();
            var licenseService = new LicenseService();
            log.Info("Services started");

            var view = ApplicationWrapper.CreateMainForm();
            var mainController = new MainController(view);
            new NavigationController(view.NavigationControl);
            new WelcomeController(view.WelcomeControl);
            new LiveTestController(view.LiveTestControl, loggingService);
            new CompareController(view.CompareControl);
            new AnalyticsController(view.AnalyticsControl);
            new TestManagerController(view.TestManagerControl);
            new TestSuiteController(view.TestSuiteControl);
            new TestCaseController(view.TestCaseControl);
            new TestRecorderController(view.TestRecorderControl);
            new ScreenshotsController(view.ScreenshotControl);
            new ResponsiveController(view.ResponsiveControl);
            new ResponsiveResultsController(view.ResponsiveResultsControl);
            new SettingsController(view.SettingsControl);
            new ScreenshotResultsController(view.ScreenshotResultsControl);
            new AnalyticsResultsController(view.AnalyticsResultsControl);
            new SeleniumController(view.SeleniumControl);
            new TestRunController(view.TestRunControl);
            new RegisterTrialController(view.RegisterTrialControl);
            new TrialExpiredController(view.TrialExpiredControl);
            new UpdatesExpiredController(view.UpdatesExpiredControl);
            new LicenseNotValidController(view.LicenceNotValidControl);
            new VMController(view.VMControl);
            new BackgroundProcessController(view.BackgroundProcessControl);
            new UpdateAvailableController(ApplicationWrapper.CreateUpdateAvailableForm());
            log.Info("Controllers started");

            licenseService.InitializeLicenseService();
            mainController.InitializeApplication(args);

            ApplicationWrapper.Run();
            log.Info("Closed");
        }
    }
}
