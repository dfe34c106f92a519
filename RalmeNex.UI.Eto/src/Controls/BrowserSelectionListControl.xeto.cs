/*
 * Shows the browsers chosen for a test as rows, each with a logo, a name, an optional resolution
 * box and a delete button. It also offers buttons to load the last selection, load from file, save
 * to file and clear the list. The control changes no data itself: every button and resolution
 * change raises an event, and the subscriber rebuilds the rows by calling UpdateBrowsersListBox
 * with the new state. Each row control carries its BrowserConfiguration in Tag, so the shared
 * handlers know which browser was acted on.
 */
using RalmeNex.CustomEventArgs;
using RalmeNex.Devices;
using RalmeNex.Resources;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.UI.Eto.Helper;
using RalmeNex.Views;
using System;
using System.Collections.Generic;
using Eto.Forms;
using Eto.Drawing;
using System.IO;

namespace RalmeNex.UI.Eto.Controls
{
    public class BrowserSelectionListControl : BaseScrollable, IBrowserSelectionListView
    {
        public event EventHandler<BrowserEventArgs> ChangeBrowserResolution;

        public event EventHandler ClearBrowsers;

        public event EventHandler LoadBrowsersFromFile;

        public event EventHandler LoadLastBrowsers;

        public event EventHandler<BrowserEventArgs> RemoveBrowser;

        public event EventHandler SaveBrowsersToFile;

        private string defaultPath;

        public Label PleaseSelectText { get; set; }
        public BrowserSelectionControl BrowserSelectionControl { get; set; }
        public StackLayout listBrowser { get; set; }
        public Button btnLast { get; set; }
        public Button btnSave { get; set; }
        public Button btnLoad { get; set; }
        public Button btnClear { get; set; }

        public string DefaultPath
        {
            get { return defaultPath; }
            set
            {
                // Setting the path also refreshes the Last button, which stays disabled while no
                // file exists there.
                defaultPath = value;
                btnLast.Enabled = File.Exists(DefaultPath);
            }
        }

        public bool SimpleMode { get; set; }

        public BrowserSelectionListControl()
        {
            global::Eto.Serialization.Xaml.XamlReader.Load(this);

            if (PlatformHelper.RunningPlatform() == Shared.Enums.Platform.mac_os)
            {
                Height = 200;
            }

            Border = BorderType.None;
            PleaseSelectText.Text = Texte.Please_Select_Browser;
            PleaseSelectText.Font = new Font(PleaseSelectText.Font.Family, PleaseSelectText.Font.Size + 2, FontStyle.Bold);
            btnLast.Text = Texte.Last_Selection;
            btnLoad.Text = Texte.Load_Browsers;
            btnSave.Text = Texte.Save_Browsers;
            btnClear.Text = Texte.Clear_List;

            // Save and Clear stay disabled until UpdateBrowsersListBox is given at least one
            // browser.
            btnSave.Enabled = false;
            btnClear.Enabled = false;
        }

        public IBrowserSelectionView GetBrowserSelectionView()
        {
            return BrowserSelectionControl;
        }

