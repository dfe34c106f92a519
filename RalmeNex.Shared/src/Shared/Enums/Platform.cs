/*
 * Operating systems valued 0 to 4; the other names are aliases, so Enum.Parse of "OSX" gives Mac
 * and of "Gtk" gives Linux.
 */
namespace RalmeNex.Shared.Enums
{
    /// <summary>
    /// Represents the operating system
    /// </summary>
    public enum Platform
    {
        Windows,
        Linux,
        Mac,
        Web,
        Android,
        WINDOWS = Windows,
        Win = Windows,
        UWP = Windows,
        LINUX = Linux,
        Gtk = Linux,
        GTK = Linux,
        MAC = Mac,
        Mac64 = Mac,
        mac_os = Mac,
        MAC_OS = Mac,
        Mac_OS = Mac,
        OSX = Mac,
        ipad_os = Mac,
    }
}
