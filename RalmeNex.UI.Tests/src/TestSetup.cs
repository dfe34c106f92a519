/*
 * Kills leftover browser, driver and helper processes by name, once before any test in this
 * namespace runs and once after all of them have finished, through NUnit's SetUpFixture one-time
 * hooks.
 */
using System;
using System.Diagnostics;
using RalmeNex.UI.Tests.Helpers;
using NUnit.Framework;

namespace RalmeNex.UI.Tests
{
    [SetUpFixture]
    public class TestSetup
    {
        [OneTimeSetUp]
        public void RunBeforeAnyTests()
        {
            CleanUp();
        }

        [OneTimeTearDown]
        public void RunAfterAnyTests()
        {
            CleanUp();
        }

        public void CleanUp()
        {
            CloseProcessesByName("chrome");
            CloseProcessesByName("java");
            CloseProcessesByName("chromedriver");
            CloseProcessesByName("geckodriver");
            CloseProcessesByName("firefox");
            CloseProcessesByName("vboxwebsrv");
            CloseProcessesByName("safari");
            CloseProcessesByName("iexplore");
        }

        public static void CloseProcessesByName(string name)
        {
            try
            {
                // Errors are swallowed at two levels: for each process, so one failed Kill (for
                // example on a process that has already exited) does not stop the rest, and around
                // the name lookup itself.
                foreach (var process in Process.GetProcessesByName(name))
                {
                    CloseProcess(process);
                }
            }
            catch (Exception)
            {
            }
        }

        static void CloseProcess(Process process)
        {
            try
            {
                process.Kill();
            }
            catch (Exception)
            {

            }
        }
    }
}
