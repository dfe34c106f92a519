using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using RalmeNex.Enums;

namespace RalmeNex.Unit.Tests.Jobs
{
    /// <summary>
    /// Job: VM provisioning for the VM browsers (IE downloads, the VM created in VirtualBox, here the
    /// stand-in at /usr/lib/virtualbox), and the VM settings. The agent the program waits for on the
    /// guest is the GridManager, run on this machine, where the stand-in puts its guest.
    /// </summary>
    [TestFixture]
    public class VMJobTests
    {
        private static string VBoxManage(string dataHome, string arguments)
        {
            var info = new ProcessStartInfo("/usr/lib/virtualbox/VBoxManage", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            info.EnvironmentVariables["VBOX_STANDIN_HOME"] = Path.Combine(dataHome, "VirtualBox");
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Test]
        public void Provisioning_DownloadsTheIEs_CreatesTheVMWithItsSnapshot_InTheBackground()
        {
            string dataHome = Path.Combine(Path.GetTempPath(), "ralmenex-job-" + Guid.NewGuid().ToString("N"));
            string folder = dataHome + "-cwd";
            Directory.CreateDirectory(Path.Combine(dataHome, "RalmeNex"));
            Directory.CreateDirectory(folder);
            // The installation image is where the job looks for it before downloading.
            File.WriteAllBytes(Path.Combine(dataHome, "RalmeNex", "Windows10.iso"), new byte[4096]);
            var agent = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(ProgramHelper.ProgramFolder, "RalmeNex.GridManager.exe") + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                using (var site = new LocalSite(new Dictionary<string, string>()))
                {
                    // A package of 1.5 MB that does not compress: the first one takes ~10 s to come.
                    var package = new MemoryStream();
                    var content = new byte[1536 * 1024];
                    new Random(1).NextBytes(content);
                    using (var zip = new ZipArchive(package, ZipArchiveMode.Create, true))
                    using (var entry = zip.CreateEntry("IEDriverServer86.exe").Open())
                        entry.Write(content, 0, content.Length);
                    var catalogue = JObject.Parse(File.ReadAllText(Path.Combine(ProgramHelper.ProgramFolder, "devices_new.json")));
                    foreach (var ie in new[] { "IE8", "IE9", "IE10", "IE11" })
                    {
                        catalogue["configurations"].First(o => (string)o["browser"] == ie)["downloadUrl_linux"] = site.Url + ie + ".zip";
                        site.Files["/" + ie + ".zip"] = package.ToArray();
                    }
                    site.SlowFiles.Add("/IE11.zip");
                    File.WriteAllText(Path.Combine(folder, "devices_new.json"), catalogue.ToString());

                    using (var program = ProgramHelper.Start("", "Enterprise", dataHome: dataHome, workingDirectory: folder))
                    {
                        Assert.IsTrue(program.WaitForProperty("IVMView/Visible", "true"), program.Output);
                        // The status names the step as the program's BrowserStatus spells it.
                        Assert.IsTrue(program.WaitForProperty("IVMView/Status/Text", RalmeNex.Enums.BrowserStatus.Downloading + " Internet Explorer 11"), "downloading");
                        program.Get("Click/IVMView/RunInBackground");
                        Assert.IsTrue(program.WaitForProperty("IBackgroundProcessView/Visible", "true"), "the strip shows the job");
                        Assert.IsTrue(program.WaitForProperty("IVMView/Visible", "false"), "vm hidden");

                        Assert.IsTrue(program.WaitForProperty("IVMView/Status/Text", Resources.Texte.Success, 180), program.Output);
                        Assert.AreEqual(200, program.Status("AssertProperty/IVMView/ProgressBar/Value/100"));
                        Assert.IsTrue(program.WaitForProperty("IBackgroundProcessView/Visible", "false"), "done: the strip is gone");
                        program.Get("Click/INavigationView/Settings");
                        Assert.IsTrue(program.WaitForProperty("ISettingsView/Visible", "true"));
                        Assert.AreEqual(404, program.Status("AssertProperty/IBackgroundProcessView/Visible/true"), "and stays gone");
                    }
                    foreach (var ie in new[] { "IE8", "IE9", "IE10", "IE11" })
                    {
                        Assert.AreEqual(1, site.RequestCount("/" + ie + ".zip"), ie);
                        Assert.IsTrue(File.Exists(Path.Combine(dataHome, "RalmeNex", "browsers", ie, "IEDriverServer86.exe")), ie);
                    }
                }
                string vm = VBoxManage(dataHome, "showvminfo RalmeNexVM");
                StringAssert.Contains("CfgFile=\"" + Path.Combine(dataHome, "RalmeNex", "RalmeNexVM", "RalmeNexVM.vbox") + "\"", vm);
                StringAssert.Contains("SnapshotName=\"Install\"", vm);
                StringAssert.Contains("VMState=\"poweredoff\"", vm);
                StringAssert.Contains("SharedFolderName=\"Shared\" SharedFolderPath=\"" + Path.Combine(dataHome, "RalmeNex", "browsers") + "\"", vm);
                StringAssert.Contains("\"Windows10-1-0\"=\"emptydrive\"", vm, "the installation DVD is taken out");
                Assert.IsFalse(File.Exists(Path.Combine(dataHome, "RalmeNex", "CreatingVM.dat")));
            }
            finally
            {
                if (!agent.HasExited)
                    agent.Kill();
                Directory.Delete(folder, true);
            }
        }

