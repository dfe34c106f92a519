using System.IO;
using System.Security.AccessControl;

namespace RalmeNex.InstallerHelper
{
    public class DirectoryAccess
    {
        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public void DeleteDirectory(string path)
        {
            Directory.Delete(path, true);
        }

        public DirectorySecurity GetAccessControl(string path)
        {
            return Directory.GetAccessControl(path);
        }

        public void SetAccessControl(string path, DirectorySecurity security)
        {
            Directory.SetAccessControl(path, security);
        }
    }
}
