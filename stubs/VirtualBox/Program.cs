// Stand-in for VirtualBox's host programs: "VBoxStandIn.exe vboxwebsrv ..." acts as the web service (vboxwebsrv),
// "VBoxStandIn.exe VBoxManage ..." as the command line tool. It does no virtualisation: machines, snapshots, media,
// shared folders, extra data and guest properties are records in a state file that both share; a started machine
// is reported running with its guest additions ready.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace VBoxStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string[] rest = args.Skip(1).ToArray();
            switch (args.Length > 0 ? args[0] : "")
            {
                case "vboxwebsrv": return WebService.Run(rest);
                case "VBoxManage": return Manage.Run(rest);
            }
            Console.Error.WriteLine("usage: VBoxStandIn.exe vboxwebsrv|VBoxManage [arguments]");
            return 2;
        }
    }

    /// <summary>An error VirtualBox reports to the caller (a SOAP fault, or VBoxManage's error line).</summary>
    public class VBoxError : Exception
    {
        public VBoxError(string message) : base(message) { }
    }

    public class KV
    {
        [XmlAttribute] public string Key, Value;
    }

    public class Adapter
    {
        [XmlAttribute] public int Slot;
        [XmlAttribute] public bool Enabled;
        [XmlAttribute] public string AttachmentType = "Null", BridgedInterface = "", HostOnlyInterface = "";
    }

    public class Attachment
    {
        [XmlAttribute] public string Controller;
        [XmlAttribute] public int Port, Device;
        [XmlAttribute] public string Type, Medium = "";
    }

    public class SharedFolder
    {
        [XmlAttribute] public string Name, HostPath;
        [XmlAttribute] public bool Writable, AutoMount;
    }

    /// <summary>The part of a machine's settings a snapshot keeps and restores.</summary>
    public class Config
    {
        public int MemorySize = 128;
        public string ClipboardMode = "Disabled";
        public bool AudioEnabled = true;
        public List<Adapter> Adapters = new List<Adapter>();
        public List<string> StorageControllers = new List<string>();
        public List<Attachment> Attachments = new List<Attachment>();
        public List<SharedFolder> SharedFolders = new List<SharedFolder>();
    }

    public class Snapshot
    {
        [XmlAttribute] public string Id, Name, Description = "", Parent = "";
        [XmlAttribute] public bool Online;
        [XmlAttribute] public DateTime TimeStamp;
        public Config Config;
    }

    public class Machine
    {
        [XmlAttribute] public string Id, Name, OsType = "Other", SettingsFile, State = "PoweredOff";
        [XmlAttribute] public bool Registered;
        /// <summary>"pid:session" of the session holding the write lock of a machine that is not running.</summary>
        [XmlAttribute] public string Lock = "";
        [XmlAttribute] public string CurrentSnapshot = "", VideoModeHint = "";
        public Config Config = new Config();
        public List<KV> ExtraData = new List<KV>(), GuestProperties = new List<KV>();
        public List<Snapshot> Snapshots = new List<Snapshot>();

        public bool Running => State == "Running" || State == "Paused";

        public static string Get(List<KV> list, string key) => list.FirstOrDefault(kv => kv.Key == key)?.Value ?? "";

        public static void Set(List<KV> list, string key, string value)
        {
            list.RemoveAll(kv => kv.Key == key);
            if (!string.IsNullOrEmpty(value))
                list.Add(new KV { Key = key, Value = value });
        }

        public Adapter Nic(int slot)
        {
            if (slot < 0 || slot > 7)
                throw new VBoxError("Invalid slot number: " + slot);
            Adapter a = Config.Adapters.FirstOrDefault(x => x.Slot == slot);
            if (a == null)
                Config.Adapters.Add(a = new Adapter { Slot = slot, Enabled = slot == 0, AttachmentType = slot == 0 ? "NAT" : "Null" });
            return a;
        }
    }

    public class Medium
    {
        [XmlAttribute] public string Id, Location, Format, DeviceType;
    }

    public class HostOnlyInterface
    {
        [XmlAttribute] public string Name, IP = "", NetMask = "";
    }

    public class DhcpServer
    {
        [XmlAttribute] public string Interface, IP = "", NetMask = "", LowerIP = "", UpperIP = "";
        [XmlAttribute] public bool Enabled;
    }

    /// <summary>Everything the stand-in keeps: the registry of machines and media, host-only networks, settings.</summary>
    public class State
    {
        public const string Version = "5.2.0";

        public string WebServiceAuthLibrary = "VBoxAuth", DefaultMachineFolder;
        public List<Machine> Machines = new List<Machine>();
        public List<Medium> Media = new List<Medium>();
        public List<HostOnlyInterface> HostOnlyInterfaces = new List<HostOnlyInterface>();
        public List<DhcpServer> DhcpServers = new List<DhcpServer>();

        public Machine FindRegistered(string nameOrId) =>
            Machines.FirstOrDefault(m => m.Registered && (m.Name == nameOrId || m.Id == nameOrId.Trim('{', '}')))
            ?? throw new VBoxError("Could not find a registered machine named '" + nameOrId + "'");

        public Machine CreateMachine(string name, string settingsFile, string osType, bool forceOverwrite)
        {
            if (string.IsNullOrEmpty(settingsFile))
                settingsFile = Path.Combine(DefaultMachineFolder, name, name + ".vbox");
            if (File.Exists(settingsFile) && !forceOverwrite)
                throw new VBoxError("Machine settings file '" + settingsFile + "' already exists");
            Machine m = new Machine { Id = Guid.NewGuid().ToString(), Name = name, SettingsFile = settingsFile, OsType = osType };
            Machines.Add(m);
            return m;
        }

        public void Register(Machine m)
        {
            if (Machines.Any(x => x.Registered && x != m && x.SettingsFile == m.SettingsFile))
                throw new VBoxError("A machine with the settings file '" + m.SettingsFile + "' is already registered");
            m.Registered = true;
            WriteSettings(m);
        }

        /// <summary>The machine's settings file, as VirtualBox keeps one per machine.</summary>
        public static void WriteSettings(Machine m)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(m.SettingsFile));
            using (StreamWriter w = new StreamWriter(m.SettingsFile))
                new XmlSerializer(typeof(Machine)).Serialize(w, m);
        }

        public void PowerUp(Machine m)
        {
            if (m.Running || Store.LockHeld(m.Lock))
                throw new VBoxError("The machine '" + m.Name + "' is already locked by a session (or being locked or unlocked)");
            m.State = "Running";
            m.Lock = "";
            string guestIp = Environment.GetEnvironmentVariable("VBOX_STANDIN_GUEST_IP") ?? "127.0.0.1";
            Machine.Set(m.GuestProperties, "/VirtualBox/GuestAdd/Version", Version);
            Machine.Set(m.GuestProperties, "/VirtualBox/GuestAdd/RunLevel", "3");
            Machine.Set(m.GuestProperties, "/VirtualBox/GuestInfo/OS/Product", m.OsType);
            Machine.Set(m.GuestProperties, "/VirtualBox/GuestInfo/Net/Count", "1");
            Machine.Set(m.GuestProperties, "/VirtualBox/GuestInfo/Net/0/V4/IP", guestIp);
            Machine.Set(m.GuestProperties, "/VirtualBox/GuestInfo/Net/0/Status", "Up");
        }

        public void PowerDown(Machine m, string newState)
        {
            m.State = newState;
            m.Lock = "";
            m.GuestProperties.RemoveAll(kv => kv.Key.StartsWith("/VirtualBox/GuestInfo/Net/") || kv.Key == "/VirtualBox/GuestAdd/RunLevel");
        }

        public Medium FindMedium(string id) =>
            Media.FirstOrDefault(x => x.Id == id) ?? throw new VBoxError("Could not find a medium with UUID {" + id + "}");

        public Medium AddMedium(string location, string format, string deviceType)
        {
            location = Path.GetFullPath(location);
            Medium md = Media.FirstOrDefault(x => x.Location == location);
            if (md == null)
                Media.Add(md = new Medium { Id = Guid.NewGuid().ToString(), Location = location, Format = format, DeviceType = deviceType });
            return md;
        }

        /// <summary>Detaches the media as the clean-up mode says and unregisters; returns the ids of the media to hand back.</summary>
        public List<string> Unregister(Machine m, string mode)
        {
            if (m.Running || Store.LockHeld(m.Lock))
                throw new VBoxError("Cannot unregister the machine '" + m.Name + "' while it is locked");
            if (mode == "UnregisterOnly" && m.Config.Attachments.Any(a => a.Medium != ""))
                throw new VBoxError("Cannot unregister machine '" + m.Name + "' because it has media attached");
            List<string> media = new List<string>();
            foreach (Attachment a in m.Config.Attachments)
                if (a.Medium != "" && (mode == "Full" || (mode == "DetachAllReturnHardDisksOnly" && a.Type == "HardDisk")))
                    media.Add(a.Medium);
            if (mode != "UnregisterOnly")
                m.Config.Attachments.Clear();
            m.Registered = false;
            return media;
        }

        public void DeleteConfig(Machine m, IEnumerable<string> mediumIds)
        {
            if (m.Registered)
                throw new VBoxError("Cannot delete settings of a registered machine");
            foreach (string id in mediumIds)
            {
                Medium md = FindMedium(id);
                if (File.Exists(md.Location))
                    File.Delete(md.Location);
                Media.Remove(md);
            }
            foreach (string file in new[] { m.SettingsFile, m.SettingsFile + "-prev" })
                if (File.Exists(file))
                    File.Delete(file);
            string folder = Path.GetDirectoryName(m.SettingsFile);
            if (Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any())
                Directory.Delete(folder);
            Machines.Remove(m);
        }

        public static T Copy<T>(T value)
        {
            XmlSerializer x = new XmlSerializer(typeof(T));
            StringWriter w = new StringWriter();
            x.Serialize(w, value);
            return (T)x.Deserialize(new StringReader(w.ToString()));
        }
    }

    class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }

    /// <summary>The state file ($VBOX_STANDIN_HOME/state.xml, by default ~/.config/VirtualBox-standin), shared
    /// between the web services and VBoxManage under a lock file.</summary>
    public static class Store
    {
        public static readonly string Home = Environment.GetEnvironmentVariable("VBOX_STANDIN_HOME")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "VirtualBox-standin");
        static readonly string StateFile = Path.Combine(Home, "state.xml");
        static readonly XmlSerializer Serializer = new XmlSerializer(typeof(State));

        public static readonly int Pid = Process.GetCurrentProcess().Id;

        public static bool Alive(int pid)
        {
            try { return !Process.GetProcessById(pid).HasExited; }
            catch (Exception) { return false; }
        }

        /// <summary>A machine lock "pid:session" holds while its process lives.</summary>
        public static bool LockHeld(string owner)
        {
            int pid;
            return !string.IsNullOrEmpty(owner) && int.TryParse(owner.Split(':')[0], out pid) && Alive(pid);
        }

        public static T Use<T>(Func<State, T> action)
        {
            Directory.CreateDirectory(Home);
            string lockFile = StateFile + ".lock";
            while (true)
            {
                try
                {
                    using (FileStream fs = new FileStream(lockFile, FileMode.CreateNew))
                    {
                        byte[] b = Encoding.ASCII.GetBytes(Pid.ToString());
                        fs.Write(b, 0, b.Length);
                    }
                    break;
                }
                catch (IOException)
                {
                    int owner;
                    string text = "";
                    try { text = File.ReadAllText(lockFile); } catch (IOException) { }
                    if (int.TryParse(text, out owner) && !Alive(owner))
                        File.Delete(lockFile);
                    else
                        Thread.Sleep(20);
                }
            }
            try
            {
                string before = File.Exists(StateFile) ? File.ReadAllText(StateFile) : null;
                State state = before != null ? (State)Serializer.Deserialize(new StringReader(before)) : Initial();
                T result = action(state);
                StringWriter w = new Utf8StringWriter();
                Serializer.Serialize(w, state);
                if (w.ToString() != before)
                {
                    File.WriteAllText(StateFile + ".new", w.ToString());
                    if (File.Exists(StateFile))
                        File.Delete(StateFile);
                    File.Move(StateFile + ".new", StateFile);
                }
                return result;
            }
            finally
            {
                File.Delete(lockFile);
            }
        }

        /// <summary>A fresh stand-in holds one powered-off machine for the VirtualBox SDK tests (003).</summary>
        static State Initial()
        {
            State state = new State { DefaultMachineFolder = Path.Combine(Home, "VMs") };
            state.Register(state.CreateMachine("AVAILABLE_VM_UNIT_TESTS", null, "Windows10", true));
            return state;
        }
    }
}
