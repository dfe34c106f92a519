/*
 * Gets a browser-testing environment ready once the program version is known. It moves an older
 * per-user browsers folder into the shared data folder, then downloads a chain of IE builds, and,
 * when no usable VirtualBox machine exists, downloads a Windows ISO and builds a VM from it.
 * Control passes through message-bus handlers, BackgroundWorker completions and browser-manager
 * events rather than one call chain: ProgramVersionChanged starts the copy, its completion picks
 * the IE chain or the ISO download, and the ISO download leads to VM creation. Progress goes out
 * as BackgroundProcessStatus messages, which this controller also receives and forwards to its
 * view. The isBackground flag decides whether finishing hides the view.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using RalmeNex.API;
using RalmeNex.API.Events;
using RalmeNex.Devices;
using RalmeNex.Enums;
using RalmeNex.Helpers;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Resources;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Helper;
using RalmeNex.Views;
using log4net;

namespace RalmeNex.Controller
{
    public class VMController : BaseController
    {
        /// <summary>
        /// Name used for every VirtualBox call. The folder in vmPath and the .vbox file checked in
        /// ProgramVersionChanged stay "RalmeNexVM" whichever name this picks.
        /// </summary>
        private static string VMName = PlatformHelper.IsMelraro ? "MelraRoVM" : "RalmeNexVM";
        /// <summary>
        /// Marker file that exists while a VM build is running. It is static, so every constructor
        /// that gets past the VirtualBox check reassigns it. If it is present,
        /// ProgramVersionChanged treats the VM as unavailable.
        /// </summary>
        private static string vmCreationFile;
        /// <summary>
        /// Also the local file name under BrowsersPath that DownloadIsoFile checks for before
        /// downloading.
        /// </summary>
        private static string ISOFilename = "Windows10.iso";
        private static string ISODownloadUrl = PlatformHelper.IsMelraro ? "https://downloads.vendor-b.example/" + ISOFilename : "https://downloads.vendor-a.example/" + ISOFilename;
        /// <summary>
        /// Assumed total size in MB, used for progress only when the server reports no content
        /// length.
        /// </summary>
        private static int ISOFileSizeMB = 1546;

        private IVMView view;
        /// <summary>
        /// Stays null on Windows 10. That is harmless because IsVMNecessary returns false there, so
        /// no VM code runs.
        /// </summary>
        private RalmeNex.VirtualBox.VirtualBoxSDK virtualBox;
        /// <summary>
        /// Set only in ProgramVersionChanged, from the .vbox file and the marker file.
        /// </summary>
        private bool isVMAvailable = false;
        private ProgramVersion version = ProgramVersion.Default;
        private string vmPath = string.Empty;
        /// <summary>
        /// Set by DownloadIsoFile and read later by the VM-creation worker when it attaches the
        /// DVD.
        /// </summary>
        private string isoFile = string.Empty;
        /// <summary>
        /// Mirrors the last BackgroundProcessToggle message. The completion paths read it to decide
        /// whether to hide the view and navigate home.
        /// </summary>
        private bool isBackground = false;

        /// <summary>
        /// Shared manager. Its events are filtered by CallingType, so only downloads started under
        /// this class name are handled here.
        /// </summary>
        private BrowserManager browserManager = BrowserManager.GetBrowserManager();
        private ILog log = LogManager.GetLogger(typeof(VMController));

        public VMController(IVMView view)
            : base(view)
        {
            this.view = view;
            // A FileNotFoundException while constructing the SDK is treated as VirtualBox not
            // being installed.
            try
            {
                if (!PlatformHelper.IsWindows10())
                    this.virtualBox = new RalmeNex.VirtualBox.VirtualBoxSDK();
            }
            catch (FileNotFoundException e)
            {
                Bus<ErrorMessageRequested>.Instance.SendMessage(this, new ErrorMessageRequested()
                {
                    CloseAfter = true,
                    ErrorTitle = Texte.Information,
                    ErrorText = Texte.Please_Install_Virtualbox
                });
                log.Debug("VBox not found", e);
                // Returning here leaves this instance subscribed to nothing, so it never reacts to
                // version changes.
                return;
            }

            // Folder that holds the VM files. The worker empties it before each build.
            this.vmPath = Path.Combine(SettingsHelper.BrowsersPath, "RalmeNexVM");

            // Windows keeps the marker in the all-users data folder; other platforms use the
            // per-user folder.
            if (PlatformHelper.RunningPlatform() == Platform.Windows)
                vmCreationFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + "RalmeNex" + Path.DirectorySeparatorChar + "CreatingVM.dat";
            else
                vmCreationFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + "RalmeNex" + Path.DirectorySeparatorChar + "CreatingVM.dat";

            // Every later step is driven by these subscriptions, so nothing happens until a
            // ProgramVersionChanged message arrives.
            this.view.RunInBackgroundRequested += View_RunInBackgroundRequested;
            Bus<ProgramVersionChanged>.Instance.MessageRecieved += ProgramVersionChanged;
            Bus<BackgroundProcessStatus>.Instance.MessageRecieved += BackGroundProcessStatus;
            Bus<BackgroundProcessToggle>.Instance.MessageRecieved += BackgroundProcessToggle;
            Bus<NavigationItemChanged>.Instance.MessageRecieved += NavigationItemChanged;

            this.browserManager.OnStatusChanged += BrowserManager_OnStatusChanged;
            this.browserManager.OnProgressChanged += BrowserManager_OnProgressChanged;
        }

        /// <summary>
        /// Any navigation change, including the ones this controller sends itself, pushes the work
        /// into the background.
        /// </summary>
        private void NavigationItemChanged(object sender, BusEventArgs<NavigationItemChanged> e)
        {
            Bus<BackgroundProcessToggle>.Instance.SendMessage(this, new BackgroundProcessToggle()
            {
                IsBackground = true
            });
        }

        private void BackgroundProcessToggle(object sender, BusEventArgs<BackgroundProcessToggle> e)
        {
            this.isBackground = e.Message.IsBackground;
            // The view is shown only while running in the foreground.
            this.view.SetVisibility(!e.Message.IsBackground);
        }

        private void BackGroundProcessStatus(object sender, BusEventArgs<BackgroundProcessStatus> e)
        {
            this.view.SetStatus(e.Message.Status, e.Message.Percent);
        }

        /// <summary>
        /// Sends the toggle directly and again indirectly, because the navigation message also
        /// triggers NavigationItemChanged above.
        /// </summary>
        private void View_RunInBackgroundRequested(object sender, EventArgs e)
        {
            Bus<BackgroundProcessToggle>.Instance.SendMessage(this, new BackgroundProcessToggle()
            {
                IsBackground = true
            });
            Bus<NavigationItemChanged>.Instance.SendMessage(this, new NavigationItemChanged()
            {
                NavigationItem = NavigationItem.Default
            });
        }

        private void ProgramVersionChanged(object sender, BusEventArgs<ProgramVersionChanged> e)
        {
            this.version = e.Message.ProgramVersion;

            // Default means the version is not known yet, so no check is made.
            if (version == ProgramVersion.Default)
                return;

            this.isVMAvailable = File.Exists(Path.Combine(vmPath, "RalmeNexVM.vbox"));
            // An interrupted build leaves the marker behind. For example, if RalmeNexVM.vbox
            // exists and CreatingVM.dat also exists, the VM counts as missing and gets rebuilt.
            if (File.Exists(vmCreationFile))
            {
                isVMAvailable = false;
            }

            // The copy worker always runs when any work is needed. Its completion handler chooses
            // the next step even when there was nothing to copy.
            if (IsVMNecessary() || CopyOldBrowsersNecessary() || IsDownloadIENecessary())
            {
                this.view.SetVisibility(true);

                CopyOldBrowsers();

            }
            else
            {
                // Nothing is missing, so availability is announced without showing the view.
                Bus<VMStatusChanged>.Instance.SendMessage(this, new VMStatusChanged()
                {
                    Available = true
                });
            }
        }

        private bool CopyOldBrowsersNecessary()
        {
            // Only Windows ever migrates the old folder.
            if (PlatformHelper.RunningPlatform() != Platform.Windows)
                return false;

            return Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PlatformHelper.IsMelraro ? "MelraRo" : "RalmeNex", "browsers"));
        }

        private void CopyOldBrowsers()
        {
            // The copy runs off the caller's thread. The next step happens in the completion
            // handler.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += CopyBrowsersWorker_DoWork;
            worker.RunWorkerCompleted += CopyBrowsersWorker_RunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        private void CopyBrowsersWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            CopyOldBrowserFolder();
        }

        private void CopyOldBrowserFolder()
        {
            string sourcePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PlatformHelper.IsMelraro ? "MelraRo" : "RalmeNex", "browsers");
            string destPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PlatformHelper.IsMelraro ? "MelraRo" : "RalmeNex", "browsers");

            // Checked again because the worker runs whether or not the old folder exists.
            if (!CopyOldBrowsersNecessary())
                return;

            if (!Directory.Exists(destPath))
                Directory.CreateDirectory(destPath);

            var diSource = new DirectoryInfo(sourcePath);
            var diTarget = new DirectoryInfo(destPath);

            // A move done as copy-then-delete. Files already at the destination are overwritten,
            // and the source tree is removed only after the whole copy returns without throwing.
            CopyFilesRecursively(diSource, diTarget);
            Directory.Delete(diSource.FullName, true);
        }

        /// <summary>
        /// Recurses into subdirectories first, then copies this level's files with overwrite. Each
        /// directory visited reports a fixed 50% that tracks no real progress. The browsers
        /// migration and the Selenium copy both use it.
        /// </summary>
        public void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            Bus<BackgroundProcessStatus>.Instance.SendMessage(this, new BackgroundProcessStatus()
            {
                Status = Texte.Copy + " " + source.FullName,
                Percent = 50
            });

            foreach (DirectoryInfo dir in source.GetDirectories())
                CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
            foreach (FileInfo file in source.GetFiles())
                file.CopyTo(Path.Combine(target.FullName, file.Name), true);
        }


        private void CopyBrowsersWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // IE downloads come first. The ISO download is reached later from the IE8 branch of
            // BrowserManager_OnStatusChanged, so only one of the two starts here.
            if (IsDownloadIENecessary())
            {
                DownloadNecessaryIEs();
            }
            else if (IsVMNecessary())
            {
                DownloadIsoFile();
            }
            else
            {
                Bus<BackgroundProcessStatus>.Instance.SendMessage(this, new BackgroundProcessStatus()
                {
                    Status = Texte.Success,
                    Percent = 100,
                    Done = true
                });

                // In background mode the view is left alone and no VMStatusChanged is sent from
                // this path.
                if (!this.isBackground)
                {
                    this.view.SetVisibility(false);
                    Bus<NavigationItemChanged>.Instance.SendMessage(this, new NavigationItemChanged()
                    {
                        NavigationItem = NavigationItem.Default
                    });
                    Bus<VMStatusChanged>.Instance.SendMessage(this, new VMStatusChanged()
                    {
                        Available = true
                    });
                }

            }

        }

        private bool IsDownloadIENecessary()
        {
            // Windows 10 never downloads IE builds here.
            if (PlatformHelper.IsWindows10())
                return false;

            // Only IE11 is checked. IE10, IE9 and IE8 are fetched through the chain that follows
            // IE11 becoming Ready.
            var configuration = BrowserConfiguration.GetBrowserConfiguration("IE11");
            return this.browserManager.IsDownloadNecessary(configuration);
        }

        private void DownloadNecessaryIEs()
        {
            // Passing the class name as the calling type is what lets the two event handlers below
            // recognise these downloads.
            this.browserManager.DownloadBrowser(this.GetType().Name, "IE11", ProxyHelper.GetCurrentProxyConfiguration());
        }

        private void BrowserManager_OnProgressChanged(object sender, RalmeNex.API.Events.ProgressChangedEventArgs e)
        {
            // Progress events from downloads other callers started are ignored.
            if (!this.GetType().Name.Equals(e.CallingType))
                return;

            var browser = this.browserManager.GetBrowserById(e.BrowserID);

            Bus<BackgroundProcessStatus>.Instance.SendMessage(this, new BackgroundProcessStatus()
            {
                Status = e.Status.ToString() + " " + browser.Browser.name,
                Percent = e.Percent
            });
        }

        /// <summary>
        /// Downloaded only reports 100%. Ready moves the chain on: IE11 → IE10 → IE9 → IE8, and IE8
        /// ends with the ISO step or completion. Other statuses change nothing.
        /// </summary>
        private void BrowserManager_OnStatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (!this.GetType().Name.Equals(e.CallingType))
                return;

            var browser = this.browserManager.GetBrowserById(e.BrowserID);
            if (e.Status == BrowserStatus.Downloaded)
            {
                Bus<BackgroundProcessStatus>.Instance.SendMessage(this, new BackgroundProcessStatus()
                {
                    Status = e.Status.ToString() + " " + browser.Browser.name,
                    Percent = 100
                });
            }
            else if (e.Status == BrowserStatus.Ready)
            {
                // Each case requests the next older version, so the downloads run one at a time,
                // each started by the previous one becoming Ready.
                switch (browser.Browser.browser)
                {
                    case "IE11":
                        this.browserManager.DownloadBrowser(GetType().Name, "IE10", ProxyHelper.GetCurrentProxyConfiguration());
                        break;
                    case "IE10":
                        this.browserManager.DownloadBrowser(GetType().Name, "IE9", ProxyHelper.GetCurrentProxyConfiguration());
                        break;
                    case "IE9":
                        this.browserManager.DownloadBrowser(GetType().Name, "IE8", ProxyHelper.GetCurrentProxyConfiguration());
                        break;
                    case "IE8":
                        {
                            // Same finishing logic as the copy worker's completion. It is repeated
                            // here because this is where the IE chain ends.
                            if (IsVMNecessary())
                            {
                                DownloadIsoFile();
                            }
                            else
                            {
                                Bus<BackgroundProcessStatus>.Instance.SendMessage(this, new BackgroundProcessStatus()
                                {
                                    Status = Texte.Success,
                                    Percent = 100,
                                    Done = true
                                });

                                if (!this.isBackground)
                                {
                                    this.view.SetVisibility(false);
                                    Bus<NavigationItemChanged>.Instance.SendMessage(this, new NavigationItemChanged()
                                    {
                                        NavigationItem = NavigationItem.Default
                                    });
                                    Bus<VMStatusChanged>.Instance.SendMessage(this, new VMStatusChanged()
                                    {
                                        Available = true
                                    });
                                }
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// True only off Windows 10 and when the last version check found no usable VM.
        /// </summary>
        private bool IsVMNecessary()
        {
            if (PlatformHelper.IsWindows10())
                return false;

            if (isVMAvailable)
                return false;

            return true;
        }

        /// <summary>
        /// An ISO already present under this name is reused without any size or content check, and
        /// creation starts at once.
        /// </summary>
        private void DownloadIsoFile()
        {
            this.isoFile = Path.Combine(SettingsHelper.BrowsersPath, ISOFilename);

            if (!File.Exists(isoFile))
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Proxy = ProxyHelper.GetProxy();
                    // The completion callback goes straight on to CreateVirtualMachine.
                    wc.DownloadProgressChanged += Client_DownloadProgressChanged;
                    wc.DownloadFileCompleted += Client_DownloadFileCompleted;
                    wc.DownloadFileAsync(new Uri(ISODownloadUrl), isoFile);
                }
            }
            else
            {
                CreateVirtualMachine();
            }
        }

        /// <summary>
        /// Copies the Selenium folder bundled next to the entry assembly. On Mac it is taken from a
        /// Resources folder beside the executable's parent directory instead.
        /// </summary>
        private void CopySeleniumFolder()
        {
            string sourcePath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            if (PlatformHelper.RunningPlatform() == Platform.Mac)
            {
                sourcePath = Directory.GetParent(sourcePath).FullName;
                sourcePath = Path.Combine(sourcePath, "Resources");
            }
            sourcePath = Path.Combine(sourcePath, "Selenium");

            string destPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PlatformHelper.IsMelraro ? "MelraRo" : "RalmeNex", "browsers", "Selenium");
            if (PlatformHelper.RunningPlatform() != Platform.Windows)
            {
                destPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PlatformHelper.IsMelraro ? "MelraRo" : "RalmeNex", "browsers", "Selenium");
            }

            // Copies only when the destination folder does not exist yet, so an existing Selenium
            // folder is never refreshed.
            if (!Directory.Exists(destPath))
            {
                Directory.CreateDirectory(destPath);

                var diSource = new DirectoryInfo(sourcePath);
                var diTarget = new DirectoryInfo(destPath);

                CopyFilesRecursively(diSource, diTarget);
            }
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            CreateVirtualMachine();
        }

        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            int percent = e.ProgressPercentage;
            // Integer division truncates to whole megabytes. When the length is unknown,
            // TotalBytesToReceive is -1, which gives 0 here until it is replaced below.
            int receivedMB = Convert.ToInt32(e.BytesReceived / 1024 / 1024);
            int receiveMBTotal = Convert.ToInt32(e.TotalBytesToReceive / 1024 / 1024);

            // With no reported length, the percentage comes from the assumed size. For example,
            // 773 MB received gives 773 * 100 / 1546 = 50. It is capped at 100 if the file turns
            // out larger than assumed.
            if (e.TotalBytesToReceive == -1)
            {
                receiveMBTotal = ISOFileSizeMB;

                if (receiveMBTotal > 0)
                    percent = receivedMB * 100 / receiveMBTotal;

                if (percent > 100)
                    percent = 100;
            }

            Bus<BackgroundProcessStatus>.Instance.SendMessage(this, new BackgroundProcessStatus()
            {
                Status = Texte.Downloading + " (" + receivedMB.ToString() + "MB / " + receiveMBTotal + "MB )",
                Percent = percent
            });
        }

        private void CreateVirtualMachine()
        {
            // Reports 20% before the worker starts. The worker then reports 40 to 100.
            Bus<BackgroundProcessStatus>.Instance.SendMessage(this, new BackgroundProcessStatus()
            {
                Status = Texte.Create_VM,
                Percent = 20
            });

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += VmCreationWorker_DoWork;
            worker.RunWorkerCompleted += VmCreationWorker_RunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        private void VmCreationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Any exception from the build ends up here. The error text is shown at 0% without
            // Done, and the marker file stays, so the next version change sees the VM as
            // unavailable.
            if (e.Error != null)
            {
                log.Error("VM creation failed", e.Error);
                Bus<BackgroundProcessStatus>.Instance.SendMessage(this, new BackgroundProcessStatus()
                {
                    Status = e.Error.Message,
                    Percent = 0
                });
                return;
            }
            // Sent on success whether or not the work is running in the background.
            Bus<VMStatusChanged>.Instance.SendMessage(this, new VMStatusChanged()
            {
                Available = true
            });
        }

        private void VmCreationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // An existing VM with the same name is stopped and unregistered first, so the new one
            // can be created under that name.
            if (virtualBox.IsVMAvailable(VMName))
            {
                virtualBox.KillVirtualMachine(VMName);
                virtualBox.DeleteVM(VMName);
            }

            // Empties an existing VM folder by deleting and recreating it. If the folder does not
            // exist, it is not created here.
            if (Directory.Exists(vmPath))
            {
                Directory.Delete(vmPath, true);
                Directory.CreateDirectory(vmPath);
            }

            // Removes older per-browser VMs, but only those VirtualBox has registered.
            DeleteVMs("RalmeNex_IE8", "RalmeNex_IE9", "RalmeNex_IE10", "RalmeNex_IE11", "RalmeNex_Edge14", "RalmeNex_Edge15", "RalmeNex_Edge16", "RalmeNex_Edge17");

            // Written before creation and deleted only at the very end, so a crash or exception
            // anywhere between leaves it in place.
            File.WriteAllText(vmCreationFile, "Running");
            virtualBox.CreateNewVirtualMachine(VMName, vmPath);

            Bus<BackgroundProcessStatus>.Instance.SendMessage(this, new BackgroundProcessStatus()
            {
                Status = Texte.Create_VM,
                Percent = 40
            });
            virtualBox.AddHarddiskAndDVD(VMName, vmPath, isoFile);
            Bus<BackgroundProcessStatus>.Instance.SendMessage(this, new BackgroundProcessStatus()
            {
                Status = Texte.Create_VM,
                Percent = 60
            });

            // Shares the browsers folder under BrowsersPath into the guest as "Shared".
            virtualBox.AddSharedFolderToMachine(VMName, Path.Combine(SettingsHelper.BrowsersPath, "browsers"), true, "Shared");

            Bus<BackgroundProcessStatus>.Instance.SendMessage(this, new BackgroundProcessStatus()
            {
                Status = Texte.Installing_VM,
                Percent = 70
            });
            virtualBox.StartVMAndWaitForReadyState(VMName, true);

            virtualBox.WaitForDesktopAvailable();

            Bus<BackgroundProcessStatus>.Instance.SendMessage(this, new BackgroundProcessStatus()
            {
                Status = Texte.Installing_VM,
                Percent = 85
            });
            // The installation DVD is removed only after the desktop is up.
            virtualBox.RemoveDVD();

            string ip = virtualBox.GetIP(VMName);

            // Polls port 23987 on the guest's address every 250 ms until any request succeeds.
            // Every exception, HTTP error statuses included, counts as not ready yet. There is no
            // limit on attempts.
            bool ipReceived = false;
            while (!ipReceived)
            {
                using (WebClient wc = new WebClient())
                {
                    try
                    {
                        wc.DownloadString("http://" + ip + ":23987/");
                        ipReceived = true;
                    }
                    catch (Exception)
                    {
                        System.Threading.Thread.Sleep(250);
                    }
                }
            }

            // The "Install" snapshot is taken only after the guest service answers.
            virtualBox.CreateSnapshot(VMName, "Install", false, true);

            Bus<BackgroundProcessStatus>.Instance.SendMessage(this, new BackgroundProcessStatus()
            {
                Status = Texte.Installing_VM,
                Percent = 95
            });
            // The VM is stopped before the Selenium folder is copied and the marker is removed.
            virtualBox.StopVMAndWaitForReadyState();

            CopySeleniumFolder();

            // Deleting the marker is what lets the next version check trust the .vbox file.
            File.Delete(vmCreationFile);

            Bus<BackgroundProcessStatus>.Instance.SendMessage(this, new BackgroundProcessStatus()
            {
                Status = Texte.Success,
                Percent = 100,
                Done = true
            });

            if (virtualBox != null)
                virtualBox.Logoff();

            // In the foreground the view is hidden and navigation returns home.
            if (!this.isBackground)
            {
                this.view.SetVisibility(false);
                Bus<NavigationItemChanged>.Instance.SendMessage(this, new NavigationItemChanged()
                {
                    NavigationItem = NavigationItem.Default
                });
            }
        }

        private void DeleteVMs(params string[] names)
        {
            foreach (var name in names)
            {
                DeleteVM(name);
            }
        }

        /// <summary>
        /// Names VirtualBox does not report as registered are skipped silently.
        /// </summary>
        private void DeleteVM(string name)
        {
            if (virtualBox.IsVMAvailable(name))
            {
                virtualBox.DeleteVM(name);
            }
        }
    }
}
