using RalmeNex.Constants;
using RalmeNex.Shared.Helper;
using RalmeNex.VirtualBox;
using log4net;
using log4net.Config;
using LomaCons.InstallKey.ClientSide;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using Titanium.Web.Proxy;
using Titanium.Web.Proxy.Models;
using static System.Environment;

namespace RalmeNex.InstallerHelper
{
    public class InstallerHelper
    {
        private ILog log;
        private readonly FileAccess fileAccess;
        private readonly DirectoryAccess directoryAccess;
        private readonly AssemblyInstallerHelper assemblyInstaller;
        private readonly ProcessHelper processHelper;
        private readonly WebAccess webAccess;
        private string RalmeNexSettingsFolder;

        public string License { get; set; }

        public InstallerHelper(FileAccess fileAccess, DirectoryAccess directoryAccess, AssemblyInstallerHelper assemblyInstaller, WebAccess webAccess, ProcessHelper processHelper)
        {
            XmlConfigurator.Configure();
            log = LogManager.GetLogger(typeof(InstallerHelper));
            log.Debug("InstallerHelper Started");
            this.fileAccess = fileAccess;
            this.directoryAccess = directoryAccess;
            this.assemblyInstaller = assemblyInstaller;
            this.webAccess = webAccess;
            this.processHelper = processHelper;
            RalmeNexSettingsFolder = Environment.GetFolderPath(SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + Constant.SettingsFolderName;
        }

        public void Install() {

            log.Debug("Install()");
            try  
            {
                CreateDirectoryAndSetAccessRights(RalmeNexSettingsFolder);
                CreateLicenseFileFolder();
                SetLicenseKey();

                InstallVirtualBox();
                InstallAppleSupportFiles();
                AddFirewallExceptions();

                DisableIEFirstRun();
                AddCompareCertificate();
            }
            catch (Exception ex)
            {
                log.Debug("Exception", ex);
            }
        }

        public void Uninstall()
        {
            DeleteLicenseFile(RalmeNexSettingsFolder);
            DeleteFileInSettingsPath(Constant.HistoryFilename);
            RemoveFirewallExceptions();

            //1. SEND UNREGISTER
            SendUnregisterToServer();

            //we don't use virtual box anymore
            if (PlatformHelper.IsWindows10())
                return;

            //2. DELETE VM
            VirtualBoxSDK virtualBoxSDKWrapper = new VirtualBoxSDK();
            if (virtualBoxSDKWrapper.IsVMAvailable("RalmeNexVM"))
                virtualBoxSDKWrapper.DeleteVM("RalmeNexVM");
            virtualBoxSDKWrapper.Logoff();
        }

        private void AddCompareCertificate()
        {
            ProxyServer server = new ProxyServer(true, false, false)
            {
                CertificateManager =
                {
                    RootCertificateIssuerName = "Sample Vendor UG",
                    RootCertificateName = "Sample Vendor Proxy"
                }
            };

            if (server.CertificateManager.LoadRootCertificate() == null)
            {
                // if not, we create one
                server.CertificateManager.CreateRootCertificate(true);

                // we trust the certificate
                server.CertificateManager.TrustRootCertificate(true);
            }
        }

        public void DisableIEFirstRun()
        {
            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            RegistryKey key = hklm.OpenSubKey(@"Software\Policies\Microsoft\Internet Explorer\Main", true);
            if (key == null)
            {
                key = hklm.CreateSubKey(@"Software\Policies\Microsoft\Internet Explorer\Main", true);
            }

            key.SetValue("DisableFirstRunCustomize", 1);
        }

        public void InstallVirtualBox()
        {
            log.Debug("InstallVirtualBox");
            // nothing to do here for Windows 10 >=
            if (PlatformHelper.IsWindows10())
                return;         

            var install = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            install = Path.Combine(install, "VirtualBox.exe");
            Process setup = new Process();
            setup.StartInfo.FileName = install;
            setup.StartInfo.Arguments = "--silent";
            setup.StartInfo.CreateNoWindow = true;
            setup.StartInfo.RedirectStandardOutput = true;
            setup.StartInfo.UseShellExecute = false;
            setup.Start();
            setup.WaitForExit();
            log.Debug("Setup returned with " + setup.ExitCode);

            const string FILE_NAME = "VBoxManage.exe";

            // find installation folder path here...
            string filePath = System.IO.Path.Combine(Environment.GetFolderPath(SpecialFolder.ProgramFiles), "Oracle\\VirtualBox\\" + FILE_NAME);
            if (!File.Exists(filePath))
            {
                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey("Software\\Oracle\\VirtualBox"))
                {
                    if (subKey != null)
                    {
                        var str = Convert.ToString( subKey.GetValue("InstallDir") );
                        System.IO.Path.Combine(str, "VBoxManage.exe");
                    }
                }
            }

            var CommonDesktopDirectory = Environment.GetFolderPath(SpecialFolder.CommonDesktopDirectory);
            if (File.Exists(Path.Combine(CommonDesktopDirectory, "Oracle VM VirtualBox.lnk")))
                File.Delete(Path.Combine(CommonDesktopDirectory, "Oracle VM VirtualBox.lnk"));

            Process dism = new Process()
            {
                StartInfo =
                 {
                    FileName = "dism.exe",
                   Arguments = "/Online /Disable-Feature:Microsoft-Hyper-V-All /NoRestart",
                   CreateNoWindow = true,
                   RedirectStandardOutput = true,
                   UseShellExecute = false
                 }
            };

            dism.Start();
            dism.WaitForExit();                        
            log.Debug("Finished VirtualBox Installation");
        }