        /// <summary>
        /// Opens in a folder under the user's personal folder, named MultiBrowser or RalmeNex
        /// according to PlatformHelper.IsMultibrowser, and shows only .bea files. Returns the
        /// chosen path, or an empty string if the dialog is cancelled.
        /// </summary>
        public string GetOpenPath()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filters.Add(new FileFilter("RalmeNex Browser Selection", "bea"));
            dialog.Directory = new Uri(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex"));
            if (dialog.ShowDialog(this) == DialogResult.Ok)
            {
                return dialog.FileName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the same folder and filter as GetOpenPath and proposes browsers.bea, returning an
        /// empty string on cancel.
        /// </summary>
        public string GetSavePath()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filters.Add(new FileFilter("RalmeNex Browser Selection", "bea"));
            dialog.Directory = new Uri(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex"));
            dialog.FileName = "browsers.bea";
            if (dialog.ShowDialog(this) == DialogResult.Ok)
            {
                return dialog.FileName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Throws away all rows and builds one per dictionary entry, where the key is the browser
        /// and the value is its current resolution. The resolution box appears only when SimpleMode
        /// is off and the browser is not mobile.
        /// </summary>
        public void UpdateBrowsersListBox(IDictionary<BrowserConfiguration, string> browsers, List<string> resolutionList)
        {
            listBrowser.Items.Clear();
            listBrowser.Invalidate();
            listBrowser.SuspendLayout();
            int count = 0;
            foreach (var pair in browsers)
            {
                StackLayout layout = new StackLayout();
                layout.Spacing = 10;
                layout.Padding = new Padding(0, 5);
                layout.Orientation = Orientation.Horizontal;

                ImageView view = new ImageView();
                view.Height = 25;
                view.Image = ResourcesHelper.GetPngFromResourceFile(pair.Key.GetLogo(false));
                layout.Items.Add(new StackLayoutItem(view, HorizontalAlignment.Center, false));

                Label label = new Label();
                label.Font = new Font(label.Font.Family, label.Font.Size + 2);
                label.Text = pair.Key.name;
                label.TextAlignment = TextAlignment.Left;
                layout.Items.Add(new StackLayoutItem(label, HorizontalAlignment.Stretch, true));

                if (!SimpleMode)
                {
                    if (!pair.Key.isMobileBrowser)
                    {
                        ComboBox box = new ComboBox();
                        box.ReadOnly = true;
                        foreach (string res in resolutionList)
                        {
                            box.Items.Add(res);
                            // The current resolution is preselected only on an exact string match.
                            // Otherwise the box starts with nothing selected.
                            if (res.Equals(pair.Value))
                                box.SelectedKey = res;
                        }
                        // Subscribing after the preselection means filling the box does not raise
                        // ChangeBrowserResolution.
                        box.SelectedIndexChanged += Resolutions_SelectedIndexChanged;
                        box.Tag = pair.Key;
                        layout.Items.Add(new StackLayoutItem(box, HorizontalAlignment.Center, false));
                    }
                }

                Button removeButton = new Button();
                removeButton.Text = Texte.Delete;
                removeButton.Tag = pair.Key;
                removeButton.Click += RemoveButton_Click;
                layout.Items.Add(new StackLayoutItem(removeButton, HorizontalAlignment.Right, false));

                listBrowser.Items.Add(new StackLayoutItem(layout, HorizontalAlignment.Stretch, true));

                count++;
            }

            listBrowser.ResumeLayout();

            // Clear and Save follow whether the list has entries. Last follows whether a file
            // exists at the default path.
            btnClear.Enabled = browsers.Count > 0;
            btnSave.Enabled = browsers.Count > 0;
            btnLast.Enabled = File.Exists(defaultPath);
        }


        #region EventHandler

        private void RemoveButton_Click(object sender, EventArgs e)
        {
            // Raises RemoveBrowser with the row's configuration. The row stays on screen until
            // UpdateBrowsersListBox is called again.
            Control b = (Control)sender;
            RemoveBrowser?.Invoke(this, new BrowserEventArgs()
            {
                Config = (BrowserConfiguration)b.Tag
            });
        }

        private void Resolutions_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Sends the row's configuration together with the newly selected value as a string.
            ComboBox box = (ComboBox)sender;
            BrowserConfiguration config = (BrowserConfiguration)box.Tag;
            ChangeBrowserResolution?.Invoke(this, new BrowserEventArgs
            {
                Config = config,
                Resolution = box.SelectedValue.ToString()
            });
        }

        private void btnLast_Click(object sender, EventArgs e)
        {
            // These four button handlers only raise events. Loading, saving and clearing are left
            // to the subscribers.
            LoadLastBrowsers?.Invoke(this, EventArgs.Empty);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            SaveBrowsersToFile?.Invoke(this, EventArgs.Empty);
        }

        private void btnLoad_Click(object sender, EventArgs e)
        {
            LoadBrowsersFromFile?.Invoke(this, EventArgs.Empty);
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            ClearBrowsers?.Invoke(this, EventArgs.Empty);
        }
        #endregion
        public void SetIdentifier(string identifier)
        {
            // Passes the identifier on to the embedded single-browser selector, which stores it in
            // its combo box Tag.
            BrowserSelectionControl.SetIdentifier(identifier);
        }
    }
}
