using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared.Enums;
using System;

namespace RalmeNex.Unit.Tests.JobHost
{
    /// <summary>
    /// Test helper: runs Program.Main with the given arguments. When RALMENEX_TEST_EDITION names an
    /// edition, the test's own call sends it as ProgramVersionChanged right before the command line
    /// is handled, the way the unit tests send licensed editions; the licence check itself is not
    /// touched.
    /// </summary>
    public static class JobHost
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string edition = Environment.GetEnvironmentVariable("RALMENEX_TEST_EDITION");
            if (!string.IsNullOrEmpty(edition))
            {
                Bus<ProcessCommandLineArguments>.Instance.MessageRecieved += (sender, e) =>
                    Bus<ProgramVersionChanged>.Instance.SendMessage(null, new ProgramVersionChanged()
                    {
                        ProgramVersion = (ProgramVersion)Enum.Parse(typeof(ProgramVersion), edition),
                        TrialDaysLeft = 30,
                        CanGetUpdates = true,
                        CanDownloadUpdates = true
                    });
            }
            Program.Main(args);
        }
    }
}
