/*
 * Builds the start screen listing seven testing features, each with an icon, title, explanation
 * and select button, plus an embedded ExplainControl for the welcome text. Clicking a select
 * button stores the matching NavigationItem in SelectedItem and then raises SelectionChanged, so a
 * listener reads SelectedItem inside its handler to learn the choice. ToggleButtons enables or
 * disables all seven select buttons together, and GetExplainView hands out the embedded
 * ExplainControl. SetVisibility queues the show or hide on the UI thread and raises
 * RequestVisiblity when showing.
 */
using Eto.Serialization.Xaml;
using System;
using RalmeNex.Enums;
using NavigationItem = RalmeNex.Enums.NavigationItem;
using RalmeNex.Resources;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.Views;
using Eto.Forms;
using RalmeNex.UI.Eto.Helper;
using Eto.Drawing;

namespace RalmeNex.UI.Eto.Controls
{
    public class WelcomeControl : BaseScrollable, IWelcomeView
    {
        /// <summary>
        /// Assigned from the markup by XamlReader.Load, like every control property below; the
        /// constructor dereferences them all, so each must be present there.
        /// </summary>
        public ExplainControl ExplainControl { get; set; }
        public Label ManualHeadline { get; set; }
        public Label AutomatedHeadline { get; set; }
        public ImageView LiveTestIcon { get; set; }
        public Label LiveTestLabel { get; set; }
        public Label LiveTestExplain { get; set; }
        public Button LiveTestSelect { get; set; }
        public ImageView CompareIcon { get; set; }
        public Label CompareLabel { get; set; }
        public Label CompareExplain { get; set; }
        public Button CompareSelect { get; set; }
        public ImageView ScreenshotsIcon { get; set; }
        public Label ScreenshotsLabel { get; set; }
        public Label ScreenshotsExplain { get; set; }
        public Button ScreenshotsSelect { get; set; }
        public ImageView ResponsiveIcon { get; set; }
        public Label ResponsiveLabel { get; set; }
        public Label ResponsiveExplain { get; set; }
        public Button ResponsiveSelect { get; set; }
        public ImageView AnalyticsIcon { get; set; }
        public Label AnalyticsLabel { get; set; }
        public Label AnalyticsExplain { get; set; }
        public Button AnalyticsSelect { get; set; }
        public ImageView TestManagerIcon { get; set; }
        public Label TestManagerLabel { get; set; }
        public Label TestManagerExplain { get; set; }
        public Button TestManagerSelect { get; set; }
        public ImageView SeleniumIcon { get; set; }
        public Label SeleniumLabel { get; set; }
        public Label SeleniumExplain { get; set; }
        public Button SeleniumSelect { get; set; }
        /// <summary>
        /// Holds the last chosen feature and is set only by the click handlers, so it keeps the
        /// enum's default value until the first click.
        /// </summary>
        public NavigationItem SelectedItem { get; private set; }
        public event EventHandler SelectionChanged;
        public event EventHandler RequestVisiblity;

        public WelcomeControl()
        {
            // Must run before any line below, which reads fonts and sets texts on the loaded
            // controls.
            XamlReader.Load(this);
            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.Mac64)
                BackgroundColor = Colors.White;
            // One font, bold and four points larger than AutomatedHeadline's markup size, is
            // shared by both headlines; with a size of 12, both become 16.
            var font = new Font(AutomatedHeadline.Font.Family, AutomatedHeadline.Font.Size + 4, FontStyle.Bold, FontDecoration.None);
            AutomatedHeadline.Text = Texte.Automated_Testing;
            AutomatedHeadline.Font = font;

            ManualHeadline.Text = Texte.Manual_Testing;
            ManualHeadline.Font = font;

            // All seven feature titles share one font derived from LiveTestLabel's size, so they
            // match even if their markup sizes differ.
            font = new Font(LiveTestLabel.Font.Family, LiveTestLabel.Font.Size + 4, FontStyle.Bold, FontDecoration.None);
            LiveTestLabel.Font = font;
            CompareLabel.Font = font;
            ScreenshotsLabel.Font = font;
            AnalyticsLabel.Font = font;
            TestManagerLabel.Font = font;
            SeleniumLabel.Font = font;
            ResponsiveLabel.Font = font;

            ExplainControl.Headline = Texte.Welcome;
            ExplainControl.ContentText = Texte.Welcome_Text;
            // Passes a resource name rather than an image, while the icons below are loaded here
            // through ResourcesHelper by name.
            ExplainControl.IconFilename = "welcome_32";

