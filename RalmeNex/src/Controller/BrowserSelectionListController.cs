/*
 * Keeps the user's chosen browsers, each mapped to a resolution string such as "1024x768", and
 * redraws the view's list after each change. An embedded BrowserSelectionController supplies picks
 * filtered by the same capability, and each pick is added once. The selection can be cleared,
 * edited, or saved to and loaded from serialized name-to-resolution dictionaries. One such file at
 * a fixed path is used for the last selection. BrowserSelectionUpdated is raised when membership
 * changes through the view or the picker, but not on resolution edits or
 * SetBrowserSelectionSimple.
 */
using RalmeNex.CustomEventArgs;
using RalmeNex.Devices;
using RalmeNex.Enums;
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.UI.Helper;
using RalmeNex.Views;
using RalmeNex.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RalmeNex.Controller
{
    public class BrowserSelectionListController : BaseController
    {
        public event EventHandler BrowserSelectionUpdated;

        private IBrowserSelectionListView view;
        /// <summary>
        /// Keyed by configuration object, so duplicates are detected through BrowserConfiguration's
        /// equality. GetBrowserSelection hands out this same dictionary.
        /// </summary>
        private IDictionary<BrowserConfiguration, String> browsers = new Dictionary<BrowserConfiguration, String>();
        private BrowserSelectionController browserSelectionController;
        /// <summary>
        /// Null until a SettingsAvailable message arrives. It is passed as-is to every list
        /// refresh.
        /// </summary>
        private List<string> resolutions;

        /// <summary>
        /// Without a capability argument, the picker offers browsers that support screenshots.
        /// </summary>
        public BrowserSelectionListController(IBrowserSelectionListView view, bool simpleMode) : this(view, simpleMode, BrowserCapability.Screenshots)
        {
        }

        public BrowserSelectionListController(IBrowserSelectionListView view, bool simpleMode, BrowserCapability capability) : base(view)
        {
            this.view = view;
            this.view.SimpleMode = simpleMode;
            // The last selection is kept under
            // LocalApplicationData/RalmeNex/LastBrowserSelection.dat; the load-last and default
            // save paths use it.
            view.DefaultPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + System.IO.Path.DirectorySeparatorChar + "RalmeNex" + System.IO.Path.DirectorySeparatorChar + "LastBrowserSelection.dat";

            view.RemoveBrowser += View_RemoveBrowser;
            view.ChangeBrowserResolution += View_ChangeBrowserResolution;
            view.LoadLastBrowsers += View_LoadLastBrowsers;
            view.SaveBrowsersToFile += View_SaveBrowsersToFile;
            view.LoadBrowsersFromFile += View_LoadBrowsersFromFile;
            view.ClearBrowsers += View_ClearBrowsers;

            browserSelectionController = new BrowserSelectionController(view.GetBrowserSelectionView(), capability);
            browserSelectionController.BrowserSelectionChanged += BrowserSelectionController_BrowserSelectionChanged;

            Bus<SettingsAvailable>.Instance.MessageRecieved += SettingsAvailable;
        }

        private void SettingsAvailable(Object sender, BusEventArgs<SettingsAvailable> e)
        {
            resolutions = e.Message.Resolutions;
        }

        /// <summary>
        /// Returns the live dictionary, so callers see later changes and can change it directly.
        /// </summary>
        public IDictionary<BrowserConfiguration, String> GetBrowserSelection()
        {
            return browsers;
        }

        public IList<BrowserConfiguration> GetBrowserSelectionSimple()
        {
            IList<BrowserConfiguration> configurations = new List<BrowserConfiguration>();

            foreach (KeyValuePair<BrowserConfiguration, String> keyValuePair in browsers)
            {
                configurations.Add(keyValuePair.Key);
            }

            return configurations;
        }

        /// <summary>
        /// A null list leaves the selection untouched. Otherwise the selection is replaced: unknown
        /// names are skipped, repeated names are added once, and every entry gets "1024x768".
        /// </summary>
        public void SetBrowserSelectionSimple(List<string> configurations)
        {
            if (configurations == null)
                return;

            browsers.Clear();
            foreach (string config in configurations)
            {
                BrowserConfiguration browserConfiguration = BrowserConfiguration.GetBrowserConfiguration(config);

                if (browserConfiguration == null)
                    continue;

                if (!browsers.ContainsKey(browserConfiguration) && browserConfiguration != null)
                {
                    browsers.Add(browserConfiguration, "1024x768");
                }
            }

            view.UpdateBrowsersListBox(browsers, resolutions);
        }



        /// <summary>
        /// The picked name is looked up again. If it no longer resolves, an error with the browser
        /// name in place of %Browser% is shown. An already-selected browser is ignored, and the
        /// picker is reset either way.
        /// </summary>
        private void BrowserSelectionController_BrowserSelectionChanged(object sender, BrowserEventArgs e)
        {
            BrowserConfiguration browserConfiguration = BrowserConfiguration.GetBrowserConfiguration(e.Config.browser);

            if (browserConfiguration == null)
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorTitle = Texte.Information, ErrorText = Texte.IE_Disabled_Message.Replace("%Browser%", e.Config.browser)});
                return;
            }

            if (!browsers.ContainsKey(browserConfiguration))
            {
                // An empty or null resolution from the picker falls back to "1024x768".
                browsers.Add(browserConfiguration,String.IsNullOrEmpty(e.Resolution)?"1024x768":e.Resolution);
                view.UpdateBrowsersListBox(browsers, resolutions);
                BrowserSelectionUpdated?.Invoke(this, EventArgs.Empty);
            }

            browserSelectionController.ResetSelection();
        }

        private void View_ClearBrowsers(object sender, EventArgs e)
        {
            browsers.Clear();
            view.UpdateBrowsersListBox(browsers, resolutions);
            BrowserSelectionUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void View_LoadBrowsersFromFile(object sender, EventArgs e)
        {
            String file = view.GetOpenPath();

            if (!String.IsNullOrEmpty(file))
            {
                try
                {
                    // A bad file shows an error and leaves the current selection as it was.
                    IDictionary<string, string> lastBrowsers = SerializerHelper.Deserialize<IDictionary<string, string>>(File.ReadAllBytes(file));

                    // The selection is cleared only after the file has been read and deserialized.
                    browsers.Clear();

                    foreach (KeyValuePair<string, string> keyValuePair in lastBrowsers)
                    {
                        AddBrowserByName(keyValuePair.Key, keyValuePair.Value);
                    }

                    view.UpdateBrowsersListBox(browsers, resolutions);
                    BrowserSelectionUpdated?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorText = Texte.Error_Reading_Last_Browsers, ErrorTitle = Texte.Information });
                }
            }
        }

        private void View_SaveBrowsersToFile(object sender, EventArgs e)
        {
            String file = view.GetSavePath();

            if (!String.IsNullOrEmpty(file))
            {
                SaveBrowserSelectionToFile(file);
            }
        }

        /// <summary>
        /// An empty name means the default last-selection path. Browser names are written, not
        /// configuration objects. Only the write is guarded; an exception from serialization
        /// reaches the caller.
        /// </summary>
        public void SaveBrowserSelectionToFile(string fileName = "")
        {
            if (String.IsNullOrEmpty(fileName))
                fileName = view.DefaultPath;

            IDictionary<string, string> browsersToFile = new Dictionary<string, string>();

            foreach (KeyValuePair<BrowserConfiguration, String> keyValuePair in browsers)
            {
                // Add throws if two selected configurations share the same browser name.
                browsersToFile.Add(keyValuePair.Key.browser, keyValuePair.Value);
            }

            byte[] serializedObject = SerializerHelper.Serialize(browsersToFile);

            try
            {
                File.WriteAllBytes(fileName, serializedObject);
            }
            catch (Exception)
            {
                MessageBoxHelper.ShowErrorMessageBox("Could not save file!", "Warning");
            }            
        }

        /// <summary>
        /// With no saved file there is nothing to load. A file that fails to load is deleted, so
        /// the next start does not fail again, and then an error is shown.
        /// </summary>
        private void View_LoadLastBrowsers(object sender, EventArgs e)
        {
            if (!File.Exists(view.DefaultPath))
                return;

            try
            {
                IDictionary<string, string> lastBrowsers = SerializerHelper.Deserialize<IDictionary<string, string>>(File.ReadAllBytes(view.DefaultPath));

                browsers.Clear();

                foreach (KeyValuePair<string, string> keyValuePair in lastBrowsers)
                {
                    AddBrowserByName(keyValuePair.Key, keyValuePair.Value);
                }

                view.UpdateBrowsersListBox(browsers, resolutions);
                BrowserSelectionUpdated?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                File.Delete(view.DefaultPath);
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorText = Texte.Error_Reading_Last_Browsers, ErrorTitle = Texte.Information });
            }
        }

        private void View_ChangeBrowserResolution(object sender, BrowserEventArgs e)
        {
            // Only the dictionary changes; no list refresh or event follows. The indexer adds the
            // key if it is not already selected.
            browsers[e.Config] = e.Resolution;
        }

        private void View_RemoveBrowser(object sender, BrowserEventArgs e)
        {
            // Removing a browser that is not selected does nothing, but the list is still
            // refreshed and the event still raised.
            browsers.Remove(e.Config);
            view.UpdateBrowsersListBox(browsers, resolutions);
            BrowserSelectionUpdated?.Invoke(this, EventArgs.Empty);
        }

        private void AddBrowserByName(string browser, string resolution)
        {
            // Names with no configuration are skipped. Add throws if the configuration is already
            // present, and the file loaders report that as a read error.
            BrowserConfiguration browserConfiguration = BrowserConfiguration.GetBrowserConfiguration(browser);

            if (browserConfiguration != null)
                browsers.Add(browserConfiguration, resolution);
        }
    }
}
