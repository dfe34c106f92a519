/*
 * Message carrying the raw array of command-line argument strings.
 */
namespace RalmeNex.MessageBus.Messages
{
    public class ProcessCommandLineArguments
    {
        public string[] CommandLineArgs { get; set; }
    }
}