            // Icon names do not follow one pattern (testmanager32black, selenium_32_neu), so each
            // must match its resource exactly.
            LiveTestIcon.Image = ResourcesHelper.GetPngFromResourceFile("live_32_black");
            LiveTestLabel.Text = Texte.Welcome_Live_Tests;
            LiveTestExplain.Text = Texte.Welcome_Live_Explain;
            LiveTestSelect.Text = Texte.Welcome_Start_Live;

            CompareIcon.Image = ResourcesHelper.GetPngFromResourceFile("compare_32_black");
            CompareLabel.Text = Texte.Welcome_Compare;
            CompareExplain.Text = Texte.Welcome_Compare_Explain;
            CompareSelect.Text = Texte.Welcome_Start_Compare;

            ScreenshotsIcon.Image =  ResourcesHelper.GetPngFromResourceFile("screenshots_32_black");
            ScreenshotsLabel.Text =  Texte.Welcome_Screenshots;
            ScreenshotsExplain.Text =  Texte.Welcome_Screenshots_Explain;
            ScreenshotsSelect.Text =  Texte.Welcome_Start_Screenshots;
            
            ResponsiveIcon.Image =  ResourcesHelper.GetPngFromResourceFile("responsive_32_black"); 
            ResponsiveLabel.Text =  Texte.Welcome_Responsive;
            ResponsiveExplain.Text =  Texte.Welcome_Responsive_Explain;
            ResponsiveSelect.Text =  Texte.Welcome_Start_Responsive;
            
            AnalyticsIcon.Image =  ResourcesHelper.GetPngFromResourceFile("report_32_black");
            AnalyticsLabel.Text =  Texte.Welcome_Analytics;
            AnalyticsExplain.Text =  Texte.Welcome_Analytics_Explain;
            AnalyticsSelect.Text =  Texte.Welcome_Start_Analytics;
            
            TestManagerIcon.Image =  ResourcesHelper.GetPngFromResourceFile("testmanager32black"); 
            TestManagerLabel.Text =  Texte.Welcome_TestManager;
            TestManagerExplain.Text =  Texte.Welcome_TestManager_Explain;
            TestManagerSelect.Text =  Texte.Welcome_Start_TestManager;

            SeleniumIcon.Image = ResourcesHelper.GetPngFromResourceFile("selenium_32_neu");
            SeleniumLabel.Text = Texte.Welcome_Selenium;
            SeleniumExplain.Text = Texte.Welcome_Selenium_Explain;
            SeleniumSelect.Text = Texte.Welcome_Start_Selenium;
        }

        /// <summary>
        /// AsyncInvoke returns before the UI thread applies the change, so callers must not expect
        /// Visible to be updated on return.
        /// </summary>
        public void SetVisibility(bool visible)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                Visible = visible;
                if (visible)
                    RequestVisiblity?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Every select handler keeps this order: set SelectedItem first, then raise
        /// SelectionChanged, so subscribers see the new choice. A second click on the same button
        /// raises the event again with an unchanged value.
        /// </summary>
        void LiveTestSelect_Click(object sender, EventArgs e)
        {
            SelectedItem = NavigationItem.LiveTest;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        void CompareSelect_Click(object sender, EventArgs e)
        {
            SelectedItem = NavigationItem.Comparison;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        void ScreenshotsSelect_Click(object sender, EventArgs e)
        {
            SelectedItem = NavigationItem.Screenshots;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        void ResponsiveSelect_Click(object sender, EventArgs e)
        {
            SelectedItem = NavigationItem.Responsive;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        void AnalyticsSelect_Click(object sender, EventArgs e)
        {
            SelectedItem = NavigationItem.Analytics;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        void TestManager_Click(object sender, EventArgs e)
        {
            SelectedItem = NavigationItem.TestManager;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        void Selenium_Click(object sender, EventArgs e)
        {
            SelectedItem = NavigationItem.Selenium;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the same embedded instance on every call, typed as IExplainView.
        /// </summary>
        public IExplainView GetExplainView()
        {
            return ExplainControl;
        }

        /// <summary>
        /// Applies one value to all seven select buttons and leaves the icons, labels and
        /// SelectedItem unchanged.
        /// </summary>
        public void ToggleButtons(bool value)
        {
            LiveTestSelect.Enabled = value;
            CompareSelect.Enabled = value;
            ScreenshotsSelect.Enabled = value;
            ResponsiveSelect.Enabled = value;
            AnalyticsSelect.Enabled = value;
            TestManagerSelect.Enabled = value;
            SeleniumSelect.Enabled = value;
        }
    }
}
