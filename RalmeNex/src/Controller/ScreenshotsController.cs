/*
 * Runs the screenshot screen: the constructor builds child controllers over the view's browser,
 * script, explanation and resolution subviews, then subscribes to bus messages. When the view
 * raises GenerateScreenshots, the URL is validated, a browser selection is required, and a
 * ScreenshotTestModel is published as NewScreenshotTestAvailable. The resultsAvailable flag is set
 * when a screenshot test is published or finished and cleared on cancel. While it is set,
 * navigation changes keep the view hidden. Version, taken from ProgramVersionChanged messages,
 * decides whether the recent-tests list gets true (any version but Free). URLs from the other test
 * kinds' messages are copied into the view's URL field.
 */
using RalmeNex.CustomEventArgs;
using RalmeNex.Enums;
using RalmeNex.Helpers;
using RalmeNex.Models;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared.Helper;
using RalmeNex.Resources;
using RalmeNex.Views;
using System;
using System.Collections.Generic;
using System.IO;

namespace RalmeNex.Controller
{
    public class ScreenshotsController : BaseController
    {
        #region private member
        private IScreenshotView view;
        private BrowserSelectionListController browserSelectionListController;
        private ScriptSelectionController scriptSelectionController;
        private ExplainController explainController;
        private ResolutionSelectionController resolutionSelectionController;
        /// <summary>
        /// Holds the enum's default value until the first ProgramVersionChanged message arrives. It
        /// is only compared with Free when the recent screenshot tests are shown.
        /// </summary>
        private Shared.Enums.ProgramVersion Version;
        /// <summary>
        /// While true, NavigationItemChanged hides the view for every navigation item, including
        /// Screenshot.
        /// </summary>
        private bool resultsAvailable = false;
        #endregion

        public ScreenshotsController(IScreenshotView view)
            : base(view)
        {
            this.view = view;

            // The child controllers share the view's subviews, so selections made there are read
            // back when screenshots are generated.
            browserSelectionListController = new BrowserSelectionListController(view.GetBrowserSelectionListView(), true);
            scriptSelectionController = new ScriptSelectionController(view.GetScriptSelectionView());
            explainController = new ExplainController(view.GetExplainView());
            view.GenerateScreenshots += View_GenerateScreenshots;

            resolutionSelectionController = new ResolutionSelectionController(view.ResolutionSelectionView);
            // Used as the resolution preselection; device orientation is hidden because only width
            // and height are read for screenshots.
            resolutionSelectionController.DefaultResolution = "1024x768";
            view.ResolutionSelectionView.ToggleDeviceOrientationVisibility(false);

            // The buses are reached through static instances, so these handlers run for every
            // matching message sent anywhere, including messages this controller sends itself.
            Bus<NavigationItemChanged>.Instance.MessageRecieved += NavigationItemChanged;
            Bus<ProgramVersionChanged>.Instance.MessageRecieved += ProgramVersionChanged;
            Bus<HistoryAvailable>.Instance.MessageRecieved += HistoryAvailable;
            Bus<NewLiveTestAvailable>.Instance.MessageRecieved += NewLiveTestAvailable;
            Bus<NewResponsiveTestAvailable>.Instance.MessageRecieved += NewResponsiveTestAvailable;
            Bus<NewScreenshotTestAvailable>.Instance.MessageRecieved += NewScreenshotTestAvailable;
            Bus<NewAnalyticsTestAvailable>.Instance.MessageRecieved += NewAnalyticsTestAvailable;
            Bus<NewCompareTestAvailable>.Instance.MessageRecieved += NewCompareTestAvailable;
            Bus<RecentScreenshotTestsAvailable>.Instance.MessageRecieved += RecentScreenshotTestsAvailable;
            Bus<ScreenshotTestFinished>.Instance.MessageRecieved += ScreenshotTestFinshed;
            Bus<ScreenshotTestCanceled>.Instance.MessageRecieved += ScreenshotTestCanceled;
        }

        private void ScreenshotTestCanceled(object sender, BusEventArgs<ScreenshotTestCanceled> e)
        {
            resultsAvailable = false;
        }

        private void ScreenshotTestFinshed(object sender, BusEventArgs<ScreenshotTestFinished> e)
        {
            resultsAvailable = true;
        }

        /// <summary>
        /// Responsive, compare, analytics and live tests hand their URL to this view, so switching
        /// screens keeps the same address.
        /// </summary>
        private void NewResponsiveTestAvailable(object sender, BusEventArgs<NewResponsiveTestAvailable> e)
        {
            view.Url = e.Message.ResponsiveTestModel.Url;
        }

        private void ProgramVersionChanged(object sender, BusEventArgs<ProgramVersionChanged> e)
        {
            Version = e.Message.ProgramVersion;
        }

        private void RecentScreenshotTestsAvailable(object sender, BusEventArgs<RecentScreenshotTestsAvailable> e)
        {
            // Passes true for any version other than Free, including the default Version held
            // before any version message.
            view.UpdateRecentScreenshotTests(e.Message.RecentScreenshotTests, Version != Shared.Enums.ProgramVersion.Free);
        }

        private void NewCompareTestAvailable(object sender, BusEventArgs<NewCompareTestAvailable> e)
        {
            view.Url = e.Message.CompareTestModel.Url;
        }

        private void NewAnalyticsTestAvailable(object sender, BusEventArgs<NewAnalyticsTestAvailable> e)
        {
            view.Url = e.Message.AnalyticsTestModel.Url;
        }

        private void NewScreenshotTestAvailable(object sender, BusEventArgs<NewScreenshotTestAvailable> e)
        {
            // Also runs for the message this controller publishes in View_GenerateScreenshots, so
            // generating screenshots sets the flag and echoes the URL back into the view.
            resultsAvailable = true;
            view.Url = e.Message.ScreenshotTestModel.Url;
        }

