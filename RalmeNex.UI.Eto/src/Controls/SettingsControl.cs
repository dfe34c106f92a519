/*
 * Implements a settings page as an Eto scrollable that loads its layout from XAML and exposes its
 * controls through a view interface. Property setters write values into the controls and getters
 * read them back, while handlers turn user actions into events that listeners answer by reading
 * the properties or calling the public methods. A shared FireChangedEvent flag lets setters fill
 * the proxy fields without the following change or focus-loss handler raising ProxyChanged, and
 * showing the page resets it. Resolutions are validated and edited directly in their list box,
 * while custom devices are only validated here and their list is refilled through
 * UpdateCustomDevices. Browser downloads are started and cancelled with one button, and status and
 * progress text is marshaled onto the UI thread.
 */
using RalmeNex.CustomEventArgs;
using RalmeNex.Enums;
using RalmeNex.Resources;
using RalmeNex.Shared;
using RalmeNex.Shared.Helper;
using RalmeNex.Shared.Models;
using RalmeNex.Views;
using Eto.Drawing;
using Eto.Forms;
using Eto.Serialization.Xaml;
using System;
using System.Collections.Generic;
using Application = Eto.Forms.Application;
using Label = Eto.Forms.Label;
using BrowserStatus = RalmeNex.Enums.BrowserStatus;

namespace RalmeNex.UI.Eto.Controls
{
    /// <summary>
    /// The constructor dereferences every named control right after XamlReader.Load, so all of them
    /// must be defined in the loaded XAML.
    /// </summary>
    public class SettingsControl : BaseScrollable, ISettingsView
    {
        #region Event
        /// <summary>
        /// The plain EventHandler events carry no data, so listeners read the new state back
        /// through the properties. ErrorMessageRequested and the two device events carry their
        /// payload in the event args.
        /// </summary>
        public event EventHandler AutomaticUpdatedChanged;
        public event EventHandler CheckForUpdate;
        public event EventHandler DisableCommunicationChanged;
        public event EventHandler<ErrorMessageEventArgs> ErrorMessageRequested;
        public event EventHandler NewLicence;
        public event EventHandler OpenLogFileFolder;
        public event EventHandler ProxyChanged;
        public event EventHandler ResolutionsChanged;
        public event EventHandler DeleteVirtualMachines;
        public event EventHandler RequestVisiblity;
        public event EventHandler BrowserPathChanged;
        public event EventHandler DownloadAllBrowsers;
        public event EventHandler CancelDownload;
        public event EventHandler UseVMProxyChanged;
        public event EventHandler<DeviceEventArgs> DeviceAdded;
        public event EventHandler<DeviceEventArgs> DeviceRemoved;
        #endregion

        #region PublicProperties
        #region Explain
        /// <summary>
        /// Header block whose headline, text and icon are set by the constructor; GetExplainView
        /// hands it out.
        /// </summary>
        public ExplainControl ExplainControl { get; set; }
        #endregion
        #region Startview
        public Button BtnCheckForUpdate { get; set; }
        public Button BtnNewLicence { get; set; }
        public Button BtnLogFileFolder { get; set; }
        public Button BtnDeleteVMs { get; set; }
        public CheckBox chkDisableCommunication { get; set; }
        public CheckBox chkUseVMProxy { get; set; }
        public CheckBox chkCheckForUpdates { get; set; }
        #endregion

        #region Proxy
        public GroupBox ProxyHeadline { get; set; }
        public RadioButton rdNoProxy { get; set; }
        public RadioButton rdProxy { get; set; }
        public Label lblAdress { get; set; }
        public Label lblPort { get; set; }
        public Label lblUser { get; set; }
        public Label lblPassword { get; set; }
        #endregion

        #region Resolution
        public GroupBox ResolutionHeadline { get; set; }
        public Label lblWidth { get; set; }
        public Button btnAdd { get; set; }
        public Label lblHeight { get; set; }
        public Button btnUp { get; set; }
        public Button btnDown { get; set; }
        public Button btnRemove { get; set; }
        public TextBox txtWidth { get; set; }
        public TextBox txtHeight { get; set; }
        public ListBox listResolutions { get; set; }
        #endregion

        #region CustomProxy
        public TextBox txtAddress { get; set; }
        public PasswordBox txtPassword { get; set; }
        public TextBox txtPort { get; set; }
        public TextBox txtUsername { get; set; }
        #endregion