        [Test]
        public void Settings_MoveTheMachineFolder_DeleteTheVM()
        {
            string dataHome = Path.Combine(Path.GetTempPath(), "ralmenex-job-" + Guid.NewGuid().ToString("N"));
            string machines = Path.Combine(dataHome, "machines");
            StringAssert.Contains("registered", VBoxManage(dataHome, "createvm --name RalmeNexVM --register --basefolder \"" + dataHome + "\""));
            using (var program = ProgramHelper.Start("", dataHome: dataHome))
            {
                Assert.IsTrue(program.WaitForProperty("IUpdatesExpiredView/Visible", "true"), program.Output);
                program.Get("Click/IUpdatesExpiredView/BtnNoThanks");
                program.Get("Click/INavigationView/Settings");
                Assert.IsTrue(program.WaitForProperty("ISettingsView/Visible", "true"));

                program.Get("Type/ISettingsView/BrowserBasePath?input=" + Uri.EscapeDataString(machines));
                program.Get("Click/ISettingsView/BtnBrowse");
                // The stand-in's state file, replaced as a whole on each change.
                Func<string> state = () => { try { return File.ReadAllText(Path.Combine(dataHome, "VirtualBox", "state.xml")); } catch (IOException) { return ""; } };
                Assert.IsTrue(program.WaitFor(() => state().Contains("<DefaultMachineFolder>" + machines + "<"), 60), program.Output);

                program.Get("ClearMessageBox");
                program.Get("Click/ISettingsView/BtnDeleteVMs");
                Assert.IsTrue(program.WaitFor(() => program.Status("AssertMessageBox") == 200, 60), program.Output);
                Assert.AreEqual(200, program.Status("AssertProperty/ISettingsView/BtnDeleteVMs/Enabled/true"));
            }
            Assert.IsFalse(VBoxManage(dataHome, "list vms").Contains("\"RalmeNexVM\""));
            Assert.IsFalse(Directory.Exists(Path.Combine(dataHome, "RalmeNexVM")), "its files are deleted");
        }

        [Test]
        public void VMBrowser_WithoutTheVM_EndsWithAnErrorStatus()
        {
            // The stand-in holds no machine for this new data folder.
            using (var program = ProgramHelper.Start("-start -url:http://127.0.0.1:9/ -browser:ie11", "Enterprise"))
            {
                Assert.IsTrue(program.WaitFor(() => program.Log().Contains(" Status: " + BrowserStatus.Error), 60), program.Log());
                Assert.IsTrue(program.WaitFor(() => program.Log().Contains(" Status: " + BrowserStatus.Closed), 30));
                Assert.AreEqual(200, program.Status("AssertProperty/ILiveTestView/RunningTestsPanel/Visible/false"));
            }
        }

        [Test]
        public void WithoutVirtualBox_TheProgramSaysSoAndCloses()
        {
            // /usr/lib/virtualbox is hidden from the program by a mount of its own (root only).
            if (Environment.UserName != "root" || !Directory.Exists("/usr/lib/virtualbox"))
                Assert.Ignore("needs root and /usr/lib/virtualbox");
            string dataHome = Path.Combine(Path.GetTempPath(), "ralmenex-job-" + Guid.NewGuid().ToString("N"));
            var info = new ProcessStartInfo("unshare", "-m sh -c 'mount -t tmpfs none /usr/lib/virtualbox && exec mono RalmeNex.exe'")
            {
                WorkingDirectory = ProgramHelper.ProgramFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["XDG_DATA_HOME"] = dataHome;
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                Assert.IsTrue(process.WaitForExit(60000), "still running");
                Assert.AreEqual(0, process.ExitCode, output.Result);
                StringAssert.Contains(Resources.Texte.Please_Install_Virtualbox, output.Result);
                string log = File.ReadAllText(Path.Combine(dataHome, "RalmeNex", "Logfiles", "RalmeNex.log"));
                StringAssert.Contains("RequestProgramClose", log);
                StringAssert.Contains("Closed", log);
            }
        }
    }
}
