/*
 * Turns the program's start-up arguments into bus messages. The constructor subscribes to two
 * buses: version changes update a licence flag, and argument messages are parsed here. An
 * unlicensed program only acts on argument lists that contain -remote. That switch first starts
 * remote control on the port given by -port:. After that, at most one action runs, picked by the
 * first matching switch in the order -start, -screenshot, -report, -selenium, -suite, -runtests,
 * -responsive. Each action parser scans every argument as a prefix:value pair, fills a model with
 * defaults for what is missing, and publishes a request for other parts of the program to carry
 * out.
 */
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RalmeNex.Services
{
    using RalmeNex.Devices;
    using RalmeNex.Models;
    using RalmeNex.Shared.Helper;
    using RalmeNex.UI.Helper;
    using System.ComponentModel;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// This class is used, to process Program Arguments, send by Windows SendTo
    /// </summary>
    public class CommandLineService
    {
        /// <summary>
        /// Starts false, so until a ProgramVersionChanged message arrives only argument lists
        /// containing -remote are handled.
        /// </summary>
        private bool IsLicenced = false;
        private log4net.ILog log = log4net.LogManager.GetLogger(typeof(CommandLineService));

        public CommandLineService()
        {
            // The licence message must arrive before the arguments for any licensed command to be
            // processed, because the flag starts false.
            Bus<ProgramVersionChanged>.Instance.MessageRecieved += ProgramVersionChanged;
            Bus<ProcessCommandLineArguments>.Instance.MessageRecieved += ProcessComandLineArguments;
        }

        private void ProgramVersionChanged(object sender, BusEventArgs<ProgramVersionChanged> e)
        {
            // Any version other than NotLicenced counts as licensed; the two trial versions are
            // narrowed further below.
            IsLicenced = e.Message.ProgramVersion != ProgramVersion.NotLicenced;

            if(e.Message.ProgramVersion == ProgramVersion.Trial || e.Message.ProgramVersion == ProgramVersion.TrialOneBrowser)
            {                
                // A trial stays usable while TrialDaysLeft is zero or more, e.g. 3 days left
                // passes and -1 fails.
                IsLicenced = e.Message.TrialDaysLeft >= 0;                
            }
        }

        private void ProcessComandLineArguments(object sender, BusEventArgs<ProcessCommandLineArguments> e)
        {
            // Nothing happens for a null or empty argument array.
            if (e.Message.CommandLineArgs != null)
            {
                // The whole argument list is logged, joined by spaces, before the licence check.
                log.Debug("Got command line: " + string.Join(" ", e.Message.CommandLineArgs));

                if (e.Message.CommandLineArgs != null && e.Message.CommandLineArgs.Length > 0)
                {                 
                    // Unlicensed runs are dropped unless one argument equals -remote, compared
                    // ignoring case.
                    if (!IsLicenced && !e.Message.CommandLineArgs.Any(o=>o.Equals("-remote", StringComparison.OrdinalIgnoreCase)))
                        return;

                    if (e.Message.CommandLineArgs.Any(o=>o.Equals("-remote", StringComparison.OrdinalIgnoreCase)))
                    {                        
                        // Takes the first argument starting with -port:, a case-sensitive check,
                        // and parses the rest as the port, e.g. -port:8080 gives 8080 and a
                        // localhost URL ending in :8080/.
                        var port = Convert.ToInt32(e.Message.CommandLineArgs.Where(o=>o.StartsWith("-port:")).First().Replace("-port:", ""));

                        // The enabled message goes out before the server starts;
                        // ErrorMessageService reacts to it by no longer showing message boxes.
                        Bus<RemoteControlEnabled>.Instance.SendMessage(this, new RemoteControlEnabled() { Url = "http://127.0.0.1:" + port + "/" });

                        RemoteControlService.Start(port);
                    }

                    // The action switches form an else-if chain, so when several are given only
                    // the first in this order runs. -start, -screenshot, -report and -selenium
                    // must match a whole argument, while the later ones only need an argument that
                    // begins with the switch.
                    if(e.Message.CommandLineArgs.Any(o=>o.Equals("-start", StringComparison.OrdinalIgnoreCase)))
                    {
                        ProcessLaunchCommandline(e.Message.CommandLineArgs);
                    }

                    else if(e.Message.CommandLineArgs.Any(o=>o.Equals("-screenshot", StringComparison.OrdinalIgnoreCase)))
                    {
                        ProcessScreenshotCommandline(e.Message.CommandLineArgs);
                    }

                    else if (e.Message.CommandLineArgs.Any(o => o.Equals("-report", StringComparison.OrdinalIgnoreCase)))
                    {
                        ProcessReportCommandline(e.Message.CommandLineArgs);
                    }

                    else if (e.Message.CommandLineArgs.Any(o => o.Equals("-selenium", StringComparison.OrdinalIgnoreCase)))
                    {
                        // The worker only sleeps 100 ms; StartSeleniumRequested is sent from the
                        // completion handler, so it goes out after that delay.
                        var startThread = new BackgroundWorker();
                        startThread.DoWork += (object s, DoWorkEventArgs args) => { Thread.Sleep(100); };
                        startThread.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs args) => Bus<StartSeleniumRequested>.Instance.SendMessage(this, new StartSeleniumRequested());
                        startThread.RunWorkerAsync();
                    }

                    else if(e.Message.CommandLineArgs.Any(o=>o.StartsWith("-suite", StringComparison.OrdinalIgnoreCase)))
                    {
                        ProcessSuiteCommandLine(e.Message.CommandLineArgs);
                    }

                    else if (e.Message.CommandLineArgs.Any(o => o.StartsWith("-runtests", StringComparison.OrdinalIgnoreCase)))
                    {
                        ProcessTestRunCommandLine(e.Message.CommandLineArgs);
                    }

                    else if (e.Message.CommandLineArgs.Any(o => o.StartsWith("-responsive", StringComparison.OrdinalIgnoreCase)))
                    {
                        ProcessResponsiveCommandLine(e.Message.CommandLineArgs);
                    }                    
                }
            }
        }

        /// <summary>
        /// Called when a suite is triggered from the command line. It's being loaded into the program
        /// </summary>
        /// <param name="args"></param>
        private void ProcessSuiteCommandLine(string[] args)
        {
            // Stays empty unless a -suite: argument is found, so a bare -suite switch loads
            // nothing.
            string path = string.Empty;

            for (var i = 0; i < args.Length; i++)
            {
                // Only the first -suite: argument counts; the Replace that strips the prefix is
                // case-sensitive, unlike this check.
                if (args[i].StartsWith("-suite:", StringComparison.OrdinalIgnoreCase))
                {
                    path = args[i].Replace("-suite:", "");
                    break;
                }
            }

            // A missing or nonexistent file ends the call silently, with no message to the user.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return;
            }

            // This only loads the suite; RunAfterLoad is not set here, unlike the -runtests path.
            Bus<LoadTestSuiteRequested>.Instance.SendMessage(this, new LoadTestSuiteRequested() { Path = path });
        }

        /// <summary>
        /// Called when the program should run a tests environment
        /// By default starts with no recording
        /// </summary>
        /// <param name="args"></param>
        private void ProcessTestRunCommandLine(string[] args)
        {
            string path = string.Empty;
            string[] browsers = null;
            string resultPath = string.Empty;
            bool recordVideo = false;

            // Options may come in any order; a repeated option keeps its last value.
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("-runtests:", StringComparison.OrdinalIgnoreCase))
                {
                    path = args[i].Replace("-runtests:", "");
                }

                else if(args[i].StartsWith("-browsers:", StringComparison.OrdinalIgnoreCase))
                {
                    // Names are lowercased and split on commas, e.g. -browsers:Chrome,Edge gives
                    // chrome and edge; browsers stays null when the option is absent.
                    browsers = args[i].ToLower().Replace("-browsers:", "").Split(',');
                }

                else if (args[i].StartsWith("-saveto:", StringComparison.OrdinalIgnoreCase))
                {
                    // Substring keeps the path's original case, e.g. -saveto:D:\Results gives
                    // D:\Results.
                    resultPath= args[i].Substring("-saveto:".Length);
                }

                else if (args[i].StartsWith("-record", StringComparison.OrdinalIgnoreCase))
                {
                    // Any argument that starts with -record turns video recording on; otherwise it
                    // stays off.
                    recordVideo = true;
                }
            }
            // As with -suite, a missing file ends the call without any message.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return;
            }

            // The suite runs right after loading, with the collected browsers, result path and
            // recording flag.
            Bus<LoadTestSuiteRequested>.Instance.SendMessage(this, new LoadTestSuiteRequested() { Path = path, RunAfterLoad=true, Browsers = browsers, ResultPath = resultPath, RecordVideo = recordVideo});
        }

        /// <summary>
        /// Called from SendTo
        /// Writes all available browsers into a textfile named by filename
        /// </summary>
        /// <param name="filename"></param>
        private void ProcessBrowsersCommandline(string filename)
        {
            // Each browser key is followed by a comma, so keys A and B are written as the text
            // A,B, with a trailing comma.
            var sb = new StringBuilder();

            foreach (var browser in BrowserConfiguration.GetAllBrowserConfigurations())
            {
                sb.Append(browser.Key);
                sb.Append(",");
            }

            if (File.Exists(filename))
                File.Delete(filename);

            File.WriteAllText(filename, sb.ToString());

            // The program is asked to close once the file is written.
            Bus<RequestProgramClose>.Instance.SendMessage(this, new RequestProgramClose());
        }

        /// <summary>
        /// Used to trigger a new LiveTest from the SendTo command
        /// Parameters:
        /// -url -> Url, that will be used for the live test
        /// -browser -> Right click on a product and select the browser. Then the product is loaded into the LiveTest window
        /// -resolution -> Click on a product and select resolution. The resolution is being used for the LiveTest
        /// </summary>
        /// <param name="args"></param>
        private void ProcessLaunchCommandline(string[] args)
        {
            var liveTestModel = new LiveTestModel();
            // Used when no -resolution: argument is given.
            var resolution = "1024x768";

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("-url:", StringComparison.OrdinalIgnoreCase))
                {
                    // The -url: prefix check ignores case, but the value itself is taken by
                    // case-sensitive Replace calls.
                    liveTestModel.Url = args[i].Replace("-url:", "").Replace("-URL", "").Replace("-Url", "");
                }

                else if (args[i].StartsWith("-browser:", StringComparison.OrdinalIgnoreCase))
                {
                    // Browser names end up upper-case, e.g. -browser:chrome gives CHROME.
                    liveTestModel.Browser = args[i].ToLower().Replace("-browser:", "").ToUpper();
                }

                else if (args[i].StartsWith("-resolution:", StringComparison.OrdinalIgnoreCase))
                {
                    resolution = args[i].ToLower().Replace("-resolution:", "");
                }
            }

            // A fixed start page is used when no URL was given.
            if (string.IsNullOrEmpty(liveTestModel.Url))
            {
                liveTestModel.Url = "https://www.start-page.example";
            }

            // get width and height and set it
            if (!string.IsNullOrEmpty(resolution))
            {
                int width = 0;
                int height = 0;

                // Height comes first and width second in this call.
                GetSelectedResolution(out height, out width, resolution);

                // Both sizes are stored as strings; a resolution without an x stores 0 and 0.
                liveTestModel.Width = width.ToString();
                liveTestModel.Height = height.ToString();
            }

            Bus<NewLiveTestAvailable>.Instance.SendMessage(this, new NewLiveTestAvailable() { LiveTestModel = liveTestModel });
        }

        /// <summary>
        /// Used for Commandline LiveTest
        /// Get Resolution from Resolution String (e.g. 1024x768)
        /// </summary>
        /// <param name="height"></param>
        /// <param name="width"></param>
        /// <param name="selectedResolution"></param>
        private void GetSelectedResolution(out int height, out int width, string selectedResolution)
        {
            try
            {
                // Splits at the first x: for 1024x768, IndexOf gives 4, so height is the text
                // after it, 768, and width is the text before it, 1024.
                height = Convert.ToInt32(selectedResolution.Substring(selectedResolution.IndexOf("x") + 1));
                width = Convert.ToInt32(selectedResolution.Substring(0, selectedResolution.IndexOf("x")));
            }
            catch (ArgumentOutOfRangeException)
            {
                // Without an x, IndexOf returns -1 and the width Substring throws, so both values
                // become 0. For example, 800 first sets height to 800 and then resets it here.
                // Both out parameters must also be assigned on this path.
                height = 0;
                width = 0;
            }
        }

        /// <summary>
        /// Used to trigger a Screenshot from the SendTo command
        /// -url -> URL, to have a Screenshot of
        /// -browsers -> Multiple browsers, separated with comma`s
        /// ALTERNATIVE: -browser -> One browser
        /// -resolution -> resolution to be used
        /// -saveto -> Save Path for the screenshots
        /// -savetofile -> Save it as pdf/html to file
        /// -snip
        /// </summary>
        /// <param name="args"></param>
        private void ProcessScreenshotCommandline(string[] args)
        {
            var screenshot = new ScreenshotTestModel();
            // Full-page capture is on by default, and only -snip turns it off.
            screenshot.FullPageHeight = true;
            screenshot.FromCommandLine = true;

            // Default resolution when none is given.
            string resolution = "1024x768";
            string[] browsers = null;
            string browser = string.Empty;

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("-url:", StringComparison.OrdinalIgnoreCase))
                {
                    screenshot.Url = args[i].Replace("-url:", "").Replace("-URL", "").Replace("-Url", "");
                }

                else if (args[i].StartsWith("-browsers:", StringComparison.OrdinalIgnoreCase))
                {
                    // Names here are upper-cased, e.g. -browsers:chrome,edge gives CHROME and
                    // EDGE.
                    browsers = args[i].ToLower().Replace("-browsers:", "").ToUpper().Split(',');
                }

                else if (args[i].StartsWith("-browser:", StringComparison.OrdinalIgnoreCase))
                {
                    // A single -browser: value replaces the -browsers: list further down when set.
                    browser = args[i].ToLower().Replace("-browser:", "").ToUpper();
                }
                
                else if (args[i].StartsWith("-resolution:", StringComparison.OrdinalIgnoreCase))
                {
                    resolution = args[i].ToLower().Replace("-resolution:", "");
                }

                else if (args[i].StartsWith("-saveto:", StringComparison.OrdinalIgnoreCase))
                {
                    screenshot.SavePath = args[i].Substring("-saveto:".Length);
                }

                else if (args[i].StartsWith("-savetofile:", StringComparison.OrdinalIgnoreCase))
                {
                    // This branch is reachable because -savetofile: does not start with -saveto:;
                    // the character after -saveto is f, not a colon.
                    screenshot.SaveToFile = args[i].Substring("-savetofile:".Length);
                }

                else if (args[i].Equals("-snip", StringComparison.OrdinalIgnoreCase))
                {
                    // -snip must match the whole argument, ignoring case.
                    screenshot.FullPageHeight = false;
                }

                else if (args[i].StartsWith("-delay:", StringComparison.OrdinalIgnoreCase))
                {
                    // The delay is a whole number of milliseconds, e.g. -delay:2000 gives 2000.
                    screenshot.DelayMS = Convert.ToInt32(args[i].ToLower().Replace("-delay:", ""));
                }

                else if (args[i].StartsWith("-tolerance:", StringComparison.OrdinalIgnoreCase))
                {
                    screenshot.Tolerance = Convert.ToInt32(args[i].ToLower().Replace("-tolerance:", ""));
                }
            }

            // The warning appears only when URL, resolution and both browser options are all empty
            // and at least one of the two save settings is empty. Otherwise the model is completed
            // and sent.
            if (string.IsNullOrEmpty(screenshot.Url) && string.IsNullOrEmpty(resolution) && (string.IsNullOrEmpty(screenshot.SavePath) || string.IsNullOrEmpty(screenshot.SaveToFile)) && browsers == null && string.IsNullOrEmpty(browser))
            {
                MessageBoxHelper.ShowInformationMessageBox("Not enough arguments for automated screenshot!", "Warning");
            }
            else
            {
                if (!string.IsNullOrEmpty(resolution))
                {
                    int width = 0;
                    int height = 0;
                    GetSelectedResolution(out height, out width, resolution);
                    screenshot.Width = width.ToString();
                    screenshot.Height = height.ToString();
                }

                if (string.IsNullOrEmpty(screenshot.SavePath))
                {
                    // The default folder is the user's Personal folder plus MultiBrowser or
                    // RalmeNex, chosen by the platform helper flag.
                    screenshot.SavePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + (PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex");
                }

                // One trailing separator is cut, e.g. C:\Shots\ becomes C:\Shots.
                if (screenshot.SavePath.EndsWith(System.Convert.ToString(Path.DirectorySeparatorChar)))
                    screenshot.SavePath = screenshot.SavePath.Substring(0, screenshot.SavePath.Length - 1);

                // A missing folder is created before the test is published.
                if (!Directory.Exists(screenshot.SavePath) && !string.IsNullOrEmpty(screenshot.SavePath))
                    Directory.CreateDirectory(screenshot.SavePath);

                // A single -browser: wins over -browsers:.
                if (!string.IsNullOrEmpty(browser))
                {
                    browsers = new string[] { browser };
                }

                screenshot.Browsers = browsers;

                try
                {
                    // Constructing the Uri is only a validity check; the object is discarded.
                    var uri = new Uri(screenshot.Url);
                }
                catch (Exception)
                {
                    if(!screenshot.Url.StartsWith("http://") && !screenshot.Url.StartsWith("https://"))
                    {
                        screenshot.Url = "http://" + screenshot.Url;

                        try
                        {
                            var uri = new Uri(screenshot.Url);
                        }
                        catch (Exception)
                        {
                            MessageBoxHelper.ShowInformationMessageBox("Url is not valid!", "Warning");
                            return;
                        }
                    }
                    else
                    {
                        MessageBoxHelper.ShowInformationMessageBox("Url is not valid!", "Warning");
                        return;
                    }
                }

                // This is reached only after the URL check passed.
                Bus<NewScreenshotTestAvailable>.Instance.SendMessage(this, new NewScreenshotTestAvailable() { ScreenshotTestModel = screenshot });
            }
        }

        /// <summary>
        /// Used to trigger a Responsive Test from the SendTo command
        /// Parameters:
        /// -url -> URL, to check
        /// -saveto -> Save Path for the Responsive Test Screenshots
        /// </summary>
        /// <param name="args"></param>
        private void ProcessResponsiveCommandLine(string[] args)
        {
            ResponsiveTestModel responsiveTestModel = new ResponsiveTestModel();
            responsiveTestModel.FromCommandLine = true;

            // Only -url: and -saveto: are read; all other arguments are ignored.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("-url:", StringComparison.OrdinalIgnoreCase))
                {
                    responsiveTestModel.Url = args[i].Replace("-url:", "").Replace("-URL", "").Replace("-Url", "");
                }

                else if (args[i].StartsWith("-saveto:", StringComparison.OrdinalIgnoreCase))
                {
                    responsiveTestModel.SavePath = args[i].Substring("-saveto:".Length);
                }
            }

            // The URL is the only required option here.
            if (string.IsNullOrEmpty(responsiveTestModel.Url))
            {
                MessageBoxHelper.ShowInformationMessageBox("Not enough arguments for responsive test!", "Warning");                
            }
            else
            {
                // Defaulting, trimming and creating the save folder follow the same steps as for
                // screenshots.
                if (string.IsNullOrEmpty(responsiveTestModel.SavePath))
                {
                    responsiveTestModel.SavePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + (PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex");
                }

                if (responsiveTestModel.SavePath.EndsWith(System.Convert.ToString(Path.DirectorySeparatorChar)))
                    responsiveTestModel.SavePath = responsiveTestModel.SavePath.Substring(0, responsiveTestModel.SavePath.Length - 1);

                if (!Directory.Exists(responsiveTestModel.SavePath) && !string.IsNullOrEmpty(responsiveTestModel.SavePath))
                    Directory.CreateDirectory(responsiveTestModel.SavePath);

                try
                {
                    var uri = new Uri(responsiveTestModel.Url);
                }
                catch (Exception)
                {
                    if (!responsiveTestModel.Url.StartsWith("http://") && !responsiveTestModel.Url.StartsWith("https://"))
                    {
                        responsiveTestModel.Url = "http://" + responsiveTestModel.Url;

                        try
                        {
                            var uri = new Uri(responsiveTestModel.Url);
                        }
                        catch (Exception)
                        {
                            MessageBoxHelper.ShowInformationMessageBox("Url is not valid!", "Warning");                            
                            return;
                        }
                    }
                    else
                    {
                        MessageBoxHelper.ShowInformationMessageBox("Url is not valid!", "Warning");                        
                        return;
                    }
                }

                // This is sent only when the URL check passed.
                Bus<NewResponsiveTestAvailable>.Instance.SendMessage(this, new NewResponsiveTestAvailable() { ResponsiveTestModel = responsiveTestModel });
            }
        }

        /// <summary>
        /// Used to trigger a Report from the SendTo command
        /// Parameters:
        /// -url -> URL, to check
        /// -browsers -> Multiple browsers, separated with comma`s
        /// ALTERNATIVE: -browser -> One browser
        /// -savetofile -> File path and name, where the file should be saved
        /// </summary>
        /// <param name="args"></param>
        private void ProcessReportCommandline(string[] args)
        {
            var analyticsTest = new AnalyticsTestModel();
            analyticsTest.FromCommandLine = true;

            string url = string.Empty;
            string[] browsers = null;
            string browser = string.Empty;
            string saveToFile = string.Empty;

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("-url:", StringComparison.OrdinalIgnoreCase))
                {
                    // Unlike the other parsers, these Replace calls include the colon.
                    url = args[i].Replace("-url:", "").Replace("-URL:", "").Replace("-Url:", "");
                }

                else if (args[i].StartsWith("-browsers:", StringComparison.OrdinalIgnoreCase))
                {
                    // Names are lowercased here, e.g. -browsers:Chrome gives chrome.
                    browsers = args[i].ToLower().Replace("-browsers:", "").Split(',');
                }

                else if (args[i].StartsWith("-browser:", StringComparison.OrdinalIgnoreCase))
                {
                    browser = args[i].ToLower().Replace("-browser:", "");
                }                

                else if (args[i].StartsWith("-savetofile:", StringComparison.OrdinalIgnoreCase))
                {
                    saveToFile = args[i].Substring("-savetofile:".Length);
                }
            }

            // The warning appears only when URL, file and both browser options are all empty.
            if (string.IsNullOrEmpty(url) && string.IsNullOrEmpty(saveToFile) && browsers == null && string.IsNullOrEmpty(browser))
            {
                MessageBoxHelper.ShowInformationMessageBox("Not enough arguments for automated report!", "Warning");
            }
            else
            {
                // Collects the configurations of all named browsers; names with no configuration
                // are dropped.
                IList<BrowserConfiguration> browserConfigurations = new List<BrowserConfiguration>();

                if (browsers != null)
                {
                    foreach (var b in browsers)
                    {
                        var bConfig = BrowserConfiguration.GetBrowserConfiguration(b);

                        if (bConfig != null)
                            browserConfigurations.Add(bConfig);
                    }
                }

                if (!string.IsNullOrEmpty(browser))
                {

                    // The single -browser: value is added after the list, not in place of it.
                    var bConfig = BrowserConfiguration.GetBrowserConfiguration(browser);

                    if (bConfig != null)
                        browserConfigurations.Add(bConfig);
                }

                // uri is assigned on every path that reaches the code below, since each failing
                // branch returns.
                Uri uri;

                try
                {
                    uri = new Uri(url);                    
                }
                catch (Exception)
                {
                    if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                    {
                        url = "http://" + url;

                        try
                        {
                            uri = new Uri(url);
                            
                        }
                        catch (Exception)
                        {
                            MessageBoxHelper.ShowInformationMessageBox("Url is not valid: " + url, "Warning");
                            return;
                        }
                    }
                    else
                    {
                        MessageBoxHelper.ShowInformationMessageBox("Url is not valid: " + url, "Warning");
                        return;
                    }
                }

                var bList = new List<string>();

                foreach (var b in browserConfigurations)
                {
                    // Takes the browser field of each matched configuration, so only known
                    // browsers reach the model.
                    bList.Add(b.browser);
                }

                analyticsTest.Browsers = bList.ToArray();
                analyticsTest.Url = uri.AbsoluteUri;

                if (string.IsNullOrEmpty(saveToFile))
                {
                    // The default report path is the Personal folder, the MultiBrowser or RalmeNex
                    // subfolder, and Page_Report_ followed by the current tick count and .pdf,
                    // which keeps the names distinct; this folder is not created here.
                    saveToFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + (PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex") + Path.DirectorySeparatorChar + "Page_Report_" + DateTime.Now.Ticks + ".pdf";
                }

                analyticsTest.SaveToFile = saveToFile;

                Bus<NewAnalyticsTestAvailable>.Instance.SendMessage(this, new NewAnalyticsTestAvailable() { AnalyticsTestModel = analyticsTest });
            }
        }
    }
}
