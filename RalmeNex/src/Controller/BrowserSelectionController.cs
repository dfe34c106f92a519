/*
 * Fills a browser picker with speed-dial browsers first, then all configured browsers. Each entry
 * is filtered by program version, the requested capability and the running platform. The program
 * version, configurations, speed dials and VM status arrive as bus messages, and each one triggers
 * a full rebuild. A rebuild only happens once the version is defined and both lists have arrived.
 * A picked browser is checked against VM availability, recorded as a speed dial and passed on
 * through BrowserSelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalmeNex.Views;
using RalmeNex.Controller;
using RalmeNex.Devices;
using RalmeNex.Enums;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.CustomEventArgs;
using RalmeNex.Resources;
using RalmeNex.UI.Helper;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;

namespace RalmeNex.Controller
{
    public class BrowserSelectionController : BaseController
    {
        private IBrowserSelectionView view;
        private IList<string> speeddials;
        private IDictionary<string, BrowserConfiguration> browserConfigurations;
        private ProgramVersion programVersion;
        private BrowserCapability capability;
        /// <summary>
        /// False until a VMStatusChanged message says otherwise. It is passed to every added item
        /// and used to block VM-only browsers.
        /// </summary>
        private bool vmAvailable = false;

        public event EventHandler<BrowserEventArgs> BrowserSelectionChanged;

        public BrowserSelectionController(IBrowserSelectionView view, BrowserCapability capability) : base(view)
        {
            this.view = view;
            view.BrowserSelectionChanged += View_BrowserSelectionChanged;
            this.capability = capability;

            Bus<SpeedDialBrowserChanged>.Instance.MessageRecieved += SpeedDialBrowsersChanged;
            Bus<BrowserConfigurationsAvailable>.Instance.MessageRecieved += BrowserConfigurationsAvailable;
            Bus<ProgramVersionChanged>.Instance.MessageRecieved += ProgrammVersionChanged;
            Bus<VMStatusChanged>.Instance.MessageRecieved += VMStatusChanged;
        }

        private void VMStatusChanged(Object sender, BusEventArgs<VMStatusChanged>  e)
        {
            vmAvailable = e.Message.Available;
            UpdateBrowsers();

        }

        private void View_BrowserSelectionChanged(object sender, BrowserEventArgs e)
        {
            // A browser that runs in a VM and has no local version is rejected with a message
            // until the VM is available. Nothing is recorded or forwarded in that case.
            if(!vmAvailable && e.Config.runsInVM && !e.Config.CanRunLocalVersion())
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested() { ErrorTitle = Texte.Information, ErrorText = Texte.Available_After_Initialization});
                return;
            }

            Helpers.SpeedDialHelper.BrowserSelected(e.Config.browser);
            BrowserSelectionChanged?.Invoke(this, e);
        }

        public void SetSelectedBrowser(String browser)
        {
            // browser must not be null, since Equals is called on it. A browser that is already
            // selected is left as it is.
            if (browser.Equals(view.Browser))
                return;

            view.SelectBrowser(browser);
        }

        public void ResetSelection()
        {
            view.ResetSelection();
        }

        private void ProgrammVersionChanged(Object sender, BusEventArgs<ProgramVersionChanged> e)
        {
            programVersion = e.Message.ProgramVersion;
            UpdateBrowsers();
        }

        private void BrowserConfigurationsAvailable(Object sender, BusEventArgs<BrowserConfigurationsAvailable> e)
        {
            browserConfigurations = e.Message.BrowserConfigurations;
            UpdateBrowsers();
        }

        private void SpeedDialBrowsersChanged(Object sender, BusEventArgs<SpeedDialBrowserChanged> e)
        {
            speeddials = e.Message.SpeedDials;
            UpdateBrowsers();
        }

        /// <summary>
        /// Rebuilds the whole list. The stored configuration dictionary only acts as a gate here;
        /// the items themselves come from BrowserConfiguration's static lookups.
        /// </summary>
        private void UpdateBrowsers()
        {
            if (programVersion == ProgramVersion.Undifined)
                return;

            if (speeddials == null || browserConfigurations == null)
                return;

            view.Clear();
            bool speeddialsBrowsersAdded = false;

            // Speed dials are sorted by name. Keys with no matching configuration are skipped.
            foreach (String key in speeddials.OrderBy(o => o).ToList())
            {
                BrowserConfiguration b = BrowserConfiguration.GetBrowserConfiguration(key);

                if (b != null)
                {
                    // In the BrowserAndDevice version, mobile browsers are left out of both lists.
                    if (programVersion == ProgramVersion.BrowserAndDevice && b.isMobileBrowser)
                    {
                        continue;
                    }

                    if (!ConfigHasCapability(b, capability))
                    {
                        continue;
                    }

                    view.AddItem(b, vmAvailable);
                    speeddialsBrowsersAdded = true;
                }
            }

            // The separator index is the full number of speed-dial keys, including skipped ones.
            // For example, with 3 keys of which one is filtered out, 3 is passed after 2 items
            // were added.
            if (speeddialsBrowsersAdded)
                view.SetSeperator(speeddials.Count);

            // All configurations are added, so speed-dial browsers appear a second time below the
            // separator.
            foreach (var b in BrowserConfiguration.GetAllBrowserConfigurations())
            {
                if (programVersion == ProgramVersion.BrowserAndDevice && b.Value.isMobileBrowser)
                {
                    continue;
                }

                if (!ConfigHasCapability(b.Value, capability))
                {
                    continue;
                }

                view.AddItem(b.Value, vmAvailable);
            }
        }

        /// <summary>
        /// First checks the requested capability; an unlisted capability gives false. Only if that
        /// passes does the platform check replace the result. Edge configs also need their
        /// osversion to equal the running Windows version. On an unlisted platform the capability
        /// result stands.
        /// </summary>
        private bool ConfigHasCapability(BrowserConfiguration config, BrowserCapability capability)
        {
            bool capable = false;

            switch (capability)
            {
                case BrowserCapability.Livetest:
                    capable = config.supportsLiveTest;
                    break;
                case BrowserCapability.Reporting:
                    capable = config.supportsReporting;
                    break;
                case BrowserCapability.Screenshots:
                    capable = config.supportsScreenshots;
                    break;
                case BrowserCapability.Compare:
                    capable = config.supportsCompare;
                    break;
                case BrowserCapability.Selenium:
                    capable = config.supportsSelenium;
                    break;
                default:
                    break;
            }

            if (capable)
            {
                switch (PlatformHelper.RunningPlatform())
                {
                    case Platform.WINDOWS:
                        if (config.canIUseBrowser.Equals("edge"))
                        {
                            capable = config.supportsWindows && config.osversion == PlatformHelper.WindowsVersion();
                        }
                        else
                        {
                            capable = config.supportsWindows;
                        }                        
                        break;
                    case Platform.MAC:
                        capable = config.supportsMac;
                        break;
                    case Platform.LINUX:
                        capable = config.supportsLinux;
                        break;
                    default:
                        break;
                }
            }

            return capable; 
        }
    }
}
