/*
 * Contract for reading a named file's full contents as text.
 */
namespace RalmeNex.Reporting.Shared
{
    public interface IFileSystemAccess
    {
        string ReadFromFile(string filename);
    }
}
