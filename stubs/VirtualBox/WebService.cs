// Stand-in for VirtualBox's web service (vboxwebsrv): SOAP over HTTP on the given host and port, answering the
// IWebsessionManager/IVirtualBox/IMachine/ISession/IConsole/... calls from the stand-in's state (see Program.cs).
// Managed object references are strings "<Interface>-<id>"; sessions and progress objects live in this process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace VBoxStandIn
{
    public static class WebService
    {
        class Session
        {
            public string Ref, WebSession, Machine = "", Kind = ""; // Kind: Write (lockMachine), Shared (running), Remote (launched)
        }

        class Appliance
        {
            public string File = "";
            public List<string> Names = new List<string>(), Machines = new List<string>();
        }

        class Args
        {
            readonly XmlElement call;
            public Args(XmlElement call) { this.call = call; }
            public IEnumerable<string> All(string name) =>
                call.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == name).Select(e => e.InnerText);
            public string this[string name] => All(name).FirstOrDefault() ?? "";
            public bool Bool(string name) => this[name] == "true" || this[name] == "1";
            public int Int(string name) => this[name] == "" ? 0 : int.Parse(this[name]);
        }

        static readonly string[] AttachmentTypes = { "Null", "NAT", "Bridged", "Internal", "HostOnly", "Generic", "NATNetwork" };
        static readonly string[] DeviceTypes = { "Null", "Floppy", "DVD", "HardDisk" };
        static readonly string[] MediumFormats = { "VDI", "VMDK", "VHD", "RAW" };

        static readonly object Gate = new object();
        static readonly HashSet<string> WebSessions = new HashSet<string>(), Progresses = new HashSet<string>();
        static readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        static readonly Dictionary<string, Appliance> Appliances = new Dictionary<string, Appliance>();
        static int counter;
        static string logFile;

        public static int Run(string[] args)
        {
            string host = "localhost";
            int port = 18083;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : "";
                switch (args[i])
                {
                    case "-H": case "--host": host = value; i++; break;
                    case "-p": case "--port": port = int.Parse(value); i++; break;
                    case "-F": case "--logfile": logFile = value; i++; break;
                    case "-t": case "--timeout": i++; break; // web sessions never expire here
                    default: Console.Error.WriteLine("vboxwebsrv: unknown option " + args[i]); return 2;
                }
            }
            if (logFile != null)
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logFile)));

            IPAddress[] addresses = host == "localhost" ? new[] { IPAddress.Loopback, IPAddress.IPv6Loopback } : Dns.GetHostAddresses(host);
            int listening = 0;
            foreach (IPAddress address in addresses)
            {
                try
                {
                    TcpListener listener = new TcpListener(address, port);
                    listener.Start();
                    new Thread(() => Accept(listener)) { IsBackground = true }.Start();
                    listening++;
                }
                catch (SocketException e)
                {
                    Log("cannot listen on " + address + ": " + e.Message);
                }
            }
            if (listening == 0)
            {
                Console.Error.WriteLine("vboxwebsrv: cannot listen on " + host + ":" + port);
                return 1;
            }
            Log("listening on " + host + ":" + port + ", state in " + Store.Home);

            // Ends with the program that started it (the caller normally kills it on logoff).
            string parent = ParentPid();
            while (ParentPid() == parent)
                Thread.Sleep(2000);
            Log("parent process gone, exiting");
            return 0;
        }

        static string ParentPid()
        {
            try
            {
                string stat = File.ReadAllText("/proc/self/stat");
                return stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1];
            }
            catch (Exception)
            {
                return "";
            }
        }

        static void Log(string line)
        {
            if (logFile != null)
                try { File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + line + "\n"); }
                catch (IOException) { }
        }

        static void Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>One HTTP/1.1 request per connection, answered with "Connection: close".</summary>
        static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    stream.ReadTimeout = 60000;
                    StringBuilder head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                    {
                        int b = stream.ReadByte();
                        if (b < 0)
                            return;
                        head.Append((char)b);
                    }
                    string[] lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    int length = 0;
                    foreach (string line in lines.Skip(1))
                    {
                        string name = line.Split(':')[0].Trim().ToLowerInvariant(), value = line.Substring(line.IndexOf(':') + 1).Trim();
                        if (name == "content-length")
                            length = int.Parse(value);
                        if (name == "expect" && value.ToLowerInvariant() == "100-continue")
                            Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    }
                    byte[] body = new byte[length];
                    for (int read = 0; read < length;)
                    {
                        int n = stream.Read(body, read, length - read);
                        if (n <= 0)
                            return;
                        read += n;
                    }

                    int status = 405;
                    string reply = "";
                    if (lines[0].StartsWith("POST "))
                        reply = Handle(Encoding.UTF8.GetString(body), out status);
                    byte[] data = Encoding.UTF8.GetBytes(reply);
                    Write(stream, "HTTP/1.1 " + status + (status == 200 ? " OK" : status == 500 ? " Internal Server Error" : " Method Not Allowed") +
                        "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(data, 0, data.Length);
                }
            }
            catch (IOException)
            {
            }
        }

        static void Write(Stream stream, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }

        static string Envelope(string body) =>
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?><SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
            " xmlns:vbox=\"http://www.virtualbox.org/\"><SOAP-ENV:Body>" + body + "</SOAP-ENV:Body></SOAP-ENV:Envelope>";

        /// <summary>Dispatches on the element inside the SOAP body (not on the SOAPAction header).</summary>
        static string Handle(string body, out int status)
        {
            string op = "?";
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(body);
                XmlElement envelopeBody = doc.DocumentElement.ChildNodes.OfType<XmlElement>().First(e => e.LocalName == "Body");
                XmlElement call = envelopeBody.ChildNodes.OfType<XmlElement>().First();
                op = call.LocalName;
                string result;
                lock (Gate)
                    result = Store.Use(state => Dispatch(op, new Args(call), state));
                Log(op);
                status = 200;
                return Envelope("<vbox:" + op + "Response>" + result + "</vbox:" + op + "Response>");
            }
            catch (Exception e)
            {
                string message = e is VBoxError ? e.Message : e.GetType().Name + ": " + e.Message;
                Log(op + " failed: " + message);
                status = 500;
                return Envelope("<SOAP-ENV:Fault><faultcode>SOAP-ENV:Client</faultcode><faultstring>VirtualBox error: " +
                    Esc(message) + "</faultstring></SOAP-ENV:Fault>");
            }
        }

        static string Esc(string text) => SecurityElement.Escape(text ?? "");

        static string V(params string[] values) => string.Concat(values.Select(v => "<returnval>" + Esc(v) + "</returnval>"));

        static string NewRef(string type) => type + "-" + Store.Pid.ToString("x") + "-" + (++counter);

        static string NewProgress()
        {
            string progress = NewRef("IProgress");
            Progresses.Add(progress);
            return progress;
        }

        static VBoxError Invalid(string reference) => new VBoxError("Invalid managed object reference \"" + reference + "\"");

        static string Id(string reference, string type) =>
            reference != null && reference.StartsWith(type + "-") ? reference.Substring(type.Length + 1) : throw Invalid(reference);

        static void CheckVirtualBox(string reference)
        {
            if (!WebSessions.Contains(reference))
                throw Invalid(reference);
        }

        static Appliance ApplianceOf(string reference) => Appliances.TryGetValue(reference, out Appliance a) ? a : throw Invalid(reference);

        static Session SessionOf(string reference) => Sessions.TryGetValue(reference, out Session s) ? s : throw Invalid(reference);

        static Machine MachineOf(State state, string reference, string type = "IMachine")
        {
            string id = Id(reference, type);
            return state.Machines.FirstOrDefault(m => m.Id == id) ?? throw Invalid(reference);
        }

        /// <summary>The machine a session is locked to, while that lock lasts (a write lock until unlocked, a
        /// shared or launching one while the machine runs); null once it has ended.</summary>
        static Machine Bound(State state, Session s)
        {
            Machine m = state.Machines.FirstOrDefault(x => x.Id == s.Machine);
            bool valid = m != null && (s.Kind == "Write" ? m.Lock == Store.Pid + ":" + s.Ref : m.Running);
            if (!valid)
                s.Machine = s.Kind = "";
            return valid ? m : null;
        }

        /// <summary>The machine behind an IConsole/IDisplay/IGuest reference ("IConsole-&lt;session&gt;").</summary>
        static Machine ConsoleOf(State state, string reference, string type) =>
            Bound(state, SessionOf(Id(reference, type))) ?? throw new VBoxError("The session is not locked (session state: Unlocked)");

        static Adapter NetworkAdapterOf(State state, string reference)
        {
            string id = Id(reference, "INetworkAdapter");
            int dot = id.LastIndexOf('.');
            Machine m = dot < 0 ? null : state.Machines.FirstOrDefault(x => x.Id == id.Substring(0, dot));
            return m?.Nic(int.Parse(id.Substring(dot + 1))) ?? throw Invalid(reference);
        }

        static Snapshot SnapshotOf(Machine m, string id) =>
            m.Snapshots.FirstOrDefault(x => x.Id == id.Trim('{', '}')) ?? throw new VBoxError("Could not find a snapshot with UUID {" + id + "}");

        static string Name(string value, string[] names) => int.TryParse(value, out int n) && n >= 0 && n < names.Length ? names[n] : value;

        /// <summary>The host's network interfaces (name, type, status): its own, loopback left out, and the
        /// stand-in's host-only interfaces.</summary>
        static List<string[]> HostInterfaces(State state)
        {
            List<string[]> list = new List<string[]>();
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                    if (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        list.Add(new[] { ni.Name, "Bridged", ni.OperationalStatus == OperationalStatus.Up ? "Up" : ni.OperationalStatus == OperationalStatus.Down ? "Down" : "Unknown" });
            }
            catch (Exception)
            {
            }
            list.AddRange(state.HostOnlyInterfaces.Select(h => new[] { h.Name, "HostOnly", "Up" }));
            return list;
        }

        static string[] HostInterfaceOf(State state, string reference)
        {
            string name = Id(reference, "IHostNetworkInterface");
            return HostInterfaces(state).FirstOrDefault(h => h[0] == name) ?? throw Invalid(reference);
        }

        static void LockMachine(State state, Machine m, Session s)
        {
            if (Bound(state, s) != null)
                throw new VBoxError("The given session is busy");
            if (m.Running)
                s.Kind = "Shared";
            else if (Store.LockHeld(m.Lock))
                throw new VBoxError("The machine '" + m.Name + "' is already locked for a session (or being unlocked)");
            else
            {
                m.Lock = Store.Pid + ":" + s.Ref;
                s.Kind = "Write";
            }
            s.Machine = m.Id;
        }

        static string Dispatch(string op, Args a, State state)
        {
            string t = a["_this"];
            Machine m;
            Session s;
            switch (op)
            {
                // web sessions
                case "IWebsessionManager_logon":
                    if (state.WebServiceAuthLibrary != "null")
                        throw new VBoxError("Invalid username or password (this stand-in checks no host accounts: set websrvauthlibrary to null)");
                    string virtualBox = NewRef("IVirtualBox");
                    WebSessions.Add(virtualBox);
                    return V(virtualBox);
                case "IWebsessionManager_getSessionObject":
                    CheckVirtualBox(a["refIVirtualBox"]);
                    s = new Session { Ref = NewRef("ISession"), WebSession = a["refIVirtualBox"] };
                    Sessions[s.Ref] = s;
                    return V(s.Ref);
                case "IWebsessionManager_logoff":
                    CheckVirtualBox(a["refIVirtualBox"]);
                    WebSessions.Remove(a["refIVirtualBox"]);
                    foreach (Session ended in Sessions.Values.Where(x => x.WebSession == a["refIVirtualBox"]).ToList())
                    {
                        m = Bound(state, ended);
                        if (m != null && ended.Kind == "Write")
                            m.Lock = "";
                        Sessions.Remove(ended.Ref);
                    }
                    return "";

                // IVirtualBox, ISystemProperties, IMediumFormat
                case "IVirtualBox_getVersionNormalized":
                    CheckVirtualBox(t);
                    return V(State.Version);
                case "IVirtualBox_getHost":
                    CheckVirtualBox(t);
                    return V("IHost-" + Id(t, "IVirtualBox"));
                case "IVirtualBox_getSystemProperties":
                    CheckVirtualBox(t);
                    return V("ISystemProperties-" + Id(t, "IVirtualBox"));
                case "ISystemProperties_setDefaultMachineFolder":
                    CheckVirtualBox("IVirtualBox-" + Id(t, "ISystemProperties"));
                    string folder = a["defaultMachineFolder"];
                    state.DefaultMachineFolder = folder == "" ? Path.Combine(Store.Home, "VMs") : folder;
                    return "";
                case "ISystemProperties_getMediumFormats":
                    CheckVirtualBox("IVirtualBox-" + Id(t, "ISystemProperties"));
                    return V(MediumFormats.Select(f => "IMediumFormat-" + f).ToArray());
                case "IMediumFormat_getId":
                case "IMediumFormat_getName":
                    return V(MediumFormats.FirstOrDefault(f => f == Id(t, "IMediumFormat")) ?? throw Invalid(t));
                case "IVirtualBox_findMachine":
                    CheckVirtualBox(t);
                    return V("IMachine-" + state.FindRegistered(a["nameOrId"]).Id);
                case "IVirtualBox_createMachine":
                    CheckVirtualBox(t);
                    return V("IMachine-" + state.CreateMachine(a["name"], a["settingsFile"], a["osTypeId"], a["flags"].Contains("forceOverwrite=1")).Id);
                case "IVirtualBox_registerMachine":
                    CheckVirtualBox(t);
                    state.Register(MachineOf(state, a["machine"]));
                    return "";
                case "IVirtualBox_createMedium":
                    CheckVirtualBox(t);
                    return V("IMedium-" + state.AddMedium(a["location"], a["format"], Name(a["aDeviceTypeType"], DeviceTypes)).Id);
                case "IVirtualBox_openMedium":
                    CheckVirtualBox(t);
                    if (!File.Exists(a["location"]))
                        throw new VBoxError("Could not find file for the medium '" + a["location"] + "'");
                    return V("IMedium-" + state.AddMedium(a["location"], Path.GetExtension(a["location"]).TrimStart('.').ToUpperInvariant(), Name(a["deviceType"], DeviceTypes)).Id);

                // appliances: the virtual systems of an OVF file become registered machines
                case "IVirtualBox_createAppliance":
                    CheckVirtualBox(t);
                    string appliance = NewRef("IAppliance");
                    Appliances[appliance] = new Appliance();
                    return V(appliance);
                case "IAppliance_read":
                    if (!File.Exists(a["file"]))
                        throw new VBoxError("Could not read OVF file '" + a["file"] + "'");
                    ApplianceOf(t).File = a["file"];
                    return V(NewProgress());
                case "IAppliance_interpret":
                    XmlDocument ovf = new XmlDocument();
                    ovf.Load(ApplianceOf(t).File);
                    foreach (XmlElement system in ovf.GetElementsByTagName("*").OfType<XmlElement>().Where(e => e.LocalName == "VirtualSystem"))
                        Appliances[t].Names.Add(system.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Name")?.InnerText
                            ?? system.Attributes.OfType<XmlAttribute>().FirstOrDefault(x => x.LocalName == "id")?.Value ?? "Imported");
                    return "";
                case "IAppliance_importMachines":
                    foreach (string name in ApplianceOf(t).Names)
                    {
                        m = state.CreateMachine(name, null, "Other", false);
                        state.Register(m);
                        Appliances[t].Machines.Add(m.Id);
                    }
                    return V(NewProgress());
                case "IAppliance_getMachines":
                    return V(ApplianceOf(t).Machines.ToArray());

                // host network interfaces
                case "IHost_getNetworkInterfaces":
                    Id(t, "IHost");
                    return V(HostInterfaces(state).Select(h => "IHostNetworkInterface-" + h[0]).ToArray());
                case "IHost_findHostNetworkInterfacesOfType":
                    Id(t, "IHost");
                    return V(HostInterfaces(state).Where(h => h[1].Equals(a["type"], StringComparison.OrdinalIgnoreCase)).Select(h => "IHostNetworkInterface-" + h[0]).ToArray());
                case "IHost_createHostOnlyNetworkInterface":
                    Id(t, "IHost");
                    return "<hostInterface>IHostNetworkInterface-" + Esc(Manage.CreateHostOnly(state)) + "</hostInterface>" + V(NewProgress());
                case "IHostNetworkInterface_getName":
                    return V(HostInterfaceOf(state, t)[0]);
                case "IHostNetworkInterface_getStatus":
                    return V(HostInterfaceOf(state, t)[2]);

                // sessions and what a locked session reaches
                case "IMachine_lockMachine":
                    LockMachine(state, MachineOf(state, t), SessionOf(a["session"]));
                    return "";
                case "ISession_unlockMachine":
                    s = SessionOf(t);
                    m = Bound(state, s) ?? throw new VBoxError("The session is not locked (session state: Unlocked)");
                    if (s.Kind == "Write")
                        m.Lock = "";
                    s.Machine = s.Kind = "";
                    return "";
                case "ISession_getConsole":
                    s = SessionOf(t);
                    return V(Bound(state, s) != null ? "IConsole-" + s.Ref : "");
                case "ISession_getMachine":
                    m = Bound(state, SessionOf(t));
                    return V(m != null ? "IMachine-" + m.Id : "");
                case "IConsole_getMachine":
                    return V("IMachine-" + ConsoleOf(state, t, "IConsole").Id);
                case "IConsole_getDisplay":
                case "IConsole_getGuest":
                    ConsoleOf(state, t, "IConsole");
                    return V((op == "IConsole_getDisplay" ? "IDisplay-" : "IGuest-") + Id(t, "IConsole"));
                case "IConsole_powerDown":
                    m = ConsoleOf(state, t, "IConsole");
                    if (!m.Running)
                        throw new VBoxError("Invalid machine state: " + m.State);
                    state.PowerDown(m, "PoweredOff");
                    return V(NewProgress());
                case "IDisplay_setVideoModeHint":
                    m = ConsoleOf(state, t, "IDisplay");
                    if (!m.Running)
                        throw new VBoxError("Invalid machine state: " + m.State);
                    m.VideoModeHint = a["width"] + "x" + a["height"] + (a.Int("bitsPerPixel") > 0 ? "x" + a["bitsPerPixel"] : "");
                    return "";
                case "IGuest_getAdditionsStatus":
                    return V(ConsoleOf(state, t, "IGuest").Running ? "true" : "false");
                case "IGuest_createSession":
                    ConsoleOf(state, t, "IGuest");
                    throw new VBoxError("The guest execution service is not ready: this stand-in runs no guest operating system");
                case "IGuestSession_waitFor":
                case "IGuestSession_processCreate":
                case "IProcess_waitFor":
                case "IProcess_read":
                    throw Invalid(t);

                // machine state
                case "IMachine_getState":
                    return V(MachineOf(state, t).State);
                case "IMachine_launchVMProcess":
                    m = MachineOf(state, t);
                    s = SessionOf(a["session"]);
                    if (a["name"] == "emergencystop")
                    {
                        state.PowerDown(m, m.Running ? "Aborted" : m.State);
                        return V(NewProgress());
                    }
                    if (Bound(state, s) != null)
                        throw new VBoxError("The given session is busy");
                    state.PowerUp(m);
                    s.Machine = m.Id;
                    s.Kind = "Remote";
                    return V(NewProgress());
                case "IMachine_saveState":
                    m = MachineOf(state, t);
                    if (!m.Running)
                        throw new VBoxError("Invalid machine state: " + m.State);
                    state.PowerDown(m, "Saved");
                    return V(NewProgress());
                case "IMachine_discardSavedState":
                    m = MachineOf(state, t);
                    if (m.State != "Saved")
                        throw new VBoxError("Invalid machine state: " + m.State);
                    m.State = "PoweredOff";
                    return "";

                // snapshots
                case "IMachine_takeSnapshot":
                    m = MachineOf(state, t);
                    Snapshot taken = new Snapshot
                    {
                        Id = Guid.NewGuid().ToString(), Name = a["name"], Description = a["description"], Parent = m.CurrentSnapshot,
                        Online = m.Running, TimeStamp = DateTime.UtcNow, Config = State.Copy(m.Config)
                    };
                    m.Snapshots.Add(taken);
                    m.CurrentSnapshot = taken.Id;
                    State.WriteSettings(m);
                    return "<id>" + taken.Id + "</id>" + V(NewProgress());
                case "IMachine_findSnapshot":
                    m = MachineOf(state, t);
                    string snapshotName = a["nameOrId"];
                    Snapshot found = m.Snapshots.FirstOrDefault(x => x.Name == snapshotName || x.Id == snapshotName.Trim('{', '}'))
                        ?? throw new VBoxError("Could not find a snapshot named '" + snapshotName + "'");
                    return V("ISnapshot-" + found.Id);
                case "ISnapshot_getId":
                    string snapshotId = Id(t, "ISnapshot");
                    return V(state.Machines.SelectMany(x => x.Snapshots).FirstOrDefault(x => x.Id == snapshotId)?.Id ?? throw Invalid(t));
                case "IMachine_restoreSnapshot":
                    m = MachineOf(state, t);
                    Snapshot restored = SnapshotOf(m, Id(a["snapshot"], "ISnapshot"));
                    if (m.Running)
                        throw new VBoxError("Cannot restore the current state of the running machine");
                    m.Config = State.Copy(restored.Config);
                    m.State = restored.Online ? "Saved" : "PoweredOff";
                    m.CurrentSnapshot = restored.Id;
                    State.WriteSettings(m);
                    return V(NewProgress());
                case "IMachine_deleteSnapshot":
                    m = MachineOf(state, t);
                    Snapshot deleted = SnapshotOf(m, a["id"]);
                    foreach (Snapshot child in m.Snapshots.Where(x => x.Parent == deleted.Id))
                        child.Parent = deleted.Parent;
                    if (m.CurrentSnapshot == deleted.Id)
                        m.CurrentSnapshot = deleted.Parent;
                    m.Snapshots.Remove(deleted);
                    State.WriteSettings(m);
                    return V(NewProgress());

                // machine settings
                case "IMachine_setExtraData":
                    Machine.Set(MachineOf(state, t).ExtraData, a["key"], a["value"]);
                    return "";
                case "IMachine_getExtraData":
                    return V(Machine.Get(MachineOf(state, t).ExtraData, a["key"]));
                case "IMachine_getGuestPropertyValue":
                    return V(Machine.Get(MachineOf(state, t).GuestProperties, a["property"]));
                case "IMachine_setMemorySize":
                    MachineOf(state, t).Config.MemorySize = a.Int("memorySize");
                    return "";
                case "IMachine_getMemorySize":
                    return V(MachineOf(state, t).Config.MemorySize.ToString());
                case "IMachine_setName":
                    MachineOf(state, t).Name = a["name"];
                    return "";
                case "IMachine_setClipboardMode":
                    MachineOf(state, t).Config.ClipboardMode = a["clipboardMode"];
                    return "";
                case "IMachine_saveSettings":
                    State.WriteSettings(MachineOf(state, t));
                    return "";
                case "IMachine_getAudioAdapter":
                    return V("IAudioAdapter-" + MachineOf(state, t).Id);
                case "IAudioAdapter_setEnabled":
                    MachineOf(state, t, "IAudioAdapter").Config.AudioEnabled = a.Bool("enabled");
                    return "";
                case "IMachine_getNetworkAdapter":
                    m = MachineOf(state, t);
                    return V("INetworkAdapter-" + m.Id + "." + m.Nic(a.Int("slot")).Slot);
                case "INetworkAdapter_setEnabled":
                    NetworkAdapterOf(state, t).Enabled = a.Bool("enabled");
                    return "";
                case "INetworkAdapter_setAttachmentType":
                    NetworkAdapterOf(state, t).AttachmentType = Name(a["attachmentType"], AttachmentTypes);
                    return "";
                case "INetworkAdapter_setBridgedInterface":
                    NetworkAdapterOf(state, t).BridgedInterface = a["bridgedInterface"];
                    return "";
                case "INetworkAdapter_setHostOnlyInterface":
                    NetworkAdapterOf(state, t).HostOnlyInterface = a["hostOnlyInterface"];
                    return "";
                case "IMachine_unregister":
                    return V(state.Unregister(MachineOf(state, t), a["cleanupMode"]).Select(id => "IMedium-" + id).ToArray());
                case "IMachine_deleteConfig":
                    state.DeleteConfig(MachineOf(state, t), a.All("media").Select(r => Id(r, "IMedium")).ToList());
                    return V(NewProgress());

                // storage and shared folders
                case "IMachine_addStorageController":
                    m = MachineOf(state, t);
                    if (m.Config.StorageControllers.Contains(a["name"]))
                        throw new VBoxError("Storage controller named '" + a["name"] + "' already exists");
                    m.Config.StorageControllers.Add(a["name"]);
                    return V("IStorageController-" + m.Id + "." + a["name"]);
                case "IMachine_attachDevice":
                    m = MachineOf(state, t);
                    Attachment attachment = new Attachment
                    {
                        Controller = a["name"], Port = a.Int("controllerPort"), Device = a.Int("device"), Type = Name(a["type"], DeviceTypes),
                        Medium = a["medium"] == "" ? "" : state.FindMedium(Id(a["medium"], "IMedium")).Id
                    };
                    if (!m.Config.StorageControllers.Contains(attachment.Controller))
                        throw new VBoxError("Could not find a storage controller named '" + attachment.Controller + "'");
                    if (m.Config.Attachments.Any(x => x.Controller == attachment.Controller && x.Port == attachment.Port && x.Device == attachment.Device))
                        throw new VBoxError("Port " + attachment.Port + ", device " + attachment.Device + " of controller '" + attachment.Controller + "' is already in use");
                    m.Config.Attachments.Add(attachment);
                    return "";
                case "IMachine_unmountMedium":
                    m = MachineOf(state, t);
                    Attachment mounted = m.Config.Attachments.FirstOrDefault(x => x.Controller == a["name"] && x.Port == a.Int("controllerPort") && x.Device == a.Int("device"))
                        ?? throw new VBoxError("No storage device attached to device slot " + a["device"] + " on port " + a["controllerPort"] + " of controller '" + a["name"] + "'");
                    if (mounted.Type != "DVD" && mounted.Type != "Floppy")
                        throw new VBoxError("The device is not a removable medium");
                    mounted.Medium = "";
                    return "";
                case "IMachine_getMediumAttachments":
                    m = MachineOf(state, t);
                    return string.Concat(m.Config.Attachments.Select(x => "<returnval><machine>IMachine-" + m.Id + "</machine><medium>" +
                        (x.Medium == "" ? "" : "IMedium-" + x.Medium) + "</medium><controller>" + Esc(x.Controller) + "</controller><port>" + x.Port +
                        "</port><device>" + x.Device + "</device><type>" + x.Type + "</type></returnval>"));
                case "IMedium_getLocation":
                    return V(state.FindMedium(Id(t, "IMedium")).Location);
                case "IMedium_createBaseStorage":
                    Medium medium = state.FindMedium(Id(t, "IMedium"));
                    if (File.Exists(medium.Location))
                        throw new VBoxError("Cannot create the medium storage unit '" + medium.Location + "': it already exists");
                    Directory.CreateDirectory(Path.GetDirectoryName(medium.Location));
                    File.WriteAllBytes(medium.Location, new byte[0]);
                    return V(NewProgress());
                case "IMachine_getSharedFolders":
                    return string.Concat(MachineOf(state, t).Config.SharedFolders.Select(f => "<returnval><name>" + Esc(f.Name) + "</name><hostPath>" +
                        Esc(f.HostPath) + "</hostPath><accessible>" + Directory.Exists(f.HostPath).ToString().ToLower() + "</accessible><writable>" +
                        f.Writable.ToString().ToLower() + "</writable><autoMount>" + f.AutoMount.ToString().ToLower() + "</autoMount></returnval>"));
                case "IMachine_removeSharedFolder":
                    if (MachineOf(state, t).Config.SharedFolders.RemoveAll(f => f.Name == a["name"]) == 0)
                        throw new VBoxError("Could not find a shared folder named '" + a["name"] + "'");
                    return "";
                case "IMachine_createSharedFolder":
                    m = MachineOf(state, t);
                    if (m.Config.SharedFolders.Any(f => f.Name == a["name"]))
                        throw new VBoxError("Shared folder named '" + a["name"] + "' already exists");
                    m.Config.SharedFolders.Add(new SharedFolder { Name = a["name"], HostPath = a["hostPath"], Writable = a.Bool("writable"), AutoMount = a.Bool("automount") });
                    return "";

                // progress objects: every operation here has finished when it answers
                case "IProgress_getCompleted":
                case "IProgress_getCanceled":
                case "IProgress_getPercent":
                case "IProgress_cancel":
                    if (!Progresses.Contains(t))
                        throw Invalid(t);
                    return op == "IProgress_cancel" ? "" : V(op == "IProgress_getCompleted" ? "true" : op == "IProgress_getCanceled" ? "false" : "100");
            }
            throw new VBoxError("Method '" + op + "' is not implemented");
        }
    }
}
