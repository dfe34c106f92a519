/*
 * XML serialization classes for a test result report. A test-suite element holds results with a
 * list of test-case elements, each of which may carry a failure with a message and stack trace.
 * Separate environment and culture-info elements sit alongside these. Every attribute value,
 * including counts, times and success flags, is kept as a string, so values are written and read
 * without number or boolean conversion.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RalmeNex.Shared.Models
{
    [XmlRoot(ElementName = "environment")]
    public class TestEnvironment
    {
        [XmlAttribute(AttributeName = "ralmenex-version")]
        public string Ralmenexversion { get; set; }
    }

    [XmlRoot(ElementName = "culture-info")]
    public class Cultureinfo
    {
        [XmlAttribute(AttributeName = "current-culture")]
        public string Currentculture { get; set; }
        [XmlAttribute(AttributeName = "current-uiculture")]
        public string Currentuiculture { get; set; }
    }

    /// <summary>
    /// An XmlRoot name applies only when a class is the document root; when nested, the XmlElement
    /// name on the owning property sets the element name.
    /// </summary>
    [XmlRoot(ElementName = "test-case")]
    public class Testcase
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "executed")]
        public string Executed { get; set; }
        [XmlAttribute(AttributeName = "result")]
        public string Result { get; set; }
        [XmlAttribute(AttributeName = "success")]
        public string Success { get; set; }
        [XmlAttribute(AttributeName = "time")]
        public string Time { get; set; }
        [XmlAttribute(AttributeName = "asserts")]
        public string Asserts { get; set; }
        /// <summary>
        /// Left out of the output when null, as for a test case that did not fail.
        /// </summary>
        [XmlElement(ElementName = "failure")]
        public Failure Failure { get; set; }
    }

    [XmlRoot(ElementName = "failure")]
    public class Failure
    {
        [XmlElement(ElementName = "message")]
        public string Message { get; set; }
        [XmlElement(ElementName = "stack-trace")]
        public string Stacktrace { get; set; }
    }

    [XmlRoot(ElementName = "results")]
    public class Results
    {
        /// <summary>
        /// Each Testcase is written as a repeated test-case element directly inside results, with
        /// no extra wrapper element around the list.
        /// </summary>
        [XmlElement(ElementName = "test-case")]
        public List<Testcase> Testcase { get; set; }
    }

    [XmlRoot(ElementName = "test-suite")]
    public class Testsuite
    {
        [XmlElement(ElementName = "results")]
        public Results Results { get; set; }
        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "executed")]
        public string Executed { get; set; }
        [XmlAttribute(AttributeName = "result")]
        public string Result { get; set; }
        [XmlAttribute(AttributeName = "success")]
        public string Success { get; set; }
        [XmlAttribute(AttributeName = "time")]
        public string Time { get; set; }
        [XmlAttribute(AttributeName = "asserts")]
        public string Asserts { get; set; }
    }

}
