/*
 * NUnit tests that drive a VirtualBoxSDK against one VM that must already exist on the host. Setup
 * gives each test a fresh SDK, waits for it to finish initialising and closes the VM if it is
 * still running. TearDown stops the VM if it is running, ignoring any exception, and then logs
 * off. The tests cover availability and running checks, start and stop, snapshot round trips,
 * shared folders, resolution, settings changes and a stored version value.
 */
using NUnit.Framework;
using System;
using System.IO;
using System.Threading;

/// <summary>
/// Tests the VirtualBoxSDK class.
/// </summary>
namespace RalmeNex.VirtualBox.Unit.Tests
{
    [TestFixture()]
    public class VirtualBoxTests
    {
        /// <summary>
        /// IsVMAvailableTest asserts that a VM with this name exists, so the host must have one.
        /// </summary>
        string vmname = "AVAILABLE_VM_UNIT_TESTS";
        VirtualBoxSDK sdk;

        [SetUp]
        public void Setup()
        {
            sdk = new VirtualBoxSDK();
            // Waiting here means every later SDK query runs only after initialisation has
            // finished.
            sdk.WaitOnFinishedInitialisation();
            // A VM left running by an earlier run is closed, so IsVMRunningTest's first assertion
            // that it is stopped holds.
            if (sdk.IsVMRunning(vmname))
            {
                sdk.CloseVM(vmname);
            }
        }

        [TearDown]
        public void TearDown()
        {
            // Exceptions are swallowed so that Logoff still runs even if stopping fails.
            try
            {
                if (sdk.IsVMRunning(vmname))
                {
                    // No VM name is passed here, so this call relies on state the SDK keeps for
                    // the VM it started.
                    sdk.StopVMAndWaitForReadyState();
                }
            }
            catch (Exception) { }
            sdk.Logoff();
        }

        [Test]
        public void LogoffTest()
        {
            sdk.Logoff();
            // A second Logoff, followed by a third in TearDown, passes only if repeated calls do
            // not throw.
            sdk.Logoff();
        }

        [Test]
        public void IsVMAvailableTest()
        {
            Assert.IsFalse(sdk.IsVMAvailable("NOT_AVAILABLE_VM"));
            Assert.IsTrue(sdk.IsVMAvailable(vmname));
        }

        [Test]
        public void IsVMRunningTest()
        {
            Assert.IsFalse(sdk.IsVMRunning(vmname));
            sdk.StartVMAndWaitForReadyState(vmname, true);
            Assert.IsTrue(sdk.IsVMRunning(vmname));
            sdk.StopVMAndWaitForReadyState();
            Assert.IsFalse(sdk.IsVMRunning(vmname));
        }

        [Test]
        public void CreateSnapshotTest()
        {
            // A name built from the tick count differs between runs, so it does not match a
            // snapshot left behind earlier.
            string snapshotname = DateTime.Now.Ticks.ToString();
            sdk.CreateSnapshot(vmname, snapshotname, true, false);
            Assert.IsTrue(sdk.RestoreSnapshot(vmname, snapshotname));
            sdk.DeleteSnapshot(vmname, snapshotname);
        }

        [Test]
        public void RestoreSnapshotTest()
        {
            string snapshotname = DateTime.Now.Ticks.ToString();
            // Restoring a snapshot that does not exist yet is expected to return false rather than
            // throw.
            Assert.IsFalse(sdk.RestoreSnapshot(vmname, snapshotname));
            sdk.CreateSnapshot(vmname, snapshotname, true, false);
            Assert.IsTrue(sdk.RestoreSnapshot(vmname, snapshotname));
            sdk.DeleteSnapshot(vmname, snapshotname);
        }

        [Test]
        public void StartAndStopVMTest()
        {
            sdk.StartVMAndWaitForReadyState(vmname, true);
            Assert.IsTrue(sdk.IsVMRunning(vmname));
            sdk.StopVMAndWaitForReadyState();
            Assert.IsFalse(sdk.IsVMRunning(vmname));
        }

        [Test]
        public void AddSharedFolderToMachineTest()
        {
            // There is no assertion, so the test passes as long as the call does not throw.
            sdk.AddSharedFolderToMachine(vmname, Directory.GetCurrentDirectory(), true, "RalmeNexLocalFile");
        }

        [Test]
        public void SetResolutionTest()
        {
            sdk.StartVMAndWaitForReadyState(vmname, true);
            sdk.SetResolution(800, 600);
            sdk.StopVMAndWaitForReadyState();
            // Wait a moment so that the next test begins with the valid resolution.
            Thread.Sleep(3000);
        }

        [Test]
        public void ChangeSettingsTest()
        {
            sdk.ChangeSettings(vmname, vmname + "_CHANGED");
            // The second call reverses the first so that later tests still find the VM under
            // vmname.
            sdk.ChangeSettings(vmname + "_CHANGED", vmname);
        }

        [Test]
        public void TestLastUpdateVersion()
        {
            sdk.SetLastUpdateVersion(vmname, new Version("1.0.0.0"));
            Assert.AreEqual(new Version("1.0.0.0"), sdk.GetLastUpdateVersion(vmname));
            // Writing a second, different version checks that the stored value is replaced, not
            // just kept from the first write.
            sdk.SetLastUpdateVersion(vmname, new Version("2.0.0.0"));
            Assert.AreEqual(new Version("2.0.0.0"), sdk.GetLastUpdateVersion(vmname));
        }
    }
}
