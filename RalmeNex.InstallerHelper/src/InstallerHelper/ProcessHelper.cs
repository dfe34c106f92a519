using System.Diagnostics;

namespace RalmeNex.InstallerHelper
{
    public class ProcessHelper
    {
        public void RunProcess(string filename, string arguments)
        {
            Process process = new Process()
            {
                StartInfo =
                {
                    FileName=filename,
                    Arguments = arguments
                }
            };
                
            process.Start();
            process.WaitForExit();
        }
    }
}