        #region BrowserPath
        public TextBox BrowserBasePath { get; set; }
        public Button BtnBrowse { get; set; }
        #endregion

        #region BrowserDownload
        public Button btnDownloadAllBrowsers { get; set; }
        public Label DownloadStatus { get; set; }
        #endregion

        #region CustomDevices
        #region Headline
        public GroupBox CustomDevicesHeadline { get; set; }
        #endregion
        #region Headers
        public Label lblDeviceName { get; set; }
        public TextBox txtDeviceName { get; set; }
        public Label lblDeviceWidth { get; set; }
        public TextBox txtDeviceWidth { get; set; }
        public Label lblDeviceHeight { get; set; }
        public TextBox txtDeviceHeight { get; set; }
        public Label lblDevicePixel { get; set; }
        public TextBox txtDevicePixel { get; set; }
        public Label lblDeviceAgent { get; set; }
        public TextBox txtDeviceAgent { get; set; }
        #endregion
        #region DevcieList
        public ListBox listDevices { get; set; }
        #endregion

        #region Buttons
        public Button btnAddDevice { get; set; }
        public Button btnRemoveDevice { get; set; }
        #endregion
        #endregion

        #region ProxyScript
        public Label lblProxyScript { get; set; }
        public TextBox txtProxyScript { get; set; }
        #endregion
        #endregion

        #region Properties
        /// <summary>
        /// Requires the checkbox to hold a definite state. Checked is a nullable bool, and .Value
        /// throws InvalidOperationException when it is null.
        /// </summary>
        public bool AutomatedUpdates
        {
            get
            {
                return chkCheckForUpdates.Checked.Value;
            }

            set
            {
                chkCheckForUpdates.Checked = value;
            }
        }

        /// <summary>
        /// Same nullable Checked rule as AutomatedUpdates.
        /// </summary>
        public bool DisableCommunication
        {
            get
            {
                return chkDisableCommunication.Checked.Value;
            }

            set
            {
                chkDisableCommunication.Checked = value;
            }
        }

        /// <summary>
        /// Reports only rdProxy; the two radio handlers keep the buttons opposite.
        /// </summary>
        public bool ManualProxy
        {
            get
            {
                return rdProxy.Checked;
            }

            // FireChangedEvent is cleared before each assignment because any handler that runs
            // consumes it by setting it back to true. For value true, unchecking rdNoProxy runs
            // its handler with no effect because that button is unchecked. Checking rdProxy then
            // runs rdProxy_CheckedChanged, which skips ProxyChanged and re-arms the flag.
            set
            {
                FireChangedEvent = false;
                rdNoProxy.Checked = !value;
                FireChangedEvent = false;
                rdProxy.Checked = value;
            }
        }

        public string ProxyScript
        {
            get
            {
                return txtProxyScript.Text;
            }

            // Clearing the flag lets the next LostFocusTextbox or radio handler skip ProxyChanged,
            // so a value loaded from outside isn't reported as a user edit.
            set
            {
                FireChangedEvent = false;
                txtProxyScript.Text = value;
            }
        }

        public string ProxyAddress
        {
            get
            {
                return txtAddress.Text;
            }

            set
            {
                FireChangedEvent = false;
                txtAddress.Text = value;
            }
        }

        public string ProxyPassword
        {
            get
            {
                return txtPassword.Text;
            }

            set
            {
                FireChangedEvent = false;
                txtPassword.Text = value;
            }
        }

        /// <summary>
        /// Falls back to 80 whenever Convert.ToInt32 throws. Empty text or "abc" (FormatException)
        /// and "99999999999" (OverflowException) all read as 80.
        /// </summary>
        public int ProxyPort
        {
            get
            {
                try
                {
                    return Convert.ToInt32(txtPort.Text);
                }
                catch (Exception)
                {
                    return 80;
                }
            }

            set
            {
                FireChangedEvent = false;
                // Written as decimal text so the getter can parse it back, e.g. 3128 becomes
                // "3128".
                txtPort.Text = Convert.ToString(value);
            }
        }

        public string ProxyUsername
        {
            get
            {
                return txtUsername.Text;
            }

            set
            {
                FireChangedEvent = false;
                txtUsername.Text = value;
            }
        }