        private void AddFirewallExceptions()
        {
            var AssemblyLocation = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            AddFirewallException("java.exe", Path.Combine(AssemblyLocation, "Selenium", "jre", "bin", "java.exe"));
            AddFirewallException("RalmeNex.exe", Path.Combine(AssemblyLocation, "RalmeNex.exe"));
        }

        private void AddFirewallException(string name, string path)
        {
            Process netsh = new Process();
            netsh.StartInfo.FileName = "netsh";
            netsh.StartInfo.Arguments = @"firewall add allowedprogram """ + path + @""" " + name + " ENABLE";
            netsh.StartInfo.CreateNoWindow = false;
            netsh.StartInfo.UseShellExecute = false;
            netsh.StartInfo.RedirectStandardOutput = true;
            netsh.Start();
            netsh.WaitForExit();
        }

        private void RemoveFirewallExceptions()
        {
            var AssemblyLocation = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            RemoveFirewallException(Path.Combine( new string[] { AssemblyLocation, "Selenium", "jre", "bin", "java.exe" } ));

            RemoveFirewallException(Path.Combine(AssemblyLocation, "Sync", "node.exe"));
            RemoveFirewallException(Path.Combine(AssemblyLocation, "RalmeNex.exe"));
            RemoveFirewallException(Path.Combine(AssemblyLocation, "wyUpdate.exe"));
        }

        private void RemoveFirewallException(string path)
        {
            Process netsh = new Process()
            {
                StartInfo =
                {
                    FileName="netsh",
                    Arguments = @"firewall delete allowedprogram """ + path + @"""",
                    CreateNoWindow = false,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };
            netsh.Start();
            netsh.WaitForExit();
        }

        public void InstallAppleSupportFiles()
        {
            log.Debug("Install Apple Support");
            Process setup = new Process();
            setup.StartInfo.FileName = "msiexec";
            setup.StartInfo.Arguments = "/i AppleApplicationSupport.msi /passive /qb";
                       
            setup.StartInfo.CreateNoWindow = true;
            setup.StartInfo.RedirectStandardOutput = true;
            setup.StartInfo.UseShellExecute = false;
            setup.Start();

            setup.WaitForExit();
            log.Debug("Setup returned with " + setup.ExitCode);
        }

        private void CreateLicenseFileFolder()
        {
            log.Debug("CreateLicenseFileFolder()");

            string licenseKeyFile = Environment.GetFolderPath(SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + Constant.SettingsFolderName;
            string currentLicenseKeyFilePath = Environment.GetFolderPath(SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + Constant.SettingsFolderName + Path.DirectorySeparatorChar + Constant.LicenseKeyFilename;

            // create configfolder if not exists
            if (!directoryAccess.Exists(licenseKeyFile))
            {
                directoryAccess.CreateDirectory(licenseKeyFile);
            }

            DirectorySecurity directoryInfo = directoryAccess.GetAccessControl(licenseKeyFile);
            SecurityIdentifier securityIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            // Ensure that everyone have full access to the config folder, needed for user to modify this folder, when running as system examplary on 10 and Server 2016
            directoryInfo.AddAccessRule(new FileSystemAccessRule(
                securityIdentifier,
                (
                    FileSystemRights.ReadData |
                    FileSystemRights.WriteData |
                    FileSystemRights.AppendData |
                    FileSystemRights.ReadExtendedAttributes |
                    FileSystemRights.WriteExtendedAttributes |
                    FileSystemRights.ExecuteFile |
                    FileSystemRights.ReadAttributes |
                    FileSystemRights.WriteAttributes |
                    FileSystemRights.Delete |
                    FileSystemRights.ReadPermissions |
                    FileSystemRights.Synchronize), 
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, 
                PropagationFlags.None, AccessControlType.Allow));

            try
            {
                directoryAccess.SetAccessControl(licenseKeyFile, directoryInfo);
            }
            catch (UnauthorizedAccessException)
            {
                // Not our folder we are running as user
            }

            // Only move licensecode to settingsfolder if it does not exist.
            if (fileAccess.Exists(currentLicenseKeyFilePath))
            {
                if (!fileAccess.Exists(licenseKeyFile + Path.DirectorySeparatorChar + Constant.LicenseKeyFilename))
                {
                    fileAccess.Move(currentLicenseKeyFilePath, licenseKeyFile + Path.DirectorySeparatorChar + Constant.LicenseKeyFilename);

                    FileSecurity fileSecurity = fileAccess.GetAccessControl(licenseKeyFile + Path.DirectorySeparatorChar + Constant.LicenseKeyFilename);

                    fileSecurity.AddAccessRule(new FileSystemAccessRule(
                        securityIdentifier,
                        FileSystemRights.ReadData |
                        FileSystemRights.WriteData |
                        FileSystemRights.AppendData |
                        FileSystemRights.ReadExtendedAttributes |
                        FileSystemRights.WriteExtendedAttributes |
                        FileSystemRights.ExecuteFile |
                        FileSystemRights.ReadAttributes |
                        FileSystemRights.WriteAttributes |
                        FileSystemRights.Delete |
                        FileSystemRights.ReadPermissions |
                        FileSystemRights.Synchronize, AccessControlType.Allow));

                    fileAccess.SetAccessControl(licenseKeyFile + Path.DirectorySeparatorChar + Constant.LicenseKeyFilename, fileSecurity);
                }
            }
        }

        private void SetLicenseKey()
        {
            log.Debug("SetLicenseKey - License given: " + !String.IsNullOrEmpty(License));

            if (String.IsNullOrEmpty(License))
                return;


            var SettingsFolder = Environment.GetFolderPath(SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + Constant.SettingsFolderName;
            if (!directoryAccess.Exists(SettingsFolder))
            {
                directoryAccess.CreateDirectory(SettingsFolder);
            }

            SettingsFolder = Environment.GetFolderPath(SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + Constant.SettingsFolderName;
            if (!directoryAccess.Exists(SettingsFolder))
            {
                directoryAccess.CreateDirectory(SettingsFolder);
            }

            IWebProxy webProxy = WebRequest.DefaultWebProxy;
            if (webProxy != null)
            {
                webProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            }

            // Check License and save installkey.xml to licensekeypath
            try
            {
                var licenseKey = new ClientLicense();
                string serverResponse = String.Empty;
                if (!licenseKey.ValidateAgainstServer(License, webProxy, out serverResponse))
                {
                    log.Debug("Licence invalid, Server response: " + serverResponse);
                }
            }
            catch (WebException web)
            {
                log.Debug("License validation exception ", web);
            }
        }

        private void DeleteLicenseFile(String SettingsFolder)
        {
            string licenseKeyFile = Environment.GetFolderPath(SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + Constant.SettingsFolderName + Path.DirectorySeparatorChar + Constant.LicenseKeyFilename;
            if (fileAccess.Exists(licenseKeyFile))
                fileAccess.Delete(licenseKeyFile);

            licenseKeyFile = SettingsFolder + Path.DirectorySeparatorChar + Constant.LicenseKeyFilename;
            if (fileAccess.Exists(licenseKeyFile))
                fileAccess.Delete(licenseKeyFile);

        }

        private void DeleteFileInSettingsPath(String filename)
        {
            string fullFilename = Environment.GetFolderPath(SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + Constant.SettingsFolderName + Path.DirectorySeparatorChar;
            if (fileAccess.Exists(fullFilename + filename))
                fileAccess.Delete(fullFilename + filename);
        }

        private void SendUnregisterToServer()
        {
            try
            {
                String GUID = Convert.ToString(Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography").GetValue("MachineGuid"));
                webAccess.DownloadString("https://www.ralmenex.example/Generator/Try/Uninstall?mg=" + GUID);
            }
            catch (Exception)
            {
            }
        }

        private void CreateDirectoryAndSetAccessRights(string RalmeNexSettingsFolder)
        {
            directoryAccess.CreateDirectory(RalmeNexSettingsFolder);

            DirectorySecurity directoryInfo = directoryAccess.GetAccessControl(RalmeNexSettingsFolder);
            SecurityIdentifier securityIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            FileSystemAccessRule rule = new FileSystemAccessRule(securityIdentifier, FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
             
            rule = new FileSystemAccessRule(securityIdentifier, FileSystemRights.FullControl, AccessControlType.Allow);
            directoryInfo.AddAccessRule(rule);

            directoryAccess.SetAccessControl(RalmeNexSettingsFolder, directoryInfo);
        }
        
    }
}
