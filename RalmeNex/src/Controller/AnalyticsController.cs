/*
 * Drives the analytics test screen. A request from the view becomes a validated URL and a browser
 * list, the URL goes into history, a NewAnalyticsTestAvailable message is broadcast and the view
 * hides. Bus subscriptions keep the URL field in step with every other kind of test, refresh the
 * history and recent-test lists, and decide visibility on navigation. The lastTestResultsAvailable
 * flag is set by loading-finished and cleared by cancel, and while it is set navigation does not
 * change visibility.
 */
using RalmeNex.CustomEventArgs;
using RalmeNex.Devices;
using RalmeNex.Enums;
using RalmeNex.Helpers;
using RalmeNex.Models;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Resources;
using RalmeNex.Shared.Helper;
using RalmeNex.Views;
using System;
using System.Collections.Generic;

namespace RalmeNex.Controller
{
    public class AnalyticsController : BaseController
    {
        #region Private Fields

        private readonly IAnalyticsView view;
        private readonly BrowserSelectionListController browserSelectionListController;
        private readonly ExplainController explainController;
        /// <summary>
        /// True from AnalyticsTestLoadingFinished until AnalyticsTestCanceled, and
        /// NavigationItemChanged leaves the view's visibility alone while it is true. It starts
        /// false, so navigation controls visibility until a test has finished loading.
        /// </summary>
        private bool lastTestResultsAvailable = false;

        #endregion Private Fields

        #region Public Constructors

        public AnalyticsController(IAnalyticsView view)
            : base(view)
        {
            this.view = view;

            // The list controller gets the Reporting capability, and its selection is the fallback
            // browser list when a generate request carries none.
            this.browserSelectionListController = new BrowserSelectionListController(view.GetBrowserSelectionListView(), true, BrowserCapability.Reporting);
            this.explainController = new ExplainController(view.GetExplainView());

            this.view.GenerateAnalytics += View_GenerateAnalytics;

            Bus<NavigationItemChanged>.Instance.MessageRecieved += NavigationItemChanged;
            Bus<HistoryAvailable>.Instance.MessageRecieved += HistoryAvailable;
            Bus<NewLiveTestAvailable>.Instance.MessageRecieved += NewLiveTestAvailable;
            Bus<NewScreenshotTestAvailable>.Instance.MessageRecieved += NewScreenshotTestAvailable;
            // This controller listens for NewAnalyticsTestAvailable, the same message type that
            // View_GenerateAnalytics sends.
            Bus<NewAnalyticsTestAvailable>.Instance.MessageRecieved += NewAnalyticsTestAvailable;
            Bus<NewCompareTestAvailable>.Instance.MessageRecieved += NewCompareTestAvailable;
            Bus<NewResponsiveTestAvailable>.Instance.MessageRecieved += NewResponsiveTestAvailable;
            Bus<RecentAnalyticsTestsAvailable>.Instance.MessageRecieved += RecentAnalyticsTestsAvailable;
            Bus<AnalyticsTestLoadingFinished>.Instance.MessageRecieved += AnalyticsTestFinished;
            Bus<AnalyticsTestCanceled>.Instance.MessageRecieved += AnalyticsTestCanceled;
        }

        #endregion Public Constructors

        #region Private Methods

        private void AnalyticsTestCanceled(object sender, BusEventArgs<AnalyticsTestCanceled> e)
        {
            lastTestResultsAvailable = false;
        }

        private void AnalyticsTestFinished(object sender, BusEventArgs<AnalyticsTestLoadingFinished> e)
        {
            lastTestResultsAvailable = true;
        }

        /// <summary>
        /// The handlers for the other test kinds only copy that test's URL into this view, so the
        /// URL field shows the address of whichever test was announced last.
        /// </summary>
        private void NewResponsiveTestAvailable(object sender, BusEventArgs<NewResponsiveTestAvailable> e)
        {
            this.view.Url = e.Message.ResponsiveTestModel.Url;
        }

        private void RecentAnalyticsTestsAvailable(object sender, BusEventArgs<RecentAnalyticsTestsAvailable> e)
        {
            this.view.UpdateRecentAnalyticsTests(e.Message.RecentAnalyticsTests);
        }

