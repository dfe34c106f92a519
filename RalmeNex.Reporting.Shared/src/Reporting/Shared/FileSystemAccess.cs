/*
 * Reads an entire text file into a single string, behind IFileSystemAccess.
 */
namespace RalmeNex.Reporting.Shared
{
    public class FileSystemAccess : IFileSystemAccess
    {
        public string ReadFromFile(string filename)
        {
            return System.IO.File.ReadAllText(filename);
        }
    }
}
