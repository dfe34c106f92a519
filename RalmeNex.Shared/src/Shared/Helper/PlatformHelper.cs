/*
 * Static helpers that report the operating system and browser versions. RunningPlatform tells Mac
 * from Linux through libc uname. IEVersion and EdgeVersion cache a result in static fields once
 * they compute one, and return -1 off Windows. IsMultibrowser is read by the CustomDevicesHelper
 * static constructor, so it must be set before that class is first used.
 */
using RalmeNex.Shared.Enums;
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Xml;
using RalmeNex.Resources;
using Microsoft.Win32;

namespace RalmeNex.Shared.Helper
{
    public class PlatformHelper
    {
        /// <summary>
        /// -1 means not yet computed. The -1 returned off Windows is never stored, so the check
        /// repeats on each call.
        /// </summary>
        private static int edgeVersion = -1;
        private static int ieVersion = -1;

        public static bool IsMultibrowser = false;
        public static bool IsMelraro = false;

        /// <summary>
        /// uname fills the buffer with a struct whose first field is the system name, so reading a
        /// string at the buffer start gives that name.
        /// </summary>
        [DllImport("libc")]
        static extern int uname(IntPtr buf);

        public static Platform RunningPlatform()
        {
            switch (Environment.OSVersion.Platform)
            {
                // Mac is chosen when the system name equals "Darwin". Any failure, including libc
                // not loading, is caught and falls through to Linux. The buffer is freed in
                // finally.
                case PlatformID.Unix:
                    IntPtr buf = IntPtr.Zero;
                    try
                    {
                        buf = Marshal.AllocHGlobal(8192);
                        if (uname(buf) == 0 && Marshal.PtrToStringAnsi(buf) == "Darwin")
                            return Platform.Mac;
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (buf != IntPtr.Zero)
                            Marshal.FreeHGlobal(buf);
                    }
                    return Platform.Linux;

                case PlatformID.MacOSX:
                    return Platform.Mac;

                default:
                    return Platform.Windows;
            }
        }

        /// <summary>
        /// Reads svcVersion, falls back to vVersion, and caches the major part. A missing registry
        /// key returns 0 uncached. An empty or one-part version string makes Version throw
        /// ArgumentException, which also gives 0.
        /// </summary>
        public static int IEVersion()
        {
            try
            {

                if (ieVersion != -1)
                {
                    return ieVersion;
                }

                if (RunningPlatform() != Platform.Windows)
                {
                    return -1;
                }

                RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer");

                if (key == null)
                {
                    return 0;
                }

                object svcVersion = key.GetValue("svcVersion");

                Version version;
                if (svcVersion == null)
                    version = new Version(Convert.ToString(key.GetValue("vVersion")));
                else
                    version = new Version(Convert.ToString(svcVersion));

                ieVersion = version.Major;

                return ieVersion;

            }
            catch (ArgumentException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads the Version attribute of the Identity element in the app manifest and maps it to a
        /// release number. For example, 40.x gives 15, 39.14936 gives 14, 39.15000 gives 15 and
        /// 41.x gives 16. Majors of 31 or below and of 42 and above both fall to 17. A missing
        /// manifest returns -1 uncached.
        /// </summary>
        public static int EdgeVersion()
        {
            if (edgeVersion != -1)
            {
                return edgeVersion;
            }

            if (RunningPlatform() != Platform.Windows)
            {
                return -1;
            }

            string manifestPath = @"C:\Windows\SystemApps\Microsoft.MicrosoftEdge_8wekyb3d8bbwe\AppxManifest.xml";
            if (!File.Exists(manifestPath))
                return -1;

            string manifest = File.ReadAllText(manifestPath);
            XmlDocument manifestXml = new XmlDocument();
            manifestXml.LoadXml(manifest);

            Version version = new Version(manifestXml.GetElementsByTagName("Identity")[0].Attributes["Version"].Value);

            if (version.Major > 31 && version.Major < 39)
                edgeVersion = 14;
            else if (version.Major == 39 && version.Minor <= 14936)
                edgeVersion = 14;
            else if (version.Major >= 39 && version.Major < 41)
                edgeVersion = 15;
            else if (version.Major >= 41 && version.Major < 42)
                edgeVersion = 16;
            else
                edgeVersion = 17;

            return edgeVersion;
        }

        /// <summary>
        /// The check of major version 10 runs only on Windows; WindowsVersion returns the raw major
        /// on any platform.
        /// </summary>
        public static bool IsWindows10()
        {
            if (RunningPlatform() != Platform.Windows)
                return false;

            return Environment.OSVersion.Version.Major == 10;
        }

        public static int WindowsVersion()
        {
            return Environment.OSVersion.Version.Major;
        }
    }
}