        private void NewCompareTestAvailable(object sender, BusEventArgs<NewCompareTestAvailable> e)
        {
            this.view.Url = e.Message.CompareTestModel.Url;
        }

        private void NewAnalyticsTestAvailable(object sender, BusEventArgs<NewAnalyticsTestAvailable> e)
        {
            this.view.Url = e.Message.AnalyticsTestModel.Url;
            // A test flagged FromCommandLine sets the URL but stays out of the recent list. Any
            // other test is stored through RecentAnalyticsTestsHelper, and the view is refilled
            // from the helper's full list, not just the new entry.
            if(!e.Message.AnalyticsTestModel.FromCommandLine)
            {
                RecentAnalyticsTestsHelper.AddAnalyticsTest(e.Message.AnalyticsTestModel);
                this.view.UpdateRecentAnalyticsTests(RecentAnalyticsTestsHelper.GetAnalyticsTests());
            }
        }

        private void NewScreenshotTestAvailable(object sender, BusEventArgs<NewScreenshotTestAvailable> e)
        {
            this.view.Url = e.Message.ScreenshotTestModel.Url;
        }

        private void NewLiveTestAvailable(object sender, BusEventArgs<NewLiveTestAvailable> e)
        {
            this.view.Url = e.Message.LiveTestModel.Url;
        }

        private void HistoryAvailable(object sender, BusEventArgs<HistoryAvailable> e)
        {
            this.view.UpdateHistory(e.Message.History);
        }

        private void NavigationItemChanged(object sender, BusEventArgs<NavigationItemChanged> e)
        {
            // Example: once a test has loaded (flag true), switching to Settings and back leaves
            // the view as it was. With the flag false, Tests shows the view and any other item
            // hides it.
            if(!lastTestResultsAvailable)
                this.view.SetVisibility(e.Message.NavigationItem.Equals(NavigationItem.Tests));
        }

        private void View_GenerateAnalytics(object sender, AnalyticsTestEventArgs e)
        {
            var url = e.URL;
            // ValidateUrl may rewrite the address and returns the rewritten form through url,
            // which reaches the view only after every check passes. On failure an error message is
            // sent, focus goes back to the URL field and nothing else changes.
            if(!URLValidationHelper.ValidateUrl(e.URL, out url))
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorText = Texte.Valid_URL_Error,
                    ErrorTitle = Texte.Information
                });
                this.view.FocusUrl();
                return;
            }

            // Browsers supplied in the event args take priority over the on-screen selection. A
            // non-null but empty list does not fall back to the selection; it fails the count
            // check below.
            var browserSelection = e.Browsers != null ? e.Browsers : this.browserSelectionListController.GetBrowserSelectionSimple();

            if(browserSelection.Count == 0)
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    ErrorText = Texte.Select_At_Least_One_Browser,
                    ErrorTitle = Texte.Information
                });
                return;
            }

            // The model keeps only the browser name strings taken from each selection entry.
            List<String> bl = new List<string>();

            foreach(var b in browserSelection)
            {
                bl.Add(b.browser);
            }

            // History is fed from the view's Url before the validated url is written back below.
            // The full history is then broadcast to every HistoryAvailable subscriber.
            HistoryHelper.AddToHistory(this.view.Url);
            Bus<HistoryAvailable>.Instance.SendMessage(this, new HistoryAvailable()
            {
                History = HistoryHelper.History
            });
            this.browserSelectionListController.SaveBrowserSelectionToFile("");
            this.view.Url = url;

            // The model reads the URL from the view after the write-back, so it holds the
            // validated form.
            var atm = new AnalyticsTestModel() { Url = this.view.Url, Browsers = bl.ToArray() };

            Bus<NewAnalyticsTestAvailable>.Instance.SendMessage(this, new NewAnalyticsTestAvailable()
            {
                AnalyticsTestModel = atm
            });

            // The view hides once the test is announced. It reappears through
            // NavigationItemChanged only while lastTestResultsAvailable is false.
            this.view.SetVisibility(false);
        }
        #endregion Private Methods
    }
}
