using RalmeNex.Shared.Models;
using System;


namespace RalmeNex.Shared.ExportFormatter
{
    /// <summary>
    /// Provides methods to export the test code.
    /// </summary>
    public interface IFormatter
    {
        /// <summary>
        /// Convert the beginning of the test suite
        /// </summary>
        /// <param name="suite">the test suite</param>
        /// <returns>the formatted string</returns>
        String GetStart(TestSuite suite);

        /// <summary>
        /// Convert the end of the test suite
        /// </summary>
        /// <returns>the formatted string</returns>
        String GetEnd();

        /// <summary>
        /// Gets the file extension of the export language
        /// </summary>
        /// <returns>the file extension</returns>
        String GetExtension();

        /// <summary>
        /// Formats one test case; the output sits between GetStart and GetEnd.
        /// </summary>
        String ExportTestCase(TestCase test);
    }
}
