/*
 * Defines the settings page. The view exposes proxy, resolution, update, communication, browser
 * path and VM proxy values as properties. It raises events when the user changes one of them, or
 * asks for an action such as an update check, a browser download or deleting VMs. Only
 * ErrorMessageRequested, DeviceAdded and DeviceRemoved carry data; every other event is a plain
 * EventHandler, so its handler must read the new state from the view's properties.
 */
using RalmeNex.CustomEventArgs;
using RalmeNex.Enums;
using RalmeNex.Shared.Models;
using System;
using System.Collections.Generic;

namespace RalmeNex.Views
{
    public interface ISettingsView : IView
    {
        event EventHandler CheckForUpdate;

        /// <summary>
        /// Visibiilty on top is requested
        /// </summary>
        event EventHandler RequestVisiblity;

        event EventHandler NewLicence;

        event EventHandler OpenLogFileFolder;

        /// <summary>
        /// Raised when the proxy settings have been chnaged
        /// </summary>
        event EventHandler ProxyChanged;

        /// <summary>
        /// Raised when the supported devices / resolutions are changed
        /// </summary>
        event EventHandler ResolutionsChanged;

        event EventHandler DisableCommunicationChanged;

        event EventHandler BrowserPathChanged;

        event EventHandler UseVMProxyChanged;

        event EventHandler AutomaticUpdatedChanged;

        /// <summary>
        /// Carries the error title and text in ErrorMessageEventArgs.
        /// </summary>
        event EventHandler<ErrorMessageEventArgs> ErrorMessageRequested;

        event EventHandler DeleteVirtualMachines;
        event EventHandler DownloadAllBrowsers;
        event EventHandler CancelDownload;

        event EventHandler<DeviceEventArgs> DeviceAdded;

        event EventHandler<DeviceEventArgs> DeviceRemoved;

        void ToggleCheckForUpdateButton(bool enabled);

        bool ManualProxy { get; set; }
        String ProxyScript { get; set; }
        String ProxyUsername { get; set; }
        String ProxyPassword { get; set; }
        String ProxyAddress { get; set; }
        int ProxyPort { get; set; }

        List<String> Resolutions { get; set; }

        bool DisableCommunication { get; set; }

        bool AutomatedUpdates {  get; set; }

        String BrowserPath { get; set; }

        /// <summary>
        /// True if browser vms should use the internal proxy
        /// </summary>
        bool UseVMProxy { get; set; }

        void ToggleVMDeleteButton(bool enabled);

        /// <summary>
        /// Overloaded: this one takes a BrowserStatus value, and the next takes any text.
        /// </summary>
        void SetDownloadStatus(BrowserStatus status);

        void SetDownloadStatus(String status);

        /// <summary>
        /// The argument order is percent, total, current, unlike the Selenium view's SetProgress,
        /// which takes current before total; swapping them shows the wrong numbers.
        /// </summary>
        void SetProgress(int percent, int totalMB, int currentMB);

        void UpdateCustomDevices(IList<CustomDevice> devices);

        IExplainView GetExplainView();
    }
}
