/*
 * Side navigation panel with one button for each application area, grouped into manual testing,
 * automated testing and settings. The constructor loads the layout from XAML, then applies
 * localized captions, embedded PNG icons and a style name to each button. A button click records
 * the matching NavigationItem in SelectedItem and raises SelectionChanged. Highlighting changes
 * only through SetActive, which, like ToggleEnabled, runs its work on the UI thread.
 */
using System;
using RalmeNex.Enums;
using NavigationItem = RalmeNex.Enums.NavigationItem;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.UI.Eto.Helper;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using RalmeNex.Resources;

namespace RalmeNex.UI.Eto.Controls
{
    /// <summary>
    /// The button and group properties are expected to be set by XamlReader.Load, since the
    /// constructor uses them right after loading.
    /// </summary>
    public class NavigationControl : BasePanel, INavigationView
    {
        public Button Live { get; set; }
        public Button Compare { get; set; }
        public Button Screenshots { get; set; }
        public Button Responsive { get; set; }
        public Button Analytics { get; set; }
        public Button TestManager { get; set; }
        public Button Selenium { get; set; }
        public Button Settings { get; set; }

        public GroupBox ManualGroup { get; set; }
        public GroupBox AutomatedGroup { get; set; }
        public GroupBox SettingsGroup { get; set; }

        public NavigationItem SelectedItem { get; private set; }

        public event EventHandler SelectionChanged;

        public NavigationControl()
        {
            XamlReader.Load(this);

            // Linux gets taller buttons of 60 units each; other platforms keep the heights from
            // XAML.
            if (PlatformHelper.RunningPlatform() == Shared.Enums.Platform.Linux)
            {
                Live.Height = 60;
                Compare.Height = 60;
                Screenshots.Height = 60;
                Responsive.Height = 60;
                Analytics.Height = 60;
                Selenium.Height = 60;
                Settings.Height = 60;
                TestManager.Height = 60;

            }

            // Group headers use the Live button's font family and size in bold, so they match the
            // buttons.
            var font = new Font(Live.Font.Family, Live.Font.Size, FontStyle.Bold);

            ManualGroup.Text = Texte.Manual_Testing;
            ManualGroup.Font = font;
            AutomatedGroup.Text = Texte.Automated_Testing;
            AutomatedGroup.Font = font;
            SettingsGroup.Text = Texte.Settings;
            SettingsGroup.Font = font;

            Live.Image = ResourcesHelper.GetPngFromResourceFile("live_32");
            Compare.Image = ResourcesHelper.GetPngFromResourceFile("compare_new_32");
            Screenshots.Image = ResourcesHelper.GetPngFromResourceFile("screenshots_32");
            Responsive.Image = ResourcesHelper.GetPngFromResourceFile("responsive_32");
            TestManager.Image = ResourcesHelper.GetPngFromResourceFile("testmanager32");
            Analytics.Image = ResourcesHelper.GetPngFromResourceFile("report_32");
            Selenium.Image = ResourcesHelper.GetPngFromResourceFile("selenium_32_neu");
            Settings.Image = ResourcesHelper.GetPngFromResourceFile("settings_32");

            Live.Text = Texte.Live;
            Compare.Text = Texte.Compare;
            Screenshots.Text = Texte.Screenshots;
            Responsive.Text = Texte.Responsive;
            Analytics.Text = Texte.Analytics;
            TestManager.Text = Texte.TestManager;
            Selenium.Text = Texte.Selenium;
            // Settings receives a tooltip here instead of a text caption.
            Settings.ToolTip = Texte.Settings;

            // Each button starts with its own unselected style name. SetActive resets to these
            // same names, so both lists must stay in step when a button is added or renamed.
            Live.Style = "nav-live";
            Compare.Style = "nav-compare";
            Screenshots.Style = "nav-screenshots";
            Responsive.Style = "nav-responsive";
            TestManager.Style = "nav-testmanager";
            Analytics.Style = "nav-analytics";
            Selenium.Style = "nav-selenium";
            Settings.Style = "nav-settings";
        }

        private void Live_Click(object sender, EventArgs e)
        {
            // SelectedItem is assigned before the event is raised, so handlers that read it see
            // the new value.
            SelectedItem = NavigationItem.Live;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Compare_Click(object sender, EventArgs e)
        {
            SelectedItem = NavigationItem.Compare;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Screenshots_Click(object sender, EventArgs e)
        {
            // The Screenshots button maps to the singular NavigationItem.Screenshot.
            SelectedItem = NavigationItem.Screenshot;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Responsive_Click(object sender, EventArgs e)
        {
            SelectedItem = NavigationItem.Responsive;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void TestManager_Click(object sender, EventArgs e)
        {
            SelectedItem = NavigationItem.TestManager;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Analytics_Click(object sender, EventArgs e)
        {
            SelectedItem = NavigationItem.Analytics;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Settings_Click(object sender, EventArgs e)
        {
            SelectedItem = NavigationItem.Settings;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Selenium_Click(object sender, EventArgs e)
        {
            SelectedItem = NavigationItem.Selenium;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invoke runs on the UI thread and waits until it finishes. Every button is first reset to
        /// its default style, so at most one ends up as "nav-selected". For example,
        /// SetActive(Compare) after Live leaves Live as "nav-live" and Compare as "nav-selected".
        /// An item with no case below leaves every button unselected.
        /// </summary>
        public void SetActive(NavigationItem item)=> Application.Instance.Invoke(() =>
        {
            Live.Style = "nav-live";
            Compare.Style = "nav-compare";
            Screenshots.Style = "nav-screenshots";
            Responsive.Style = "nav-responsive";
            TestManager.Style = "nav-testmanager";
            Analytics.Style = "nav-analytics";
            Selenium.Style = "nav-selenium";
            Settings.Style = "nav-settings";

            switch (item)
            {
                case NavigationItem.Analytics:
                    Analytics.Style = "nav-selected";
                    break;
                case NavigationItem.Compare:
                    Compare.Style = "nav-selected";
                    break;
                case NavigationItem.Live:
                    Live.Style = "nav-selected";
                    break;
                case NavigationItem.Screenshot:
                    Screenshots.Style = "nav-selected";
                    break;
                case NavigationItem.Responsive:
                    Responsive.Style = "nav-selected";
                    break;
                case NavigationItem.Settings:
                    Settings.Style = "nav-selected";
                    break;
                case NavigationItem.Selenium:
                    Selenium.Style = "nav-selected";
                    break;
                case NavigationItem.TestManager:
                    TestManager.Style = "nav-selected";
                    break;
            }
        });

        /// <summary>
        /// AsyncInvoke queues the change and returns at once. Settings is left out, so it stays
        /// usable while the other seven buttons are disabled.
        /// </summary>
        public void ToggleEnabled(bool enabled) => Application.Instance.AsyncInvoke(() =>
        {
            Live.Enabled = enabled;
            Compare.Enabled = enabled;
            Screenshots.Enabled = enabled;
            Responsive.Enabled = enabled;
            Analytics.Enabled = enabled;
            TestManager.Enabled = enabled;
            Selenium.Enabled = enabled;
        });
    }
}
