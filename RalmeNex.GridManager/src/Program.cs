using Nancy.Hosting.Self;
using System;
using System.Threading;

namespace RalmeNex.GridManager
{
    public static class Program
    {
        /// <summary>
        /// Serves the GridManager module on port 23987 until the process is ended.
        /// </summary>
        public static void Main(string[] args)
        {
            var host = new NancyHost(new HostConfiguration() { UrlReservations = { CreateAutomatically = true } }, new Uri("http://localhost:23987"));
            host.Start();
            Console.WriteLine("GridManager listening on port 23987");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