        public string BrowserPath
        {
            get
            {
                return BrowserBasePath.Text;
            }

            set
            {
                FireChangedEvent = false;
                BrowserBasePath.Text = value;
            }
        } 

        /// <summary>
        /// Same nullable Checked rule as AutomatedUpdates.
        /// </summary>
        public bool UseVMProxy
        {
            get
            {
                return chkUseVMProxy.Checked.Value;
            }

            set
            {
                FireChangedEvent = false;
                chkUseVMProxy.Checked = value;
            }
        }

        public List<string> Resolutions
        {
            // Builds a new list from the item texts on every read, so adding to or removing from
            // the returned list leaves listResolutions unchanged.
            get
            {
				List<string> res = new List<string>();
                foreach (IListItem item in listResolutions.Items)
                {
                    res.Add(item.Text);
                }
                return res;
            }

            set
            {
                // Replaces every entry. Each string serves as both text and key, the same form
                // btnAdd produces, e.g. "1920x1080".
                listResolutions.Items.Clear();
                foreach (string resolution in value)
                {
                    listResolutions.Items.Add(resolution, resolution);
                }				
            }
        }
		#endregion Properties

		/// <summary>
		/// True between a click that starts a download and either a cancel click or an empty status
		/// from SetDownloadStatus(string). It decides what the next click on btnDownloadAllBrowsers
		/// does.
		/// </summary>
		private bool downloading = false;

		/// <summary>
		/// One-shot suppression flag. Setters clear it, and the next proxy radio handler or
		/// LostFocusTextbox reads it, skips ProxyChanged if it is false, then sets it back to true.
		/// SetVisibility(true) also resets it.
		/// </summary>
		private bool FireChangedEvent = true;

		public SettingsControl()
        {
            // Must come first, because every control property used below is dereferenced right
            // after loading.
            XamlReader.Load(this);
            // UWP keeps its own background; other platforms get white.
            if (PlatformHelper.RunningPlatform() != Shared.Enums.Platform.UWP)
                BackgroundColor = Colors.White;
            #region SetTextFields
            ExplainControl.Headline = Texte.Settings;
            ExplainControl.ContentText = Texte.Settings_Text;
            ExplainControl.IconFilename = "settings_32";

            //startView
            BtnCheckForUpdate.Text = Texte.Check_for_update;
            BtnNewLicence.Text = Texte.New_Licence;
            BtnLogFileFolder.Text = Texte.Open_Log_Folder;
            BtnDeleteVMs.Text = Texte.Delete_All_VMs;
            btnDownloadAllBrowsers.Text = Texte.Download_All_Browsers;

            //fontsetup
            BtnCheckForUpdate.Font = new Font(BtnCheckForUpdate.Font.Family, BtnCheckForUpdate.Font.Size, FontStyle.Bold);
            // Each font keeps the control's loaded family and size and changes only the style to
            // bold.
            BtnNewLicence.Font = new Font(BtnNewLicence.Font.Family, BtnNewLicence.Font.Size, FontStyle.Bold);
            BtnLogFileFolder.Font = new Font(BtnLogFileFolder.Font.Family, BtnLogFileFolder.Font.Size, FontStyle.Bold);
            BtnDeleteVMs.Font = new Font(BtnDeleteVMs.Font.Family, BtnDeleteVMs.Font.Size, FontStyle.Bold);
            BtnBrowse.Font = new Font(BtnBrowse.Font.Family, BtnBrowse.Font.Size, FontStyle.Bold);
            btnDownloadAllBrowsers.Font = new Font(btnDownloadAllBrowsers.Font.Family, btnDownloadAllBrowsers.Font.Size, FontStyle.Bold);

            //checboxes
            chkDisableCommunication.Text = Texte.Disable_Communication;
            chkUseVMProxy.Text = Texte.ProxyVMConnections;
            // The automatic-update checkbox reuses the caption of the manual check button.
            chkCheckForUpdates.Text = Texte.Check_for_update;

            //proxy
            ProxyHeadline.Text = Texte.Proxy;
            rdNoProxy.Text = Texte.No_Proxy;
            rdProxy.Text = Texte.Manual_Proxy;
            lblProxyScript.Text = Texte.Proxy_Script;
            lblAdress.Text = Texte.Address;
            lblPort.Text = Texte.Port;
            lblUser.Text = Texte.Username;
            lblPassword.Text = Texte.Password;

            //resolutions
            ResolutionHeadline.Text = Texte.Resolution;
            lblWidth.Text = Texte.Width;
            lblHeight.Text = Texte.Height;
            btnAdd.Text = Texte.Add;
            btnUp.Text = Texte.Up;
            btnDown.Text = Texte.Down;
            btnRemove.Text = Texte.Remove;

            //custom devices
            CustomDevicesHeadline.Text = Texte.CustomDevices;
            lblDeviceName.Text = Texte.DeviceName;
            // The device labels and buttons reuse the Width, Height, Add and Remove texts of the
            // resolution section.
            lblDeviceWidth.Text = Texte.Width;
            lblDeviceHeight.Text = Texte.Height;
            lblDevicePixel.Text = Texte.Pixel;
            lblDeviceAgent.Text = Texte.UserAgent;
            btnAddDevice.Text = Texte.Add;
            btnRemoveDevice.Text = Texte.Remove;

            BtnBrowse.Text = Texte.BrowserBasePath;

            #endregion SetTextFields
        }

