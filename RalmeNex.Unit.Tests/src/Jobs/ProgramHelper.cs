using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RalmeNex.Unit.Tests.Jobs
{
    /// <summary>
    /// Starts the program from its output folder as a user does (RalmeNex.exe, or the job host when
    /// the test sends a licensed edition itself) and drives it through its remote-control API.
    /// </summary>
    public class ProgramHelper : IDisposable
    {
        public static readonly string ProgramFolder = Path.GetDirectoryName(typeof(ProgramHelper).Assembly.Location);

        public Process Process { get; private set; }
        /// <summary>
        /// The user's data folder of this run (XDG_DATA_HOME: LocalApplicationData under Mono).
        /// </summary>
        public string DataHome { get; private set; }
        public int Port { get; private set; }
        public string Output { get { lock (output) return output.ToString(); } }
        private readonly System.Text.StringBuilder output = new System.Text.StringBuilder();

        /// <summary>
        /// Starts the program with the arguments; with an edition the job host sends it as
        /// ProgramVersionChanged before the command line is handled. "-remote -port:N" is added
        /// when remote is true, and Start waits until the API answers. Each run gets a new data
        /// folder unless dataHome names one (e.g. to restart with the settings of a run before).
        /// It runs in the program folder unless workingDirectory names another (the folder the
        /// program reads its data files such as devices_new.json from). A home folder, when given,
        /// is the run's HOME (Mono's Personal folder, where views save their results). The VirtualBox
        /// stand-in of a run keeps its machines in &lt;data folder&gt;/VirtualBox (VBOX_STANDIN_HOME).
        /// </summary>
        public static ProgramHelper Start(string arguments, string edition = null, bool remote = true, string dataHome = null, string workingDirectory = null, string home = null)
        {
            var helper = new ProgramHelper();
            helper.DataHome = dataHome ?? Path.Combine(Path.GetTempPath(), "ralmenex-job-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(helper.DataHome);
            helper.Port = FreePort();
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(ProgramFolder, edition == null ? "RalmeNex.exe" : "RalmeNex.JobHost.exe") + "\"" + (remote ? " -remote -port:" + helper.Port : "") + " " + arguments)
            {
                WorkingDirectory = workingDirectory ?? ProgramFolder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.EnvironmentVariables["XDG_DATA_HOME"] = helper.DataHome;
            info.EnvironmentVariables["VBOX_STANDIN_HOME"] = Path.Combine(helper.DataHome, "VirtualBox");
            if (home != null)
                info.EnvironmentVariables["HOME"] = home;
            if (edition != null)
                info.EnvironmentVariables["RALMENEX_TEST_EDITION"] = edition;
            helper.Process = Process.Start(info);
            helper.Process.OutputDataReceived += (s, e) => { lock (helper.output) helper.output.AppendLine(e.Data); };
            helper.Process.ErrorDataReceived += (s, e) => { lock (helper.output) helper.output.AppendLine(e.Data); };
            helper.Process.BeginOutputReadLine();
            helper.Process.BeginErrorReadLine();
            if (remote && !helper.WaitFor(() => helper.Get("Browser") != null, 60))
            {
                if (!helper.Process.HasExited)
                    helper.Process.Kill();
                throw new Exception("The remote control did not answer:\n" + helper.Output);
            }
            return helper;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// GETs a remote-control route; returns the body on 200, null on any other answer.
        /// </summary>
        public string Get(string route, int timeoutSeconds = 30)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Port + "/" + route);
                request.Timeout = timeoutSeconds * 1000;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            catch (WebException)
            {
                return null;
            }
        }

        /// <summary>
        /// GETs a remote-control route and returns the HTTP status it answers with (0 when none comes).
        /// </summary>
        public int Status(string route, int timeoutSeconds = 30)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Port + "/" + route);
            request.Timeout = timeoutSeconds * 1000;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                    return (int)response.StatusCode;
            }
            catch (WebException e)
            {
                return e.Response is HttpWebResponse response ? (int)response.StatusCode : 0;
            }
        }

        public bool WaitFor(Func<bool> condition, int timeoutSeconds)
        {
            var end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (DateTime.Now < end)
            {
                if (Process.HasExited)
                    return condition();
                if (condition())
                    return true;
                Thread.Sleep(250);
            }
            return false;
        }

        /// <summary>
        /// Waits until /AssertProperty/{path}/{expected} answers 200.
        /// </summary>
        public bool WaitForProperty(string path, string expected, int timeoutSeconds = 30)
        {
            return WaitFor(() => Get("AssertProperty/" + path + "/" + Uri.EscapeDataString(expected), 10) != null, timeoutSeconds);
        }

        /// <summary>
        /// The program's log so far (RalmeNex.log in its data folder; empty while there is none).
        /// </summary>
        public string Log()
        {
            try
            {
                using (var stream = new FileStream(Path.Combine(DataHome, "RalmeNex", "Logfiles", "RalmeNex.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Whether the process runs (ended processes nobody reaps stay as zombies).
        /// </summary>
        public static bool Alive(int pid)
        {
            try { return File.ReadAllText("/proc/" + pid + "/stat").Split(')')[1].Trim()[0] != 'Z'; }
            catch (IOException) { return false; }
        }

        /// <summary>
        /// Ids of the live (not zombie) processes below the program whose name starts with the given text.
        /// </summary>
        public System.Collections.Generic.List<int> Descendants(string name)
        {
            var parents = new System.Collections.Generic.Dictionary<int, int>();
            var names = new System.Collections.Generic.Dictionary<int, string>();
            foreach (var dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                try
                {
                    if (!int.TryParse(Path.GetFileName(dir), out pid)) continue;
                    string[] stat = File.ReadAllText(dir + "/stat").Split(')')[1].Trim().Split(' ');
                    if (stat[0] == "Z") continue;
                    parents[pid] = int.Parse(stat[1]);
                    names[pid] = File.ReadAllText(dir + "/comm").Trim();
                }
                catch (IOException) { }
            }
            Func<int, bool> below = null;
            below = pid => parents.ContainsKey(pid) && (parents[pid] == Process.Id || below(parents[pid]));
            return names.Where(o => o.Value.StartsWith(name) && below(o.Key)).Select(o => o.Key).ToList();
        }

        public void Dispose()
        {
            if (!Process.HasExited)
            {
                Get("Close", 5);
                if (!Process.WaitForExit(20000))
                    Process.Kill();
            }
            // Bounded: a process the program left behind keeps its output open, and the plain
            // WaitForExit waits for the end of that output.
            Process.WaitForExit(20000);
        }
    }
}
