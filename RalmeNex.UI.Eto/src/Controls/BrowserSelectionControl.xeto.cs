/*
 * Wraps a read-only combo box that lists browsers and reports the configuration behind the user's
 * pick through BrowserSelectionChanged. Each entry's key is the browser identifier and its text is
 * a display label. AddItem and Clear queue their changes on the UI thread, so they may be called
 * from other threads, while the other members touch the box directly. Picking an entry looks its
 * configuration up by key.
 */
using RalmeNex.CustomEventArgs;
using RalmeNex.Devices;
using RalmeNex.Resources;
using RalmeNex.Views;
using System;
using System.Timers;
using Eto.Forms;
using Eto.Drawing;

namespace RalmeNex.UI.Eto.Controls
{
    public class BrowserSelectionControl : BasePanel, IBrowserSelectionView
    {
        public event EventHandler<BrowserEventArgs> BrowserSelectionChanged;

        public ComboBox BrowserBox { get; set; }

        public string Browser
        {
            get
            {
                // A SelectedIndex of -1 means nothing is selected, so an empty string is returned
                // instead of a key.
                if (BrowserBox.SelectedIndex == -1) return string.Empty;
                return BrowserBox.SelectedKey;
            }
        }

        public string BrowserName
        {
            get
            {
                if (BrowserBox.SelectedIndex == -1) return string.Empty;
                return Convert.ToString(BrowserBox.SelectedValue);
            }
        }

        public BrowserSelectionControl()
        {
            // Loading the markup assigns BrowserBox, so this call must come before any line that
            // uses the box.
            global::Eto.Serialization.Xaml.XamlReader.Load(this);
            Label l = new Label();
            BrowserBox.Font = new Font(l.Font.Family, l.Font.Size + 2);
            BrowserBox.AutoComplete = true;
            BrowserBox.ReadOnly = true;
            BrowserBox.Text = Texte.Select_Browser;
        }

        public void AddItem(BrowserConfiguration configuration, bool vmAvailable)
        {
            // Builds the label. For example, a mobile browser with manufacturer M and name N shows
            // "M N". A browser that needs a VM, has no local version and finds no VM available
            // gets the unavailable suffix, but it is still added and can be selected.
            Application.Instance.AsyncInvoke(() => {
                string name = configuration.name;
                if (configuration.isMobileBrowser)
                {
                    name = configuration.manufacturer + " " + configuration.name;
                }
                if (configuration.runsInVM && !configuration.CanRunLocalVersion() && !vmAvailable)
                {
                    name += " (" + Texte.Unavailable + ")";
                }
                BrowserBox.Items.Add(name, configuration.browser);
            });
        }

        public void Clear()
        {
            Application.Instance.AsyncInvoke(() => {
                BrowserBox.Items.Clear();
            });
        }

        public void ResetSelection()
        {
            BrowserBox.SelectedIndex = -1;
            BrowserBox.Text = Texte.Select_Browser;
        }

        public void SelectBrowser(string browser)
        {
            // Keys are compared with string.Equals, so case matters, and only the first match is
            // selected. Without a match the current selection stays, and items still queued by
            // AddItem are not yet in the list.
            foreach (ListItem item in BrowserBox.Items)
            {
                if (item.Key.Equals(browser))
                {
                    BrowserBox.SelectedKey = item.Key;
                    break;
                }
            }
        }

        public void SetSeperator(int position)
        {
            return;
        }

        private void BrowserBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skipping -1 keeps ResetSelection from raising a change that has no browser.
            if (BrowserBox.SelectedIndex == -1) return;
            BrowserConfiguration b = BrowserConfiguration.GetBrowserConfiguration(Browser);
            BrowserSelectionChanged?.Invoke(this, new BrowserEventArgs
            {
                Config = b
            });
        }
        public void SetIdentifier(string identifier)
        {
            BrowserBox.Tag = identifier;
        }
    }
}
