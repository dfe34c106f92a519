// Stand-in for VirtualBox's command line tool (VBoxManage): the few commands the program runs (setproperty,
// hostonlyif, dhcpserver) and those the tests use to set up or inspect the stand-in's machines (createvm,
// list vms, showvminfo), working on the state shared with the web service (Program.cs).
using System;
using System.Collections.Generic;
using System.Linq;

namespace VBoxStandIn
{
    public static class Manage
    {
        public static int Run(string[] args)
        {
            try
            {
                string output = Store.Use(state => Command(state, args.ToList()));
                if (output != "")
                    Console.WriteLine(output);
                return 0;
            }
            catch (Exception e) when (e is VBoxError || e is ArgumentException || e is FormatException || e is System.IO.IOException)
            {
                Console.Error.WriteLine("VBoxManage: error: " + e.Message);
                return 1;
            }
        }

        /// <summary>Adds the next free host-only interface vboxnetN and returns its name.</summary>
        public static string CreateHostOnly(State state)
        {
            int n = 0;
            while (state.HostOnlyInterfaces.Any(h => h.Name == "vboxnet" + n))
                n++;
            state.HostOnlyInterfaces.Add(new HostOnlyInterface { Name = "vboxnet" + n });
            return "vboxnet" + n;
        }

        /// <summary>The value after an option such as "--ip", or the default when the option is absent.</summary>
        static string Option(List<string> args, string name, string fallback = null)
        {
            int i = args.IndexOf(name);
            if (i >= 0 && i + 1 < args.Count)
                return args[i + 1];
            return fallback ?? throw new VBoxError("missing option " + name);
        }

        static string Arg(List<string> args, int i) => i < args.Count ? args[i] : throw new VBoxError("missing argument (see the command's usage)");

        static string Command(State state, List<string> args)
        {
            switch (Arg(args, 0))
            {
                case "setproperty":
                    if (Arg(args, 1) != "websrvauthlibrary")
                        throw new VBoxError("Invalid parameter '" + args[1] + "'");
                    state.WebServiceAuthLibrary = Arg(args, 2);
                    return "";

                case "hostonlyif":
                    switch (Arg(args, 1))
                    {
                        case "create":
                            return "Interface '" + CreateHostOnly(state) + "' was successfully created";
                        case "ipconfig":
                            HostOnlyInterface h = state.HostOnlyInterfaces.FirstOrDefault(x => x.Name == Arg(args, 2))
                                ?? throw new VBoxError("could not find interface '" + args[2] + "'");
                            h.IP = Option(args, "--ip");
                            h.NetMask = Option(args, "--netmask", "255.255.255.0");
                            return "";
                    }
                    throw new VBoxError("Invalid parameter '" + args[1] + "'");

                case "dhcpserver":
                    string ifname = Option(args, "--ifname");
                    DhcpServer dhcp = state.DhcpServers.FirstOrDefault(x => x.Interface == ifname);
                    switch (Arg(args, 1))
                    {
                        case "add":
                            if (dhcp != null)
                                throw new VBoxError("DHCP server already exists for '" + ifname + "'");
                            state.DhcpServers.Add(dhcp = new DhcpServer { Interface = ifname });
                            break;
                        case "modify":
                            if (dhcp == null)
                                throw new VBoxError("DHCP server does not exist for '" + ifname + "'");
                            break;
                        default:
                            throw new VBoxError("Invalid parameter '" + args[1] + "'");
                    }
                    dhcp.IP = Option(args, "--ip", dhcp.IP);
                    dhcp.NetMask = Option(args, "--netmask", dhcp.NetMask);
                    dhcp.LowerIP = Option(args, "--lowerip", dhcp.LowerIP);
                    dhcp.UpperIP = Option(args, "--upperip", dhcp.UpperIP);
                    dhcp.Enabled = args.Contains("--enable") || (dhcp.Enabled && !args.Contains("--disable"));
                    return "";

                case "createvm":
                    string name = Option(args, "--name");
                    string baseFolder = Option(args, "--basefolder", state.DefaultMachineFolder);
                    Machine created = state.CreateMachine(name, System.IO.Path.Combine(baseFolder, name, name + ".vbox"), Option(args, "--ostype", "Other"), false);
                    if (args.Contains("--register"))
                        state.Register(created);
                    else
                    {
                        State.WriteSettings(created);
                        state.Machines.Remove(created);
                    }
                    return "Virtual machine '" + name + "' is created" + (created.Registered ? " and registered." : ".") +
                        "\nUUID: " + created.Id + "\nSettings file: '" + created.SettingsFile + "'";

                case "list":
                    if (Arg(args, 1) != "vms")
                        throw new VBoxError("Invalid parameter '" + args[1] + "'");
                    return string.Join("\n", state.Machines.Where(m => m.Registered).Select(m => "\"" + m.Name + "\" {" + m.Id + "}"));

                case "showvminfo":
                    Machine shown = state.FindRegistered(Arg(args, 1));
                    List<string> lines = new List<string>
                    {
                        "name=\"" + shown.Name + "\"", "UUID=\"" + shown.Id + "\"", "ostype=\"" + shown.OsType + "\"", "CfgFile=\"" + shown.SettingsFile + "\"",
                        "memory=" + shown.Config.MemorySize, "clipboard=\"" + shown.Config.ClipboardMode + "\"", "VMState=\"" + shown.State.ToLowerInvariant() + "\"",
                        "VideoMode=\"" + shown.VideoModeHint + "\""
                    };
                    lines.AddRange(shown.Config.Adapters.Where(n => n.Enabled).Select(n => "nic" + (n.Slot + 1) + "=\"" + n.AttachmentType.ToLowerInvariant() + "\""));
                    lines.AddRange(shown.Config.Attachments.Select(x => "\"" + x.Controller + "-" + x.Port + "-" + x.Device + "\"=\"" +
                        (x.Medium == "" ? "emptydrive" : state.FindMedium(x.Medium).Location) + "\""));
                    lines.AddRange(shown.Config.SharedFolders.Select(f => "SharedFolderName=\"" + f.Name + "\" SharedFolderPath=\"" + f.HostPath + "\""));
                    lines.AddRange(shown.Snapshots.Select(x => "SnapshotName=\"" + x.Name + "\" SnapshotUUID=\"" + x.Id + "\""));
                    lines.AddRange(shown.ExtraData.Select(x => "ExtraData \"" + x.Key + "\"=\"" + x.Value + "\""));
                    return string.Join("\n", lines);
            }
            throw new VBoxError("Invalid command '" + args[0] + "'");
        }
    }
}
