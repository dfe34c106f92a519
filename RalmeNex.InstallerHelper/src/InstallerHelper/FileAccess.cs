using System.IO;
using System.Security.AccessControl;

namespace RalmeNex.InstallerHelper
{
    public class FileAccess
    {
        public bool Exists(string file)
        {
            return File.Exists(file);
        }

        public void WriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }

        public void WriteAllBytes(string path, byte[] contents)
        {
            File.WriteAllBytes(path, contents);
        }

        public void Move(string source, string destination)
        {
            File.Move(source, destination);
        }

        public FileSecurity GetAccessControl(string path)
        {
            return File.GetAccessControl(path);
        }

        public void SetAccessControl(string path, FileSecurity fileSecurity)
        {
            File.SetAccessControl(path, fileSecurity);
        }

        public void Delete(string path)
        {
            File.Delete(path);
        }

        public void Copy(string source, string destination, bool overwrite)
        {
            File.Copy(source, destination, overwrite);
        }
    }
}
