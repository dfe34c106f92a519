using System;
using System.Configuration.Install;

namespace RalmeNex.InstallerHelper
{
    public class AssemblyInstallerHelper
    {
        public void UninstallAssembly(string filename)
        {
            try
            {
                AssemblyInstaller installer = new AssemblyInstaller(filename, new string[0]);
                installer.UseNewContext = true;
                installer.Uninstall(null);
            }
            catch (Exception)
            {
            }
        }
    }
}
