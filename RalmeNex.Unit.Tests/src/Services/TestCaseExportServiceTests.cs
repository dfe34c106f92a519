/*
 * Runs each ExportLanguage except Unknown through TestCaseExportService, using a suite that has
 * one test case and no steps. For every language it requires non-empty text from GetStart,
 * ExportTestCase, GetEnd and GetExtension. Only the presence of output is checked, not its
 * content.
 */
using System.Collections.Generic;
using System.Linq;
using RalmeNex.Services;
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.Models;
using NUnit.Framework;

namespace RalmeNex.Unit.Tests.Services
{
    [TestFixture]
    public class TestCaseExportServiceTests
    {
        private TestSuite CreateSampleTestSuite()
        {
            TestSuite suite = new TestSuite
            {
                Name = "Suite Name",
                TestCases = new List<TestCase>()
            };

            TestCase c = new TestCase();
            c.Name = "Test for Test";
            // An empty step list rather than null, so the export has to handle a case with no
            // steps.
            c.TestSteps = new List<TestStep>();

            suite.TestCases.Add(c);
            return suite;
        }

        [Test]
        public void TestCaseExportServiceTest()
        {

            // Looping over the enum's values means any language added to ExportLanguage is covered
            // automatically.
            foreach (ExportLanguage enumvalue in System.Enum.GetValues(typeof(ExportLanguage)))
            {
                if (enumvalue == ExportLanguage.Unknown)
                {
                    continue;
                }
                // Each language gets its own service and its own sample suite.
                TestCaseExportService service = new TestCaseExportService(enumvalue);
                TestSuite suite = CreateSampleTestSuite();
                Assert.IsFalse(string.IsNullOrEmpty(service.GetStart(suite)));
                Assert.IsFalse(string.IsNullOrEmpty(service.ExportTestCase(suite.TestCases.First())));
                Assert.IsFalse(string.IsNullOrEmpty(service.GetEnd()));
                Assert.IsFalse(string.IsNullOrEmpty(service.GetExtension()));
            }
        }
    }
}
