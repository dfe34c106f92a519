/*
 * Drives a local VirtualBox installation through its SOAP web service. The constructor finds the
 * VirtualBox executables for the current platform. A background thread then turns off web service
 * authentication, starts the service on a free port and logs on. Most public methods first wait
 * for that start-up, restarting the service if its process has died, then look machines up by name
 * and act through the SoapService wrapper. Most machine changes follow one order: lock with the
 * single shared session, take the mutable machine from the session or its console, change and
 * save, then unlock. Long operations return a progress reference that WaitOnCompletion polls.
 */
using RalmeNex.Shared.Helper;
using log4net;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace RalmeNex.VirtualBox
{
    public class VirtualBoxSDK
    {
        private enum Platform { Windows, Linux, Mac };

        private static readonly object importLock = new object();

        /// <summary>
        /// Install folder of VirtualBox; it is static, so it is shared by all instances and
        /// rewritten by each constructor.
        /// </summary>
        private static string vboxpath;

        /// <summary>
        /// Lowest installed VirtualBox version that IsVirtualBoxVersionSupported accepts; the
        /// comparison is component-wise, so exactly 5.0.0 passes.
        /// </summary>
        private static Version minVersion = new Version("5.0.0");
        private ILog log = LogManager.GetLogger(typeof(VirtualBoxSDK));

        /// <summary>
        /// The running vboxwebsrv process; WaitOnFinishedInitialisation restarts it when it has
        /// exited, and Logoff kills it.
        /// </summary>
        private Process virtualBoxWebservice;
        /// <summary>
        /// Client for the web service on the port chosen in StartWebService; it is replaced each
        /// time the service is restarted.
        /// </summary>
        private SoapService service;
        /// <summary>
        /// Reference returned by the web service logon; it is passed to every IVirtualBox call and
        /// to logoff.
        /// </summary>
        private string virtualBox;
        /// <summary>
        /// The one session object that all locks go through, so each method must unlock it before
        /// another lock can succeed. After StartVMAndWaitForReadyState it is also the session whose
        /// console the guest, display and power-down methods use.
        /// </summary>
        private string session;
        private string manageExecutable;
        /// <summary>
        /// True from construction until the background start-up thread has started the web service
        /// and logged on; WaitOnFinishedInitialisation spins on it.
        /// </summary>
        private bool isInitializing;
        private int port;

        private string virtualBoxWebserviceExecutable;
        /// <summary>
        /// Set by a caller to ask WaitOnCompletion to cancel the progress it is polling; it is
        /// reset once the cancel request has been sent.
        /// </summary>
        public bool CancelCurrentProgress { get; set; }
        /// <summary>
        /// True while WaitOnCompletion polls a progress; false once the polling ends or throws.
        /// </summary>
        public bool ProcessRunning { get; set; }

        /// <summary>
        /// Raised about once a second by WaitOnCompletion with the current percentage and a null
        /// sender.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> OnProgressChanged;

        /// <summary>
        /// Resolves the VirtualBox executables for the running platform and throws
        /// FileNotFoundException if either is missing. The slower start-up then runs on a
        /// background thread, so construction returns at once; callers reach the finished state
        /// through WaitOnFinishedInitialisation.
        /// </summary>
        public VirtualBoxSDK()
        {
            log.Debug("VirtualBoxSDK Constructor()");
            isInitializing = true;
            ProcessRunning = false;
            manageExecutable = string.Empty;

            switch (RunningPlatform())
            {
                case Platform.Windows:
                    vboxpath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    vboxpath = Path.Combine(vboxpath, "Oracle" + Path.DirectorySeparatorChar + "VirtualBox");

                    virtualBoxWebserviceExecutable = Path.Combine(vboxpath, "VBoxWebSrv.exe");
                    // If the default Program Files location has no web service executable, the
                    // install folder is read from the registry; if that key is absent, the default
                    // path is kept and the existence check below throws.
                    if (!File.Exists(virtualBoxWebserviceExecutable))
                    {
                        using (RegistryKey hive = Registry.LocalMachine.OpenSubKey(@"Software\Oracle\VirtualBox"))
                        {
                            if (hive != null)
                            {
                                string installDir = Convert.ToString(hive.GetValue("InstallDir"));
                                vboxpath = installDir;
                                virtualBoxWebserviceExecutable = Path.Combine(vboxpath, "VBoxWebSrv.exe");
                            }
                        }
                    }
                    // Built from vboxpath after any registry lookup, so both executables come from
                    // the same folder.
                    manageExecutable = Path.Combine(vboxpath, "VBoxManage.exe");
                    break;

                case Platform.Mac:
                    vboxpath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    vboxpath = Path.Combine(vboxpath, "VirtualBox.app", "Contents", "MacOS");

                    virtualBoxWebserviceExecutable = Path.Combine(vboxpath, "vboxwebsrv");
                    manageExecutable = Path.Combine(vboxpath, "VBoxManage");
                    break;

                case Platform.Linux:
                    vboxpath = "/usr/lib/virtualbox";

                    virtualBoxWebserviceExecutable = Path.Combine(vboxpath, "vboxwebsrv");
                    manageExecutable = Path.Combine(vboxpath, "VBoxManage");
                    break;
            }

            if (!File.Exists(virtualBoxWebserviceExecutable) || !File.Exists(manageExecutable))
                throw new FileNotFoundException("VirtualBox not found at " + virtualBoxWebserviceExecutable);
            
            // The web service authentication library is set to null before the service starts,
            // which lets StartWebService log on with an empty user name and password.
            Thread backgroundThread = new Thread(
                () =>
                {
                    Process process = new Process()
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = manageExecutable,
                            Arguments = "setproperty websrvauthlibrary null",
                            CreateNoWindow = true,
                            RedirectStandardOutput = true,
                            UseShellExecute = false
                        }
                    };
                    process.Start();
                    process.WaitForExit();

                    StartWebService();
                    // Cleared only after logon has produced the virtualBox and session references,
                    // so waiting callers do not see them unset.
                    isInitializing = false;
                });

            // A background thread does not keep the process alive at exit.
            backgroundThread.IsBackground = true;
            backgroundThread.Start();
        }

        /// <summary>
        /// Starts vboxwebsrv on a free TCP port and logs on, retrying once a second while logon
        /// throws; after five minutes of failures the last exception is rethrown. Each call
        /// replaces port, service, the process, virtualBox and session, so references from an
        /// earlier run are no longer used.
        /// </summary>
        private void StartWebService()
        {
            port = TCPPortHelper.FreeTcpPort();
            log.Debug("Start VirtualBox service on " + port); 

            // The web service log goes under the local application data folder, in a MultiBrowser
            // or RalmeNex subfolder depending on PlatformHelper.IsMultibrowser.
            string logfile = string.Concat(new string[]
            { Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
               Path.DirectorySeparatorChar.ToString(),
               PlatformHelper.IsMultibrowser ? "MultiBrowser" : "RalmeNex",
               Path.DirectorySeparatorChar.ToString(),
               "VirtualBox.log" });

            service = new SoapService("http://localhost:" + port + "/");

            virtualBoxWebservice = new Process();
            virtualBoxWebservice.StartInfo.FileName = virtualBoxWebserviceExecutable;
            // --timeout 0 keeps web service sessions from expiring while idle; the log file path
            // is quoted so a folder with spaces stays one argument.
            virtualBoxWebservice.StartInfo.Arguments = "--port " + port + " --timeout 0 --logfile \"" + logfile + "\"";
            virtualBoxWebservice.StartInfo.CreateNoWindow = true;
            virtualBoxWebservice.StartInfo.UseShellExecute = false;
            virtualBoxWebservice.Start();

            DateTime start = DateTime.Now;
            virtualBox = string.Empty;
            // The service needs time to open its port after launch, so logon is polled; an empty
            // reference also counts as not ready.
            while (string.IsNullOrEmpty(virtualBox))
            {
                try
                {
                    virtualBox = service.IWebsessionManager_logon(string.Empty, string.Empty);
                }
                catch (Exception exp)
                {
                    if ((DateTime.Now - start).TotalMinutes > 5)
                        throw exp;
                    Thread.Sleep(1000);
                }
            }
            // The session object obtained here is what every later lockMachine and unlockMachine
            // call uses.
            session = service.IWebsessionManager_getSessionObject(virtualBox);
        }

        /// <summary>
        /// Ends the web service when the object is collected, so the child process does not outlive
        /// its owner.
        /// </summary>
        ~VirtualBoxSDK()
        {
            Logoff();
        }

        /// <summary>
        /// Blocks in 250 ms steps until the start-up thread finishes, then starts a new web service
        /// and logs on again if the earlier process has exited; nearly every public method calls
        /// this first.
        /// </summary>
        public void WaitOnFinishedInitialisation()
        {
            while (isInitializing)
                Thread.Sleep(250);

            if (virtualBoxWebservice != null && virtualBoxWebservice.HasExited)
                StartWebService();
        }

        /// <summary>
        /// Logs off and kills the web service process; errors from either step are swallowed, so it
        /// can be called repeatedly, including from the finalizer.
        /// </summary>
        public void Logoff()
        {
            log.Debug("VirtualBoxSDK: Logoff");
            try
            {
                // When the finalizer calls this at process exit, web requests can no longer complete
                // (Mono has stopped the thread pool), so only the web service is ended.
                if (service != null && !Environment.HasShutdownStarted)
                    service.IWebsessionManager_logoff(virtualBox);
            }
            catch (Exception)
            {
            }
            finally
            {
                // The kill runs in finally, so the process is ended even when logoff fails.
                if (virtualBoxWebservice != null)
                {
                    try
                    {
                        virtualBoxWebservice.Kill();
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        /// <summary>
        /// True when findMachine returns a non-empty reference for the name.
        /// </summary>
        public bool IsVMAvailable(string name)
        {
            log.Debug("VirtualBoxSDK: IsVMAvailable");
            WaitOnFinishedInitialisation();
            string machine = service.IVirtualBox_findMachine(virtualBox, name);
            return !string.IsNullOrEmpty(machine);
        }

        /// <summary>
        /// Parses the normalized version string reported by the service and compares it with
        /// minVersion; a string that Version cannot parse throws.
        /// </summary>
        public bool IsVirtualBoxVersionSupported()
        {
            log.Debug("VirtualBoxSDK: IsVirtualBoxVersionSupported");
            WaitOnFinishedInitialisation();
            Version installedVersion = new Version(service.IVirtualBox_getVersionNormalized(virtualBox));
            return installedVersion >= minVersion;
        }

        /// <summary>
        /// Counts paused and in-between states such as starting, stopping, snapshotting and saving
        /// as running, so only machines in none of these states report false.
        /// </summary>
        public bool IsVMRunning(string name)
        {
            WaitOnFinishedInitialisation();
            string machine = service.IVirtualBox_findMachine(virtualBox, name);
            string state = service.IMachine_getState(machine);
            return state == "Running" || state == "Paused" || state == "Starting" || state == "Stopping" || state == "Snapshotting" || state == "LiveSnapshotting" || state == "OnlineSnapshotting" || state == "Saving";
        }

        /// <summary>
        /// Probes for a lock held elsewhere by trying to lock the machine with the shared session:
        /// success means free (false), and a VirtualBoxException means locked (true). Other
        /// exception types propagate.
        /// </summary>
        public bool IsVMLocked(string name)
        {
            WaitOnFinishedInitialisation();
            string machine = service.IVirtualBox_findMachine(virtualBox, name);
            try
            {
                service.IMachine_lockMachine(machine, session, "VM");
                return false;
            }
            catch(VirtualBoxException)
            {
                return true;
            }
            finally
            {
                // The unlock runs in either case, so the probe does not leave the shared session
                // holding a lock; an unlock failure, as when nothing was locked, is ignored.
                try
                {
                    service.ISession_unlockMachine(session);
                }
                catch (VirtualBoxException)
                {
                }
            }
        }

        /// <summary>
        /// Takes a snapshot with an empty description and waits for it. With needsLock false, the
        /// caller must already have the shared session attached to this machine, because the
        /// console is read from that session. It returns without action when the web service has
        /// exited or the name is unknown; pauseVM is passed through to takeSnapshot.
        /// </summary>
        public void CreateSnapshot(string name, string snapshot, bool needsLock, bool pauseVM = false)
        {
            log.Debug("VirtualBoxSDK: CreateSnapshot");
            WaitOnFinishedInitialisation();
            if (virtualBoxWebservice.HasExited)
                return;
            string machine = service.IVirtualBox_findMachine(virtualBox, name);
            if (string.IsNullOrEmpty(machine))
                return;
            if (needsLock)
                service.IMachine_lockMachine(machine, session, "VM");
            string console = service.ISession_getConsole(session);
            // The machine reached through the session's console replaces the looked-up one, and
            // the snapshot is taken on it.
            machine = service.IConsole_getMachine(console);
            string progress;
            service.IMachine_takeSnapshot(machine, snapshot, string.Empty, pauseVM, out progress);
            WaitOnCompletion(progress);
            if (needsLock)
                service.ISession_unlockMachine(session);
        }

        /// <summary>
        /// Returns false, after unlocking, when no snapshot has the given name. Otherwise it
        /// restores the snapshot, resets the stored window position and returns true. A machine in
        /// Running or FirstOnline state is powered down first.
        /// </summary>
        public bool RestoreSnapshot(string name, string snapshot)
        {
            log.Debug("VirtualBoxSDK: RestoreSnapshot");
            WaitOnFinishedInitialisation();
            string machine = service.IVirtualBox_findMachine(virtualBox, name);
            service.IMachine_lockMachine(machine, session, "VM");
            string console = service.ISession_getConsole(session);
            machine = service.IConsole_getMachine(console);

            string state = service.IMachine_getState(machine);
            if (state == "Running" || state == "FirstOnline")
            {
                string progress = service.IConsole_powerDown(console);
                WaitOnCompletion(progress);

                // After the power down completes, the machine is locked again through the same
                // session before the snapshot is looked up.
                service.IMachine_lockMachine(machine, session, "VM");
            }

            string snap = service.IMachine_findSnapshot(machine, snapshot);
            if (string.IsNullOrEmpty(snap))
            {
                service.ISession_unlockMachine(session);
                return false;
            }

            string restore = service.IMachine_restoreSnapshot(machine, snap);
            WaitOnCompletion(restore);
            // The stored GUI window position is reset to the origin with a 1024 by 768 size;
            // saveSettings writes it before the unlock.
            service.IMachine_setExtraData(machine, "GUI/LastNormalWindowPosition", "0,0,1024,768");
            service.IMachine_saveSettings(machine);
            service.ISession_unlockMachine(session);
            return true;
        }

        /// <summary>
        /// Asks VirtualBox to end the machine's process, then retries the lock every 500 ms with no
        /// upper limit. The lock succeeds only once the machine is free, so the method returns only
        /// after that and releases the lock at once.
        /// </summary>
        public void CloseVM(string name)
        {
            log.Debug("VirtualBoxSDK: CloseVM");
            WaitOnFinishedInitialisation();
            string machine = service.IVirtualBox_findMachine(virtualBox, name);
            service.IMachine_launchVMProcess(machine, session, "emergencystop", string.Empty);

            bool locked = false;
            while (!locked)
            {
                try
                {
                    service.IMachine_lockMachine(machine, session, "VM");
                    locked = true;
                }
                catch (VirtualBoxException)
                {
                    Thread.Sleep(500);
                }
            }
            service.ISession_unlockMachine(session);
        }

        public void DiscardSavedState(string name)
        {
            log.Debug("VirtualBoxSDK: DiscardSavedState");
            WaitOnFinishedInitialisation();
            string machine = service.IVirtualBox_findMachine(virtualBox, name);
            // Acts only when the state is exactly Saved; in every other state nothing is locked or
            // changed.
            if (service.IMachine_getState(machine).Equals("Saved"))
            {
                service.IMachine_lockMachine(machine, session, "VM");
                string console = service.ISession_getConsole(session);
                machine = service.IConsole_getMachine(console);
                service.IMachine_discardSavedState(machine);
                service.ISession_unlockMachine(session);
            }
        }

        /// <summary>
        /// Works like RestoreSnapshot, except for the first lock. When that lock fails, the
        /// machine's process is ended, and after a one second pause the lock is tried once more; a
        /// second failure propagates. A missing snapshot name returns after unlocking.
        /// </summary>
        public void DeleteSnapshot(string name, string snapshot)
        {
            log.Debug("VirtualBoxSDK: DeleteSnapshot");
            WaitOnFinishedInitialisation();
            string machine = service.IVirtualBox_findMachine(virtualBox, name);

            try
            {
                service.IMachine_lockMachine(machine, session, "VM");
            }
            catch(VirtualBoxException)
            {
                service.IMachine_launchVMProcess(machine, session, "emergencystop", string.Empty);
                Thread.Sleep(1000);
                service.IMachine_lockMachine(machine, session, "VM");
            }

            string console = service.ISession_getConsole(session);
            machine = service.IConsole_getMachine(console);

            string state = service.IMachine_getState(machine);
            if (state == "Running" || state == "FirstOnline")
            {
                string progress = service.IConsole_powerDown(console);
                WaitOnCompletion(progress);

                service.IMachine_lockMachine(machine, session, "VM");
            }

            string snap = service.IMachine_findSnapshot(machine, snapshot);
            if (string.IsNullOrEmpty(snap))
            {
                service.ISession_unlockMachine(session);
                return;
            }

            // deleteSnapshot is given the snapshot's id rather than the reference that
            // findSnapshot returned.
            string id = service.ISnapshot_getId(snap);

            string removeSnapshot = service.IMachine_deleteSnapshot(machine, id);
            WaitOnCompletion(removeSnapshot);
            service.ISession_unlockMachine(session);
        }

        /// <summary>
        /// Launches the machine in a window or headless and waits for the launch progress. The
        /// launch attaches the shared session to the machine, which the console-based methods such
        /// as WaitForDesktopAvailable, CreateNewGuestSession, SetResolution and
        /// StopVMAndWaitForReadyState rely on.
        /// </summary>
        public void StartVMAndWaitForReadyState(string name, bool showUI)
        {
            log.Debug("VirtualBoxSDK: StartVM");
            WaitOnFinishedInitialisation();
            string machine = service.IVirtualBox_findMachine(virtualBox, name);
            string progress = service.IMachine_launchVMProcess(machine, session, showUI ? "gui" : "headless", string.Empty);
            WaitOnCompletion(progress);
        }

        /// <summary>
        /// Polls the guest additions status through the session's console every 500 ms, with no
        /// time limit, until it reports true; it needs the session attached by
        /// StartVMAndWaitForReadyState.
        /// </summary>
        public void WaitForDesktopAvailable()
        {
            log.Debug("VirtualBoxSDK: WaitForDesktopAvailable");
            WaitOnFinishedInitialisation();
            string console = service.ISession_getConsole(session);
            string guest = service.IConsole_getGuest(console);
            while (!service.IGuest_getAdditionsStatus(guest, 3))
                Thread.Sleep(500);
        }

        /// <summary>
        /// Opens a guest session with fixed credentials and waits on it before returning the
        /// reference that StartProcess expects.
        /// </summary>
        public string CreateNewGuestSession()
        {
            log.Debug("VirtualBoxSDK: CreateNewGuestSession");
            WaitOnFinishedInitialisation();
            string console = service.ISession_getConsole(session);
            string guest = service.IConsole_getGuest(console);
            string guestSession = service.IGuest_createSession(guest, "IEUser", "Passw0rd!");
            service.IGuestSession_waitFor(guestSession);
            return guestSession;
        }

        /// <summary>
        /// Starts a program in the guest, waits on it and reads from it. Unlike most methods it
        /// does not wait for start-up first, so the guest session must already exist.
        /// </summary>
        public void StartProcess(string guestSession, string filename, string arguments)
        {
            string process = service.IGuestSession_processCreate(guestSession, filename, arguments);
            service.IProcess_waitFor(process);
            service.IProcess_read(process);
        }

        /// <summary>
        /// Creates and registers a new machine whose settings file RalmeNexVM.vbox sits in path,
        /// with 3072 MB memory, bidirectional clipboard, no audio, and the GUI menu and status bars
        /// hidden. Settings are saved before registerMachine.
        /// </summary>
        public void CreateNewVirtualMachine(string name, string path)
        {
            log.Debug("VirtualBoxSDK: CreateNewVirtualMachine");
            WaitOnFinishedInitialisation();
            string machine = service.IVirtualBox_createMachine(virtualBox, name, Path.Combine(path, "RalmeNexVM.vbox"));
            service.IMachine_setMemorySize(machine, "3072");
            service.IMachine_setClipboardMode(machine, "Bidirectional");

            string audio = service.IMachine_getAudioAdapter(machine);
            service.IAudioAdapter_setEnabled(audio, false);
            service.IMachine_setExtraData(machine, "GUI/LastNormalWindowPosition", "0,0,1024,768");
            service.IMachine_setExtraData(machine, "GUI/MenuBar/Enabled", "false");
            service.IMachine_setExtraData(machine, "GUI/StatusBar/Enabled", "false");

            // Adapter slot 1, the second one, is enabled and set to attachment type 2, the bridged
            // mode named in the inline note.
            string network = service.IMachine_getNetworkAdapter(machine, 1);
            service.INetworkAdapter_setEnabled(network, true);
            service.INetworkAdapter_setAttachmentType(network, "2" /*Bridged*/);

            string host = service.IVirtualBox_getHost(virtualBox);
            string[] interfaces = service.IHost_getNetworkInterfaces(host);
            foreach (string hni in interfaces) //were avaiable network interfaces are looked for the first that is up and set as bridged in the virtual machine
            {
                // When no host interface reports Up, the loop ends without setting a bridged
                // interface.
                if (service.IHostNetworkInterface_getStatus(hni).Equals("Up"))
                {
                    string name2 = service.IHostNetworkInterface_getName(hni);
                    service.INetworkAdapter_setBridgedInterface(network, name2);
                    break;
                }
            }
            service.IMachine_saveSettings(machine);
            service.IVirtualBox_registerMachine(virtualBox, machine);
        }

        /// <summary>
        /// Here, machine is a machine name. Adds a controller named Windows10, creates RalmeNex.vdi
        /// in path and waits for its base storage, then attaches it on port 0 and the ISO as a DVD
        /// on port 1. RemoveDVD later unmounts that same controller and port.
        /// </summary>
        public void AddHarddiskAndDVD(string machine, string path, string isoFile)
        {
            log.Debug("VirtualBoxSDK: AddHarddiskAndDVD");
            WaitOnFinishedInitialisation();
            string machine2 = service.IVirtualBox_findMachine(virtualBox, machine);
            service.IMachine_lockMachine(machine2, session, "VM");

            string machine3 = service.ISession_getMachine(session);
            service.IMachine_addStorageController(machine3, "Windows10");
            string hardDisk = service.IVirtualBox_createMedium(virtualBox, "VDI", Path.Combine(path, "RalmeNex.vdi"), false);
            string progress = service.IMedium_createBaseStorage(hardDisk);
            WaitOnCompletion(progress);
            service.IMachine_attachDevice(machine3, "Windows10", false, hardDisk, "0");

            string dvd = service.IVirtualBox_openMedium(virtualBox, isoFile);
            service.IMachine_attachDevice(machine3, "Windows10", true, dvd, "1");

            service.IMachine_saveSettings(machine3);
            service.ISession_unlockMachine(session);
        }

        /// <summary>
        /// Optionally removes every shared folder of the machine, then adds one with the given name
        /// and host path. Settings are saved after the removals and again after the addition, all
        /// under one lock.
        /// </summary>
        public void AddSharedFolderToMachine(string machine, string path, bool removeOld, string name)
        {
            log.Debug("VirtualBoxSDK: AddSharedFolder");
            WaitOnFinishedInitialisation();
            string machine2 = service.IVirtualBox_findMachine(virtualBox, machine);
            service.IMachine_lockMachine(machine2, session, "VM");
            string machine3 = service.ISession_getMachine(session);
            if (removeOld)
            {
                string[] folders = service.IMachine_getSharedFolders(machine3);

                foreach (string folder in folders)
                {
                    service.IMachine_removeSharedFolder(machine3, folder);
                }
            }
            service.IMachine_saveSettings(machine3);
            service.IMachine_createSharedFolder(machine3, name, path, false, true);
            service.IMachine_saveSettings(machine3);
            service.ISession_unlockMachine(session);
        }

        /// <summary>
        /// Powers down the machine the shared session is attached to and waits, but only when its
        /// state is Running; a VirtualBoxException is swallowed.
        /// </summary>
        public void StopVMAndWaitForReadyState()
        {
            log.Debug("VirtualBoxSDK: StopVMAndWaitForReadyState");
            try
            {
                WaitOnFinishedInitialisation();
                string console = service.ISession_getConsole(session);
                string machine = service.IConsole_getMachine(console);

                string state = service.IMachine_getState(machine);
                if (state != "Running")
                    return;

                string progress = service.IConsole_powerDown(console);
                WaitOnCompletion(progress);
            }
            catch(VirtualBoxException)
            {
            }
        }

        /// <summary>
        /// Ends the machine's process without waiting for it to stop; every exception is swallowed.
        /// </summary>
        public void KillVirtualMachine(string name)
        {
            log.Debug("VirtualBoxSDK: KillVirtualMachine");
            try
            {
                WaitOnFinishedInitialisation();
                string machine = service.IVirtualBox_findMachine(virtualBox, name);
                service.IMachine_launchVMProcess(machine, session, "emergencystop", string.Empty);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends a video mode hint for the first screen with the given width and height, through
        /// the display of the session's console.
        /// </summary>
        public void SetResolution(int width, int height)
        {
            log.Debug("VirtualBoxSDK: SetResolution");
            WaitOnFinishedInitialisation();
            string console = service.ISession_getConsole(session);
            string display = service.IConsole_getDisplay(console);
            service.IDisplay_setVideoModeHint(display, 0, true, false, 0, 0, width, height, 0);
        }

        /// <summary>
        /// Uses the machine of the shared session, which must be attached to the target machine,
        /// and unmounts port 1 of the Windows10 controller, where AddHarddiskAndDVD put the ISO.
        /// </summary>
        public void RemoveDVD()
        {
            WaitOnFinishedInitialisation();
            string machine = service.ISession_getMachine(session);
            service.IMachine_unmountMedium(machine, "Windows10", "1");
        }

        /// <summary>
        /// Renames the machine, enables bidirectional clipboard and raises memory to at least 1024
        /// (512 becomes 1024, 2048 is kept). It also disables audio and attaches adapter slot 1 to
        /// a host-only interface, creating and configuring one when the host has none. Returns the
        /// location of the first hard disk attachment, or an empty string.
        /// </summary>
        public string ChangeSettings(string machine, string vmname)
        {
            log.Debug("VirtualBoxSDK: ChangeSettings");
            WaitOnFinishedInitialisation();
            string machine2 = service.IVirtualBox_findMachine(virtualBox, machine);
            service.IMachine_lockMachine(machine2, session, "VM");
            string machine3 = service.ISession_getMachine(session);
            service.IMachine_setName(machine3, vmname);
            service.IMachine_setClipboardMode(machine3, "Bidirectional");
            if (service.IMachine_getMemorySize(machine3) < 1024)
            {
                service.IMachine_setMemorySize(machine3, "1024");
            }

           
            string audio = service.IMachine_getAudioAdapter(machine3);
            service.IAudioAdapter_setEnabled(audio, false);

            string host = service.IVirtualBox_getHost(virtualBox);
            string[] hostOnly = service.IHost_findHostNetworkInterfacesOfType(host, "HostOnly");
            string nameNetwork= string.Empty;
            // With no host-only interface, one is created through VBoxManage and the lookup is
            // repeated; if it is still empty, a VirtualBoxException is thrown.
            if (hostOnly.Length == 0)
            {
                RunManagementCommand("hostonlyif create");
               
                hostOnly = service.IHost_findHostNetworkInterfacesOfType(host, "HostOnly");
                if (hostOnly.Length == 0)
                {
                    throw new VirtualBoxException(Resources.Texte.Could_Not_Create_Host_Only);
                }

                nameNetwork = service.IHostNetworkInterface_getName(hostOnly[0]);
                // The interface name is wrapped in quotes with inner quotes escaped, so a name
                // with spaces reaches VBoxManage as one argument.
                string quotedNetwork = "\"" + (nameNetwork ?? string.Empty).Replace("\"", "\\\"") + "\"";

                // The interface gets a fixed /24 address and a DHCP server on the same network;
                // add creates the server and modify applies the same values, so the settings hold
                // whether or not add succeeded.
                RunManagementCommand("hostonlyif ipconfig " + quotedNetwork + " --ip 192.168.56.1 --netmask 255.255.255.0");
                RunManagementCommand("dhcpserver add --ifname " + quotedNetwork + " --ip 192.168.56.100 --netmask 255.255.255.0 --lowerip 192.168.56.101 --upperip 192.168.56.254 --enable");
                RunManagementCommand("dhcpserver modify --ifname " + quotedNetwork + " --ip 192.168.56.100 --netmask 255.255.255.0 --lowerip 192.168.56.101 --upperip 192.168.56.254 --enable");
            }

            // The first host-only interface is used, whether it existed before or was just
            // created.
            nameNetwork = service.IHostNetworkInterface_getName(hostOnly[0]);
            string network = service.IMachine_getNetworkAdapter(machine3, 1);
            service.INetworkAdapter_setEnabled(network, true);
            service.INetworkAdapter_setAttachmentType(network, "HostOnly");
            service.INetworkAdapter_setHostOnlyInterface(network, nameNetwork);

            service.IMachine_saveSettings(machine3);
            service.IMachine_setExtraData(machine3, "GUI/LastNormalWindowPosition", "0,0,1024,768");
            service.IMachine_setExtraData(machine3, "GUI/MenuBar/Enabled", "false");
            service.IMachine_setExtraData(machine3, "GUI/StatusBar/Enabled", "false");


            // Only the first attachment of type HardDisk is considered.
            string harddisk = string.Empty;
            Attachment[] attachements = service.IMachine_getMediumAttachments(machine3);
            foreach (Attachment attachment in attachements)
            {
                if (attachment.Type == "HardDisk")
                {
                    string medium = attachment.Medium;
                    harddisk = service.IMedium_getLocation(medium);
                    break;
                }
            }
            service.ISession_unlockMachine(session);
            return harddisk;
        }

        /// <summary>
        /// Runs VBoxManage with the given arguments and blocks until it exits.
        /// </summary>
        private void RunManagementCommand(string command)
        {
            Process process = new Process()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = manageExecutable,
                    Arguments = command,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                }
            };
            process.Start();
            process.WaitForExit();
        }

        /// <summary>
        /// Finds the location of the first hard disk attachment under a lock, then lists the files
        /// in the parent of that disk's folder. It returns the first file ending in .vmdk
        /// (case-sensitive) and otherwise falls back to the attachment location. For example, a
        /// disk at /vms/A/a.vdi makes it search /vms and return /vms/b.vmdk if that file exists.
        /// </summary>
        public string GetHarddiskPath(string name, bool getMainDisk = true)
        {
            WaitOnFinishedInitialisation();
            string machine = service.IVirtualBox_findMachine(virtualBox, name);
            service.IMachine_lockMachine(machine, session, "VM");

            machine = service.ISession_getMachine(session);
            string harddiskPath = string.Empty;
            Attachment[] attachements = service.IMachine_getMediumAttachments(machine);
            foreach (Attachment attachment in attachements)
            {
                if (attachment.Type == "HardDisk")
                {
                    string medium = attachment.Medium;
                    harddiskPath = service.IMedium_getLocation(medium);
                    break;
                }
            }
            service.ISession_unlockMachine(session);

            // Directory.GetParent of the disk's folder moves one level up, so the search is in the
            // folder above the one holding the disk.
            string[] harddiskPathes = Directory.GetFiles(Directory.GetParent(Path.GetDirectoryName(harddiskPath)).FullName);
            foreach (string p in harddiskPathes)
            {
                if (p.EndsWith(".vmdk"))
                {
                    harddiskPath = p;
                    break;
                }
            }

            return harddiskPath;
        }

        /// <summary>
        /// Unregisters the machine, detaching everything and getting back its hard disks, then
        /// deletes the configuration together with those disks and waits.
        /// </summary>
        public void DeleteVM(string name)
        {
            WaitOnFinishedInitialisation();
            string machine = service.IVirtualBox_findMachine(virtualBox, name);
            string[] hardDisks = service.IMachine_unregister(machine, "DetachAllReturnHardDisksOnly");
            string progress = service.IMachine_deleteConfig(machine, hardDisks);
            WaitOnCompletion(progress);
        }

        /// <summary>
        /// Polls a progress reference once a second until it completes or is cancelled, and raises
        /// OnProgressChanged each round. Whenever CancelCurrentProgress is set, a cancel is sent
        /// first. Returns true when the progress ended cancelled.
        /// </summary>
        private bool WaitOnCompletion(string progress)
        {
            ProcessRunning = true;
            bool isCompleted = false;
            bool isCancelled = false;

            while (!isCompleted)
            {
                try
                {
                    // The flag is cleared right after the cancel is sent, so the request goes out
                    // once; the cancelled state is then read back on this same pass.
                    if (CancelCurrentProgress)
                    {
                        service.IProgress_cancel(progress);
                        CancelCurrentProgress = false;
                    }

                    isCompleted = service.IProgress_getCompleted(progress);
                    isCancelled = service.IProgress_getCanceled(progress);
                    if (isCancelled)
                        break;

                    int percentage = Convert.ToInt32(service.IProgress_getPercent(progress));
                    OnProgressChanged?.Invoke(null, new ProgressChangedEventArgs(percentage, null));
                }
                catch (Exception)
                {
                    // Errors after a cancel are treated as the end of the operation; any other
                    // error clears ProcessRunning and propagates.
                    if (isCancelled)
                        break;
                    ProcessRunning = false;
                    throw;
                }
                finally
                {
                    // The pause also runs when the loop breaks on a cancel, since isCompleted is
                    // still false then.
                    if (!isCompleted)
                        Thread.Sleep(1000);
                }
            }
            ProcessRunning = false;

            return isCancelled;
        }

        /// <summary>
        /// Sets the default folder VirtualBox uses for new machines.
        /// </summary>
        public void ChangeMachinesPath(string path)
        {
            WaitOnFinishedInitialisation();
            string properties = service.IVirtualBox_getSystemProperties(virtualBox);
            service.ISystemProperties_setDefaultMachineFolder(properties, path);
        }

        /// <summary>
        /// Stores the version as machine extra data under the BEA/LastUpdate key, which
        /// GetLastUpdateVersion reads back.
        /// </summary>
        public void SetLastUpdateVersion(string machine, Version version)
        {
            log.Debug("VirtualBoxSDK: SetLastUpdateVersion");
            WaitOnFinishedInitialisation();
            string machine2 = service.IVirtualBox_findMachine(virtualBox, machine);
            service.IMachine_lockMachine(machine2, session, "VM");
            string console = service.ISession_getConsole(session);
            machine2 = service.IConsole_getMachine(console);
            service.IMachine_setExtraData(machine2, "BEA/LastUpdate", version.ToString());
            service.ISession_unlockMachine(session);
        }

        public Version GetLastUpdateVersion(string machine)
        {
            log.Debug("VirtualBoxSDK: GetLastUpdateVersion");
            WaitOnFinishedInitialisation();
            string machine2 = service.IVirtualBox_findMachine(virtualBox, machine);
            string version = service.IMachine_getExtraData(machine2, "BEA/LastUpdate");
            if (string.IsNullOrEmpty(version))
            {
                return new Version(0, 0, 0, 0);
            }
            return new Version(version);
        }

        /// <summary>
        /// Reads the guest property IP entries for interface indexes 0 to 9 and returns the first
        /// one beginning with 192.168 or 127.; for example, if index 0 is in neither range and
        /// index 1 is, index 1's address is returned. Returns an empty string when none matches.
        /// </summary>
        public string GetIP(string machine)
        {
            log.Debug("VirtualBoxSDK: GetIP");
            WaitOnFinishedInitialisation();
            string machine2 = service.IVirtualBox_findMachine(virtualBox, machine);
            for (int i = 0; i < 10; i++)
            {
                string reply = service.IMachine_getGuestPropertyValue(machine2, "/VirtualBox/GuestInfo/Net/" + i + "/V4/IP");
                if (reply.StartsWith("192.168") || reply.StartsWith("127."))
                    return reply;
            }
            return string.Empty;
        }

        private static Platform RunningPlatform()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Unix:
                    // Well, there are chances MacOSX is reported as Unix instead of MacOSX.
                    // Instead of platform check, we'll do a feature checks (Mac specific root folders)
                    if (Directory.Exists("/Applications") && Directory.Exists("/System") && Directory.Exists("/Users") && Directory.Exists("/Volumes"))
                        return Platform.Mac;
                    return Platform.Linux;

                case PlatformID.MacOSX:
                    return Platform.Mac;

                // Anything other than Unix or MacOSX is treated as Windows.
                default:
                    return Platform.Windows;
            }
        }
    }
}
