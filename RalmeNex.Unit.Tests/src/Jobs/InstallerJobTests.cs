using System;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;

namespace RalmeNex.Unit.Tests.Jobs
{
    /// <summary>
    /// Job: the setup helper RalmeNex.InstallerHelper.exe run as a user runs it, with its own data
    /// folder (LocalApplicationData) and VirtualBox stand-in home; the outcome is read from its log.
    /// </summary>
    [TestFixture]
    public class InstallerJobTests
    {
        private static string Run(string dataHome, string fileName, string arguments, out int exitCode)
        {
            var info = new ProcessStartInfo(fileName, arguments) { WorkingDirectory = ProgramHelper.ProgramFolder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            info.EnvironmentVariables["XDG_DATA_HOME"] = dataHome;
            info.EnvironmentVariables["VBOX_STANDIN_HOME"] = Path.Combine(dataHome, "VirtualBox");
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(120000))
                    process.Kill();
                exitCode = process.ExitCode;
                return output + error.Result;
            }
        }

        private static string Installer(string dataHome, string arguments, out int exitCode)
        {
            Run(dataHome, "mono", "RalmeNex.InstallerHelper.exe " + arguments, out exitCode);
            return File.ReadAllText(Path.Combine(dataHome, "RalmeNex", "Logfiles", "InstallerHelper.log"));
        }

        private static string NewDataHome()
        {
            return Path.Combine(Path.GetTempPath(), "ralmenex-job-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Install runs its steps in one try/catch: the first step creates the settings folder, then
        /// its access rights (not supported by Mono) end the install, logged; a given key is never taken.
        /// </summary>
        [Test]
        public void Install_WithKey_CreatesTheSettingsFolder_LogsTheAccessRightsFailure_AcceptsNoKey()
        {
            string dataHome = NewDataHome();
            int exitCode;
            string log = Installer(dataHome, "-license SOMEKEY", out exitCode);

            Assert.AreEqual(0, exitCode, log);
            Assert.IsTrue(Directory.Exists(Path.Combine(dataHome, "RalmeNex")));
            StringAssert.Contains("Install()", log);
            StringAssert.Contains("PlatformNotSupportedException", log);
            StringAssert.DoesNotContain("SetLicenseKey", log);
            StringAssert.DoesNotContain("InstallVirtualBox", log);
            Assert.IsFalse(File.Exists(Path.Combine(dataHome, "RalmeNex", "InstallKey.xml")));
        }

        /// <summary>
        /// Uninstall deletes the licence and history files, then netsh (not on this system) throws,
        /// unhandled: the exception is logged, the exit code is 1 and the VM step is not reached.
        /// </summary>
        [Test]
        public void Uninstall_RemovesLicenceAndHistory_ThenEndsAtTheFirewallRules()
        {
            string dataHome = NewDataHome();
            string folder = Path.Combine(dataHome, "RalmeNex");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "InstallKey.xml"), "<key/>");
            File.WriteAllText(Path.Combine(folder, "History.dat"), "history");
            int exitCode;
            StringAssert.Contains("registered", Run(dataHome, "/usr/lib/virtualbox/VBoxManage", "createvm --name RalmeNexVM --register", out exitCode));

            string log = Installer(dataHome, "-r", out exitCode);

            Assert.AreEqual(1, exitCode, log);
            Assert.IsFalse(File.Exists(Path.Combine(folder, "InstallKey.xml")));
            Assert.IsFalse(File.Exists(Path.Combine(folder, "History.dat")));
            StringAssert.Contains("ERROR", log);
            StringAssert.Contains("netsh", log);
            StringAssert.Contains("\"RalmeNexVM\"", Run(dataHome, "/usr/lib/virtualbox/VBoxManage", "list vms", out exitCode));
        }
    }
}