        #region Interface
        /// <summary>
        /// Queued with AsyncInvoke so it can be called from any thread without waiting. When the
        /// page becomes visible, RequestVisiblity is raised first and the flag is re-armed
        /// afterwards. Values that listeners write through setters during that call therefore can't
        /// swallow the user's next proxy change.
        /// </summary>
        public void SetVisibility(bool visible)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                Visible = visible;
                if (visible)
                {
                    RequestVisiblity?.Invoke(this, System.EventArgs.Empty);
                    FireChangedEvent = true;
                }
            });
        }

        /// <summary>
        /// Uses the blocking Invoke, so the button state is applied before the call returns.
        /// </summary>
        public void ToggleCheckForUpdateButton(bool enabled)
        {
            Application.Instance.Invoke(() =>
            {
                BtnCheckForUpdate.Enabled = enabled;
            });
        }
        #endregion Interface

        #region Events

        #region StartView
        private void BtnCheckForUpdate_Click(object sender, EventArgs e)
        {
            CheckForUpdate?.Invoke(this, EventArgs.Empty);
        }

        private void BtnNewLicence_Click(object sender, EventArgs e)
        {
            NewLicence?.Invoke(this, EventArgs.Empty);

        }

        private void BtnLogFileFolder_Click(object sender, EventArgs e)
        {
            OpenLogFileFolder?.Invoke(this, EventArgs.Empty);
        }

        private void BtnDeleteVMs_Click(object sender, EventArgs e)
        {
            DeleteVirtualMachines?.Invoke(this, EventArgs.Empty);
        }
        #endregion StartView

        #region Proxy
        /// <summary>
        /// Shared by both radio handlers and LostFocusTextbox, each of which checks
        /// FireChangedEvent before calling it.
        /// </summary>
        private void FireProxyChangedEvent()
        {
            ProxyChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs on both checking and unchecking, but only the checking side acts. Unchecking
        /// rdProxy here re-enters rdProxy_CheckedChanged, which ignores the call because that
        /// button is now unchecked.
        /// </summary>
        private void rdNoProxy_CheckedChanged(object sender, EventArgs e)
        {
            if (((RadioButton)sender).Checked)
            {
                rdProxy.Checked = false;
                if (FireChangedEvent)
                    FireProxyChangedEvent();
                FireChangedEvent = true;
            }
        }

        /// <summary>
        /// Mirror of rdNoProxy_CheckedChanged with the roles swapped.
        /// </summary>
        private void rdProxy_CheckedChanged(object sender, EventArgs e)
        {
            if (((RadioButton)sender).Checked)
            {
                rdNoProxy.Checked = false;
                if (FireChangedEvent)
                    FireProxyChangedEvent();
                FireChangedEvent = true;
            }
        }

        #endregion Proxy

        #region Resolutions
        /// <summary>
        /// Checks run in a fixed order, and the first failure raises one ErrorMessageRequested and
        /// stops. The order is: empty width, empty height, width not an integer, height not an
        /// integer, duplicate entry, a side above 9999, a side below 1.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtWidth.Text))
            {
                ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Enter_Width });
            }
            else if (string.IsNullOrEmpty(txtHeight.Text))
            {
                ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Enter_Height });
            }
            else
            {
                int width = 0;
                int height = 0;
                try
                {
                    width = Convert.ToInt32(txtWidth.Text);
                }
                catch (Exception)
                {
                    ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Width_Not_A_Number });
                    return;
                }
                try
                {
                    height = Convert.ToInt32(txtHeight.Text);
                }
                catch (Exception)
                {
                    ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Height_Not_A_Number });
                    return;
                }
                // The compared text is built from the parsed numbers. For example, "01920" and
                // "1080" give "1920x1080" and match an existing 1920x1080 entry.
                foreach (IListItem item in listResolutions.Items)
                {
                    if (item.Text.Equals(width + "x" + height))
                    {
                        ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Duplicates_Resolution });
                        return;
                    }
                }
                // Each side must be between 1 and 9999 inclusive. Inputs such as 0x600 or -5x600
                // get the negative-resolution message.
                if (width > 9999 || height > 9999)
                {
                    ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Resolution_To_Big });
                }
                else if (width < 1 || height < 1)
                {
                    ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Negative_Resolution });
                }
                else
                {
                    // The entry is appended with the same text and key. The inputs are cleared
                    // only on success, so the user can correct a rejected value.
                    listResolutions.Items.Add(width + "x" + height, width + "x" + height);
                    Resolutions.Add(width + "x" + height);
                    txtWidth.Text = "";
                    txtHeight.Text = "";
                    ResolutionsChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Only a selection past the first item can move. For index 2, the item is removed,
        /// inserted at 1 and reselected there, so repeated clicks keep moving the same entry.
        /// </summary>
        private void btnUp_Click(object sender, EventArgs e)
        {
            if (listResolutions.SelectedIndex > 0)
            {
                int index = listResolutions.SelectedIndex;
                IListItem selectedItem = listResolutions.Items[listResolutions.SelectedIndex];
                listResolutions.Items.RemoveAt(index);
                listResolutions.Items.Insert(index - 1, selectedItem);
                listResolutions.SelectedIndex = index - 1;
                ResolutionsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            // Accepts indices 0 to Count - 2. With 5 items, index 4 (the last) and -1 (no
            // selection) do nothing.
            if (listResolutions.SelectedIndex > -1 && listResolutions.SelectedIndex < listResolutions.Items.Count - 1)
            {
                int index = listResolutions.SelectedIndex;
                IListItem selectedItem = listResolutions.Items[listResolutions.SelectedIndex];
                listResolutions.Items.RemoveAt(index);
                listResolutions.Items.Insert(index + 1, selectedItem);
                listResolutions.SelectedIndex = index + 1;
                ResolutionsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// With no selection it returns silently. The "Fullscreen" entry and a null item are
        /// refused with Cannot_Be_Removed, and ResolutionsChanged is raised only after an actual
        /// removal.
        /// </summary>
        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (listResolutions.SelectedIndex == -1)
                return;
            IListItem itemToRemove = listResolutions.Items[listResolutions.SelectedIndex];
            if (itemToRemove != null && !itemToRemove.Text.Equals("Fullscreen"))
            {
                listResolutions.Items.RemoveAt(listResolutions.SelectedIndex);
            }
            else
            {
                ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Cannot_Be_Removed });
                return;
            }
            Resolutions.Remove(itemToRemove.Text);
            ResolutionsChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion Resolutions

        /// <summary>
        /// This handler and the two below ignore FireChangedEvent; only the proxy handlers consult
        /// it.
        /// </summary>
        private void chkDisableCommunication_CheckedChanged(object sender, EventArgs e)
        {
            DisableCommunicationChanged?.Invoke(this, EventArgs.Empty);
        }

        private void chkUseVMProxy_CheckedChanged(object sender, EventArgs e)
        {
            UseVMProxyChanged?.Invoke(this, EventArgs.Empty);
        }

        private void chkCheckForUpdates_CheckedChanged(object sender, EventArgs e)
        {
            AutomaticUpdatedChanged?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Sets Enabled directly without marshaling, unlike ToggleCheckForUpdateButton, so it has
        /// to be called on the UI thread.
        /// </summary>
        public void ToggleVMDeleteButton(bool enabled)
        {
            BtnDeleteVMs.Enabled = enabled;
        }
        #endregion Events

        /// <summary>
        /// When a text box loses focus, this reports ProxyChanged unless a setter has just cleared
        /// the flag. It re-arms the flag either way.
        /// </summary>
        private void LostFocusTextbox(object sender, EventArgs e)
        {
            if (FireChangedEvent)
                FireProxyChangedEvent();
            FireChangedEvent = true;
        }

        /// <summary>
        /// Opens the folder picker at the current path. A cancelled dialog or an empty selection
        /// leaves BrowserBasePath unchanged and raises nothing.
        /// </summary>
        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            SelectFolderDialog sfd = new SelectFolderDialog();
            sfd.Directory = BrowserBasePath.Text;
            DialogResult result = sfd.ShowDialog(this);
            if (result == DialogResult.Ok)
            {
                if (string.IsNullOrEmpty(sfd.Directory))
                    return;
                BrowserBasePath.Text = sfd.Directory;
                BrowserPathChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #region Downloading Browsers

        /// <summary>
        /// Acts as a toggle driven by downloading. The first click sets it, shows Cancel as the
        /// caption and raises DownloadAllBrowsers. The next click clears it, restores the caption
        /// and raises CancelDownload. Both paths clear the status label.
        /// </summary>
        public void DownloadAllBrowsers_Click(object sender, EventArgs e)
        {
            DownloadStatus.Text = string.Empty;
            if (downloading)
            {
                downloading = false;
                btnDownloadAllBrowsers.Text = Texte.Download_All_Browsers;
                CancelDownload?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                downloading = true;
                btnDownloadAllBrowsers.Text = Texte.Cancel;
                DownloadAllBrowsers?.Invoke(this, EventArgs.Empty);
            }
            
        }
        /// <summary>
        /// Last status passed to SetDownloadStatus(BrowserStatus), kept so SetProgress can rebuild
        /// the label text.
        /// </summary>
        BrowserStatus currentStatus;
        /// <summary>
        /// Name prefix for status lines, set by SetDownloadStatus(string).
        /// </summary>
        string currentbrowser;
        /// <summary>
        /// Formats the label as "&lt;browser&gt;: &lt;status text&gt;" using the last browser name.
        /// Statuses other than the three listed leave the label unchanged. Unlike the other two
        /// download methods, it uses the blocking Invoke.
        /// </summary>
        public void SetDownloadStatus(BrowserStatus status)
        {            
            currentStatus = status;
            Application.Instance.Invoke(() =>
            {
                switch (status)
                {
                    case BrowserStatus.Downloading:
                        DownloadStatus.Text = currentbrowser+": "+Texte.Downloading;
                        break;
                    case BrowserStatus.Extracting:
                        DownloadStatus.Text = currentbrowser+": "+Texte.Extracting;
                        break;
                    case BrowserStatus.Closing:
                        DownloadStatus.Text = currentbrowser+": "+Texte.Closing; 
                        break;

                }
            });
        }

        /// <summary>
        /// A null or empty status means the download run has ended. The toggle is then reset so the
        /// next click starts a new download, and the label is emptied. Any other text becomes the
        /// current browser name and is shown as the label.
        /// </summary>
        public void SetDownloadStatus(string status)
        {
            currentbrowser = status;
            Application.Instance.AsyncInvoke(() =>
            {
                if (string.IsNullOrEmpty(status))
                {
                    downloading = false;
                    btnDownloadAllBrowsers.Text = Texte.Download_All_Browsers;
                }
                DownloadStatus.Text = status;
            });
        }

        /// <summary>
        /// Does nothing while the total size is 0. Otherwise it rebuilds the label from the last
        /// status and appends the sizes. For example, browser B downloading 12 of 80 MB shows "B:
        /// &lt;Downloading text&gt; (12MB / 80MB)".
        /// </summary>
        public void SetProgress(int percent, int totalMB, int currentMB)
        {
            Application.Instance.AsyncInvoke(() =>
            {
                if (totalMB == 0)
                    return;
                // Rebuilding first keeps size suffixes from piling up across repeated progress
                // calls.
                SetDownloadStatus(currentStatus);
                DownloadStatus.Text += " (" + currentMB + "MB / " + totalMB + "MB)";
            });

        } 
        #endregion Downloading Browsers


        #region Custom Devices

        /// <summary>
        /// Rebuilds the whole list from the given devices. Key holds the name for the duplicate
        /// check in btnAddDevice, and Text shows the name with the size, e.g. "Tablet (800x1280)".
        /// Tag keeps the device for btnRemoveDevice.
        /// </summary>
        public void UpdateCustomDevices(IList<CustomDevice> devices)
        {
            listDevices.Items.Clear();
            foreach(CustomDevice device in devices)
            {
                listDevices.Items.Add(new ListItem() { Key = device.Name, Text =  device.Name + " ("+device.Width+"x"+device.Height+")", Tag = device  });
            }
        }

        /// <summary>
        /// Checks run in order, and the first failure raises one ErrorMessageRequested and stops.
        /// First name, user agent, width, height and pixel ratio must be non-empty. Then width and
        /// height must parse as integers and the ratio as a double. Then the name must not be a
        /// duplicate, and the sides must meet the same 1 to 9999 bounds as resolutions.
        /// </summary>
        private void btnAddDevice_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtDeviceName.Text))
            {
                ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Enter_Device_Name });
            }
            else if (string.IsNullOrEmpty(txtDeviceAgent.Text))
            {
                ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Enter_User_Agent });
            }
            else if (string.IsNullOrEmpty(txtDeviceWidth.Text))
            {
                ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Enter_Width });
            }
            else if (string.IsNullOrEmpty(txtDeviceHeight.Text))
            {
                ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Enter_Height });
            }
            else if (string.IsNullOrEmpty(txtDevicePixel.Text))
            {
                ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Enter_Pixel_Depth });
            }
            else
            {
                int width = 0;
                int height = 0;
                double pixelRatio = 0;
                try
                {
                    width = Convert.ToInt32(txtDeviceWidth.Text);
                }
                catch (Exception)
                {
                    ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Width_Not_A_Number });
                    return;
                }
                try
                {
                    height = Convert.ToInt32(txtDeviceHeight.Text);
                }
                catch (Exception)
                {
                    ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Height_Not_A_Number });
                    return;
                }
                try
                {
                    pixelRatio = Convert.ToDouble(txtDevicePixel.Text);
                }
                catch (Exception)
                {
                    ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Pixel_Not_A_Number });
                    return;
                }
                foreach (IListItem item in listDevices.Items)
                {
                    // Exact match on the stored device name. A new name is rejected when an
                    // existing entry has the same name.
                    if (txtDeviceName.Text.Equals(item.Key))
                    {
                        ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Duplicated_Device });
                        return;
                    }
                }
                // Only width and height are bounded; the pixel ratio gets no range check.
                if (width > 9999 || height > 9999)
                {
                    ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Resolution_To_Big });
                }
                else if (width < 1 || height < 1)
                {
                    ErrorMessageRequested?.Invoke(this, new ErrorMessageEventArgs() { ErrorTitle = Texte.Information, ErrorText = Texte.Negative_Resolution });
                }
                else
                {
                    // On success the inputs are cleared and the device is passed on only through
                    // DeviceAdded. listDevices shows it once UpdateCustomDevices refills the list.
                    CustomDevice device = new CustomDevice() { Height = height, Width = width, PixelRatio = pixelRatio, Name = txtDeviceName.Text, UserAgent = txtDeviceAgent.Text  };
                    txtDeviceWidth.Text = "";
                    txtDeviceHeight.Text = "";
                    txtDeviceName.Text = "";
                    txtDeviceAgent.Text = "";
                    txtDevicePixel.Text = "";
                    DeviceAdded?.Invoke(this, new DeviceEventArgs() {  Device = device });
                }
            }
        }

        private void btnRemoveDevice_Click(object sender, EventArgs e)
        {
            if (listDevices.SelectedIndex == -1)
                return;
            // The cast relies on UpdateCustomDevices adding ListItem objects with the device in
            // Tag. Nothing is removed here; the list changes only when UpdateCustomDevices runs
            // again.
            ListItem itemToRemove = (ListItem)listDevices.Items[listDevices.SelectedIndex];
           
            CustomDevice dev = (CustomDevice) itemToRemove.Tag;
            DeviceRemoved?.Invoke(this, new DeviceEventArgs() { Device = dev });            
        }

        #endregion Custom Devices

        /// <summary>
        /// Returns the header control typed as IExplainView.
        /// </summary>
        public IExplainView GetExplainView()
        {
            return ExplainControl;
        }
    }
}
