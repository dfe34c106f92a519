using Eto.Drawing;
using RalmeNex.API;
using RalmeNex.API.Events;
using RalmeNex.Devices;
using RalmeNex.Enums;
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Models;
using RalmeNex.Shared.Models;
using RalmeNex.Views;
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RalmeNex.Controller
{
    /// <summary>
    /// Runs a responsive test: one screenshot per chosen browser and resolution or device
    /// orientation, taken one browser after the other, shown as result tiles and saved into the
    /// test's save folder. A command line run closes the program when all are taken.
    /// </summary>
    public class ResponsiveResultsController : BaseController
    {
        private const int THUMB_HEIGHT = 300;
        private const int THUMB_WIDTH = 200;

        private static ILog log = LogManager.GetLogger(typeof(ResponsiveResultsController));
        private IResponsiveResultsView view;
        private BrowserManager browserManager = BrowserManager.GetBrowserManager();
        private ResponsiveTestModel currentTest;
        private List<IResponsiveResultView> waiting = new List<IResponsiveResultView>();
        private List<IResponsiveResultView> running = new List<IResponsiveResultView>();
        private int finished;
        private int total;
        private bool resultsAvailable;
        private bool canceled;

        public ResponsiveResultsController(IResponsiveResultsView view) : base(view)
        {
            this.view = view;
            view.NewTest += View_NewTest;

            Bus<NewResponsiveTestAvailable>.Instance.MessageRecieved += NewResponsiveTestAvailable;
            Bus<NavigationItemChanged>.Instance.MessageRecieved += NavigationItemChanged;

            browserManager.OnStatusChanged += BrowserManager_OnStatusChanged;
            browserManager.OnProgressChanged += BrowserManager_OnProgressChanged;
            browserManager.OnScreenshotCompleted += BrowserManager_OnScreenshotCompleted;
        }

        private void View_NewTest(object sender, EventArgs e)
        {
            lock (waiting)
            {
                canceled = true;
                resultsAvailable = false;
                waiting.Clear();
                running.Clear();
            }
            browserManager.CloseMyBrowsers(GetType().Name);
            Bus<ResponsiveTestCanceled>.Instance.SendMessage(this, new ResponsiveTestCanceled());
            Bus<NavigationItemChanged>.Instance.SendMessage(this, new NavigationItemChanged() { NavigationItem = NavigationItem.SPACE_BROWSING });
        }

        private void NavigationItemChanged(object sender, BusEventArgs<NavigationItemChanged> e)
        {
            view.SetVisibility(resultsAvailable && e.Message.NavigationItem.Equals(NavigationItem.SPACE_BROWSING));
        }

        private void NewResponsiveTestAvailable(object sender, BusEventArgs<NewResponsiveTestAvailable> e)
        {
            currentTest = e.Message.ResponsiveTestModel;
            var browsers = currentTest.Browsers ?? DefaultBrowsers();

            var views = new List<IResponsiveResultView>();
            foreach (var browser in browsers)
            {
                BrowserConfiguration config = BrowserConfiguration.GetBrowserConfiguration(browser.Browser);
                if (config == null)
                    continue;

                IResponsiveResultView resultView = view.CreateResultView();
                resultView.BrowserName = string.IsNullOrEmpty(browser.Name) ? config.name : browser.Name;
                resultView.BrowserIconFilename = config.GetLogo(false);
                resultView.Resolution = browser.Resolution;
                resultView.BrowserConfig = config;
                resultView.BrowserID = -1;
                views.Add(resultView);
            }

            lock (waiting)
            {
                canceled = false;
                resultsAvailable = true;
                finished = 0;
                total = views.Count;
                waiting = new List<IResponsiveResultView>(views);
                running = new List<IResponsiveResultView>();
            }

            view.Url = currentTest.Url;
            view.ClearResultControls();
            view.ResetProgressValue();
            view.SetProgressMax(views.Count);
            if (views.Count > 0)
                view.AddResultControls(views);
            view.SetVisibility(true);

            if (!Directory.Exists(currentTest.SavePath))
                Directory.CreateDirectory(currentTest.SavePath);

            if (views.Count == 0)
                Finish();
            else
                OpenNextBrowser();
        }

        /// <summary>
        /// A command line test names no browsers: it takes every option the responsive screen
        /// offers, the newest Chrome at each configured resolution and every device both ways.
        /// </summary>
        private ResponsiveTestBrowser[] DefaultBrowsers()
        {
            var browsers = new List<ResponsiveTestBrowser>();
            BrowserConfiguration latestBrowser = BrowserConfiguration.GetAllBrowserConfigurations()
                .Where(o => o.Key.StartsWith("CHROME"))
                .OrderByDescending(o => double.TryParse(o.Value.canIUseVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out double version) ? version : 0)
                .First()
                .Value;
            foreach (string resolution in SettingsHelper.Resolutions.Where(o => !o.Equals("Fullscreen")))
                browsers.Add(new ResponsiveTestBrowser() { Browser = latestBrowser.browser, Name = latestBrowser.name, Resolution = resolution });
            foreach (var configuration in BrowserConfiguration.GetAllBrowserConfigurations().Where(o => o.Value.isMobileBrowser).OrderBy(o => o.Key))
            {
                browsers.Add(new ResponsiveTestBrowser() { Browser = configuration.Value.browser, Name = configuration.Value.name, Resolution = "Portrait" });
                browsers.Add(new ResponsiveTestBrowser() { Browser = configuration.Value.browser, Name = configuration.Value.name, Resolution = "Landscape" });
            }
            return browsers.ToArray();
        }

        private void OpenNextBrowser()
        {
            IResponsiveResultView next;
            lock (waiting)
            {
                if (canceled || waiting.Count == 0)
                    return;
                next = waiting[0];
                waiting.RemoveAt(0);
                running.Add(next);
            }

            // "WIDTHxHEIGHT" opens a desktop window of that size; Portrait and Landscape open the
            // device with its own size in that orientation.
            int width = 1024;
            int height = 768;
            Orientation orientation = Orientation.LANDSCAPE;
            if (next.Resolution.Equals("Portrait"))
                orientation = Orientation.PORTRAIT;
            else if (!next.Resolution.Equals("Landscape"))
            {
                width = Convert.ToInt32(next.Resolution.Substring(0, next.Resolution.IndexOf("x")));
                height = Convert.ToInt32(next.Resolution.Substring(next.Resolution.IndexOf("x") + 1));
            }

            try
            {
                next.BrowserID = browserManager.OpenBrowser(GetType().Name, next.BrowserConfig.browser, ProxyHelper.GetCurrentProxyConfiguration(), currentTest.Url,
                    width, height, orientation, false, view.GetScalingFactor(), false, 1, 1, string.Empty, RemoteControl);
            }
            catch (Exception ex)
            {
                log.Error("Could not open " + next.BrowserConfig.browser, ex);
                next.setStatus(BrowserStatus.Error);
                Done(next);
            }
        }

        private IResponsiveResultView GetRunningView(int browserID)
        {
            lock (waiting)
                return running.FirstOrDefault(o => o.BrowserID == browserID);
        }

        private void BrowserManager_OnStatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (!GetType().Name.Equals(e.CallingType))
                return;

            IResponsiveResultView resultView = GetRunningView(e.BrowserID);
            if (resultView == null)
                return;

            resultView.setStatus(e.Status);
            if (e.Status == BrowserStatus.Running)
            {
                resultView.setStatus(BrowserStatus.Generating_Screenshot);
                browserManager.GetScreenshot(e.BrowserID, resultView.BrowserConfig.isMobileBrowser ? view.GetScalingFactor() : 0, 0);
            }
            else if (e.Status == BrowserStatus.Error)
            {
                browserManager.CloseBrowser(e.BrowserID, true);
                Done(resultView);
            }
        }

        private void BrowserManager_OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (!GetType().Name.Equals(e.CallingType))
                return;

            IResponsiveResultView resultView = GetRunningView(e.BrowserID);
            if (resultView != null)
                resultView.setProgress(e.Percent, e.CurrentMB, e.TotalMB);
        }

        private void BrowserManager_OnScreenshotCompleted(object sender, ScreenshotCompletedEventArgs e)
        {
            if (!GetType().Name.Equals(e.CallingType))
                return;

            IResponsiveResultView resultView = GetRunningView(e.BrowserID);
            if (resultView == null)
                return;

            browserManager.CloseBrowser(e.BrowserID, true);
            try
            {
                SaveScreenshot(e.Screenshot, resultView);
            }
            catch (Exception ex)
            {
                log.Error("Could not save the screenshot of " + resultView.BrowserConfig.browser, ex);
            }
            resultView.setStatus(BrowserStatus.Closed);
            Done(resultView);
        }

        private void SaveScreenshot(byte[] screenshot, IResponsiveResultView resultView)
        {
            string savepath = Path.Combine(currentTest.SavePath, resultView.BrowserConfig.browser + " " + resultView.Resolution + " " + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".png");
            File.WriteAllBytes(savepath, screenshot);

            // The longer side of the thumbnail gets the full thumbnail size and the other keeps
            // the aspect ratio.
            using (var bitmap = new Bitmap(screenshot))
            {
                int thumbWidth = THUMB_WIDTH;
                int thumbHeight = THUMB_HEIGHT;
                if (bitmap.Height > bitmap.Width)
                    thumbWidth = Convert.ToInt32((float)bitmap.Width / bitmap.Height * THUMB_HEIGHT);
                else
                    thumbHeight = Convert.ToInt32((float)bitmap.Height / bitmap.Width * THUMB_WIDTH);

                string thumbPath = Path.GetTempFileName();
                using (var thumb = new Bitmap(bitmap, thumbWidth, thumbHeight, ImageInterpolation.High))
                    thumb.Save(thumbPath, ImageFormat.Png);
                resultView.ThumbnailFilename = thumbPath;
            }
            resultView.FilePath = savepath;
        }

        private void Done(IResponsiveResultView resultView)
        {
            bool allDone;
            lock (waiting)
            {
                if (!running.Remove(resultView))
                    return;
                finished++;
                allDone = finished == total;
            }
            view.SetProgressValue(finished);

            if (allDone)
                Finish();
            else
                OpenNextBrowser();
        }

        private void Finish()
        {
            browserManager.CloseVMIfNecessary();
            Bus<ResponsiveTestFinished>.Instance.SendMessage(this, new ResponsiveTestFinished());
            if (currentTest.FromCommandLine)
                Bus<RequestProgramClose>.Instance.SendMessage(this, new RequestProgramClose());
        }
    }
}
