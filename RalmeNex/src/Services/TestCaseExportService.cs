/*
 * Wraps one code formatter chosen by export language. Start, per-case, end and extension requests
 * are forwarded to it unchanged, so all output text comes from that formatter.
 */
using RalmeNex.Shared.Enums;
using RalmeNex.Shared.ExportFormatter;
using RalmeNex.Shared.Models;
using System;

namespace RalmeNex.Services
{
    public class TestCaseExportService
    {
        /// <summary>
        /// Assigned exactly once in the constructor and never null once construction succeeds.
        /// </summary>
        private IFormatter formatter;

        /// <summary>
        /// The formatter is fixed for the life of the service. Any unlisted value, including a cast
        /// integer, throws NotSupportedException carrying the value's name; for example,
        /// (ExportLanguage)99 throws with message "99".
        /// </summary>
        public TestCaseExportService(ExportLanguage format) {
            switch (format) {
                case ExportLanguage.CSharp:
                    formatter = new CSharpFormatter();
                    break;
                case ExportLanguage.CSharp_Nunit:
                    formatter = new CSharpNunitFormatter();
                    break;
                case ExportLanguage.CSharp_VSTest:
                    formatter = new CSharpVSFormatter();
                    break;
                case ExportLanguage.Java:
                    formatter = new JavaFormatter();
                    break;
                case ExportLanguage.Java_JUnit:
                    formatter = new JavaJUnitFormatter();
                    break;
                case ExportLanguage.Java_TestNG:
                    formatter = new JavaTestNGFormatter();
                    break;
                case ExportLanguage.Node_Mocha:
                    formatter = new NodeMochaFormatter();
                    break;
                case ExportLanguage.Python:
                    formatter = new PythonFormatter();
                    break;
                case ExportLanguage.Ruby:
                    formatter = new RubyFormatter();
                    break;
                default:
                    throw new NotSupportedException(format.ToString());
            }
        }

        /// <summary>
        /// Like the three members after it, this one holds no state of its own and returns whatever
        /// the chosen formatter returns.
        /// </summary>
        public string GetStart(TestSuite suite) => formatter.GetStart(suite);

        public string ExportTestCase(TestCase test) => formatter.ExportTestCase(test);

        public string GetEnd() => formatter.GetEnd();

        public string GetExtension() => formatter.GetExtension();
    }
}
