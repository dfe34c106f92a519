/*
 * Exercises TestSuiteFileService only through the message bus. A save request for a temp file must
 * produce TestSuiteSaved and leave the file on disk. A load request for that file must then
 * produce TestSuiteAvailable with the same suite name. A load from a path that does not exist must
 * still answer with TestSuiteAvailable, so a failed load is reported through that same message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Services;
using RalmeNex.Shared.Models;
using NUnit.Framework;

namespace RalmeNex.Unit.Tests.Services
{
    [TestFixture]
    public class TestSuiteFileServiceTests
    {
        [Test]
        public void SaveAndLoadSuiteTest()
        {
            TestSuite suite = new TestSuite();
            suite.Name = "test suite";
            suite.Version = "9.3.2";

            suite.TestCases = new System.Collections.Generic.List<TestCase>();

            suite.TestCases.Add(new TestCase()
            {
                Id = 1,
                Name = "Test",
                TestSteps = new List<TestStep>()
            });

            // GetTempFileName creates a zero-byte file and returns its path, which becomes the
            // save target.
            string file = Path.GetTempFileName();

            // Nothing keeps a reference to the instance, so it can act only through bus handlers
            // it registers when it is constructed.
            new TestSuiteFileService();


            ManualResetEvent wait = new ManualResetEvent(false);
            
            EventHandler<BusEventArgs<TestSuiteSaved>> onSave = (object o, BusEventArgs<TestSuiteSaved> e) =>
            {   
                wait.Set();
            };


            Bus<TestSuiteSaved>.Instance.MessageRecieved += onSave;
            Bus<SaveTestSuiteRequested>.Instance.SendMessage(this, new SaveTestSuiteRequested()
            {
                Path = file,
                Suite = suite
            });

            // Waiting for the save to finish is needed before loading, because the load reads the
            // same file.
            wait.WaitOne();

            Bus<TestSuiteSaved>.Instance.MessageRecieved -= onSave;

            Assert.IsTrue(File.Exists(file));


            ManualResetEvent wait2 = new ManualResetEvent(false);
            EventHandler<BusEventArgs<TestSuiteAvailable>> onLoad = (object o, BusEventArgs<TestSuiteAvailable> e) =>
            {
                // Only Name is compared after the round trip. Version and the test cases are not
                // checked.
                Assert.AreEqual(suite.Name, e.Message.Suite.Name);
                wait2.Set();
            };

            Bus<TestSuiteAvailable>.Instance.MessageRecieved += onLoad;
            Bus<LoadTestSuiteRequested>.Instance.SendMessage(this, new LoadTestSuiteRequested() { Path = file });
            wait2.WaitOne();
            Bus<TestSuiteAvailable>.Instance.MessageRecieved -= onLoad;
        }

        [Test]
        public void FailedLoadTest()
        {
            new TestSuiteFileService();

            ManualResetEvent wait = new ManualResetEvent(false);

            EventHandler<BusEventArgs<TestSuiteAvailable>> onLoad = (object o, BusEventArgs<TestSuiteAvailable> e) =>
            {
                // The handler inspects nothing on the message. The test only needs one to arrive
                // for the invalid path.
                wait.Set();
            };

            Bus<TestSuiteAvailable>.Instance.MessageRecieved += onLoad;
            Bus<LoadTestSuiteRequested>.Instance.SendMessage(this, new LoadTestSuiteRequested() { Path = "invalid path" });
            wait.WaitOne();
            Bus<TestSuiteAvailable>.Instance.MessageRecieved -= onLoad;


        }
    }
}