        private void NewLiveTestAvailable(object sender, BusEventArgs<NewLiveTestAvailable> e)
        {
            view.Url = e.Message.LiveTestModel.Url;
        }

        private void HistoryAvailable(object sender, BusEventArgs<HistoryAvailable> e)
        {
            view.UpdateHistory(e.Message.History);
        }

        private void NavigationItemChanged(object sender, BusEventArgs<NavigationItemChanged> e)
        {
            // For example, with resultsAvailable true, choosing the Screenshot item still hides
            // the view. With it false, the view is shown only when the item equals Screenshot.
            if (resultsAvailable)
                view.SetVisibility(false);
            else 
                view.SetVisibility(e.Message.NavigationItem.Equals(NavigationItem.Screenshot));
        }

        /// <summary>
        /// A ScreenshotTestEventArgs supplies every test value, such as a rerun from stored data.
        /// Any other EventArgs makes the method read the URL, browsers, resolution, delay and
        /// full-page flag from the view and its child controllers.
        /// </summary>
        private void View_GenerateScreenshots(object sender, EventArgs e)
        {
            ScreenshotTestEventArgs eventArgs = null;
            if (e is ScreenshotTestEventArgs)
            {
                eventArgs = (ScreenshotTestEventArgs)e;
            }

            var url = eventArgs != null ? eventArgs.URL : view.Url;
            // ValidateUrl returns a possibly rewritten URL through its out parameter. On failure
            // an error message is sent, the URL field gets focus and nothing is published.
            if(!Helpers.URLValidationHelper.ValidateUrl(url, out url))
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested { ErrorText = Texte.Valid_URL_Error, ErrorTitle = Texte.Information });
                view.FocusUrl();
            }else
            {
                var browserSelection = eventArgs != null ? eventArgs.Browser : browserSelectionListController.GetBrowserSelectionSimple();

                // An empty selection only raises an error message; no test is built.
                if (browserSelection.Count == 0)
                {
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested { ErrorText = Texte.Select_At_Least_One_Browser, ErrorTitle = Texte.Information });
                }else
                {
                    browserSelectionListController.SaveBrowserSelectionToFile("");
                    
                    view.Url = url;

                    view.Url = url;
                    // The new history is broadcast, and this controller's own HistoryAvailable
                    // handler then refreshes the view's history list.
                    HistoryHelper.AddToHistory(view.Url);
                    Bus<HistoryAvailable>.Instance.SendMessage(this, new HistoryAvailable { History = HistoryHelper.History });

                    // The folder name depends on the platform helper's IsMultibrowser flag.
                    var appName = PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex";

                    // The save folder path ends with a separator, for example Personal plus
                    // "/RalmeNex/".
                    var saveFolder = $"{Environment.GetFolderPath(Environment.SpecialFolder.Personal)}{Path.DirectorySeparatorChar.ToString()}{appName}{Path.DirectorySeparatorChar.ToString()}";

                    //on macos documents is somwhere random in the file system
                    if (PlatformHelper.RunningPlatform() == Shared.Enums.Platform.Mac)
                    {
                        // On Mac a Documents segment is inserted, giving Personal plus
                        // "/Documents/RalmeNex/" when appName is RalmeNex.
                        saveFolder = $"{Environment.GetFolderPath(Environment.SpecialFolder.Personal)}{Path.DirectorySeparatorChar.ToString()}Documents{Path.DirectorySeparatorChar.ToString()}{appName}{Path.DirectorySeparatorChar.ToString()}";
                    }

                    var browserNames = new List<string>();
                    foreach (RalmeNex.Devices.BrowserConfiguration browser in browserSelection)
                    {
                        browserNames.Add(browser.browser);
                    }

                    int height;
                    int width;
                    bool fullPage;
                    // The view's selected resolution is read first and then replaced by the event
                    // values when they are present.
                    view.ResolutionSelectionView.GetSelectedResolution(out height, out width, out fullPage);

                    if (eventArgs != null)
                    {
                        height = eventArgs.Height;
                        width = eventArgs.Width;
                    }

                    // Each value comes from the event arguments when present, otherwise from the
                    // view. Width and height are stored as strings, so a width of 1024 becomes
                    // "1024".
                    var screenshotTestModel = new ScreenshotTestModel
                    {
                        Url = eventArgs != null ? eventArgs.URL : view.Url,
                        Browsers = browserNames.ToArray(),
                        FullPageHeight = eventArgs != null ? eventArgs.FullPageScreenshot : view.TakeFullPageScreenshots,
                        SavePath = saveFolder,
                        DelayMS = eventArgs != null ? eventArgs.DelayMS : view.DelayMS,
                        Width = Convert.ToString(eventArgs != null ? eventArgs.Width : width),
                        Height = Convert.ToString(eventArgs != null ? eventArgs.Height : height)
                    };

                    Bus<NewScreenshotTestAvailable>.Instance.SendMessage(this, new NewScreenshotTestAvailable { ScreenshotTestModel = screenshotTestModel });

                    // Only tests started from the view are added to the recent list; runs driven
                    // by event arguments are not recorded again.
                    if (eventArgs == null)
                    {
                        RecentScreenshotTestsHelper.AddScreenshotTest(screenshotTestModel);
                        view.UpdateRecentScreenshotTests(RecentScreenshotTestsHelper.GetScreenshotTests(), (Version != Shared.Enums.ProgramVersion.Free));
                    }

                    // Hides the screenshot view once the test has been published.
                    view.SetVisibility(false);
                }
            }
        }
    }
}
