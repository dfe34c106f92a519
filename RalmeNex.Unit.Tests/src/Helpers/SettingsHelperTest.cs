/*
 * Checks SettingsHelper against the real settings file in the current user's profile, so running
 * it removes any settings stored there. It deletes the file, loads settings, checks the defaults,
 * changes two properties and then expects the file to exist.
 */
using System;
using System.IO;
using RalmeNex.Helpers;
using NUnit.Framework;

namespace RalmeNex.Unit.Tests.Helpers
{
    [TestFixture]
    public class SettingsHelperTest
    {
        [Test]
        public void TestLoadSaveSettings()
        {
            // The file sits in LocalApplicationData under RalmeNex\Settings.dat.
            string file = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + "RalmeNex" + Path.DirectorySeparatorChar + "Settings.dat";

            // The default values asserted after LoadSettings hold only when no saved file is read.
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            // The program's installer creates this folder; on a machine without it the test makes it.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            SettingsHelper.LoadSettings();
            Assert.IsTrue(SettingsHelper.Resolutions.Count > 0);
            Assert.IsFalse(SettingsHelper.DisableCommunication);
            Assert.IsTrue(string.IsNullOrEmpty(SettingsHelper.ProxyAddress));

            // No save method is called, so the File.Exists check below passes only if loading or
            // these setters wrote the file.
            SettingsHelper.DisableCommunication = true;
            SettingsHelper.ProxyAddress = "http://localhost";

            Assert.IsTrue(SettingsHelper.DisableCommunication);
            Assert.IsFalse(string.IsNullOrEmpty(SettingsHelper.ProxyAddress));

            Assert.IsTrue(File.Exists(file));

            // Removing the file again lets the next run start from defaults.
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }
    }
}
