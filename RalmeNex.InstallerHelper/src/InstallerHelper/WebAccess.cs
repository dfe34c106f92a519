using System.Net;

namespace RalmeNex.InstallerHelper
{
    public class WebAccess
    {
        public string DownloadString(string address)
        {
            using (WebClient webClient = new WebClient())
            {
                return webClient.DownloadString(address);
            }
        }
    }
}
