/*
 * Data models for test suites: JSON-mapped types for recorded steps and suite files, plus an XML
 * root for a test-result report. JSON attributes map the recorded data's lower-case and snake_case
 * keys to C# properties. NodeMochaFormatter reads TestStep through ActionData and Response, and
 * reads Element.Document and Element.Selector to build locator calls.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Xml.Serialization;

namespace RalmeNex.Shared.Models
{
    /// <summary>
    /// Root element test-results. The counts are kept as strings and copied as text, without
    /// parsing.
    /// </summary>
    [XmlRoot(ElementName = "test-results")]
    public class TestResults
    {
        [XmlElement(ElementName = "environment")]
        public TestEnvironment Environment { get; set; }
        [XmlElement(ElementName = "culture-info")]
        public Cultureinfo Cultureinfo { get; set; }
        [XmlElement(ElementName = "test-suite")]
        public Testsuite Testsuite { get; set; }
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "total")]
        public string Total { get; set; }
        [XmlAttribute(AttributeName = "errors")]
        public string Errors { get; set; }
        [XmlAttribute(AttributeName = "failures")]
        public string Failures { get; set; }
        [XmlAttribute(AttributeName = "not-run")]
        public string Notrun { get; set; }
        [XmlAttribute(AttributeName = "inconclusive")]
        public string Inconclusive { get; set; }
        [XmlAttribute(AttributeName = "ignored")]
        public string Ignored { get; set; }
        [XmlAttribute(AttributeName = "skipped")]
        public string Skipped { get; set; }
        [XmlAttribute(AttributeName = "invalid")]
        public string Invalid { get; set; }
        [XmlAttribute(AttributeName = "date")]

        public string Date { get; set; }
        [XmlAttribute(AttributeName = "time")]
        public string Time { get; set; }
    }


    [JsonObject]
    public class TestSelector
    {
        /// <summary>
        /// The generated findElement recognizes css, id, name, class, link, tag and xpath. Any
        /// other type yields a null element.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string SelectorType { get; set; }
        [JsonProperty(PropertyName = "selector")]
        public string SelectorText { get; set; }
    }

    [JsonObject]
    public class TestDocument
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
        /// <summary>
        /// The generated script reads WindowId as a 1-based window position and Index as the frame
        /// index, with -1 meaning the top document.
        /// </summary>
        [JsonProperty(PropertyName = "window_id")]
        public int WindowId { get; set; }
        [JsonProperty(PropertyName = "index")]
        public int Index { get; set; }
    }

    [JsonObject]
    public class TestRunConfiguration
    {
        [JsonProperty(PropertyName = "testBrowsers")]
        public List<string> TestBrowsers { get; set; }
    }


    [JsonObject]
    public class TestElement
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "document")]
        public TestDocument Document { get; set; }
        [JsonProperty(PropertyName = "selector")]
        public TestSelector Selector { get; set; }
        /// <summary>
        /// For change steps, select, input-radio and input-checkbox select the generated action.
        /// </summary>
        [JsonProperty("type")]
        public string ElementType { get; set; }
        [JsonProperty("type_counter")]
        public int TypeCounter { get; set; }
    }

    [JsonObject]
    public class TestStep : ICloneable
    {
        [JsonProperty(PropertyName = "action_class")]
        public TestActionClass ActionClass { get; set; }
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "sequence")]
        public int Sequence { get; set; }
        [JsonProperty("data")]
        public TestActionData ActionData { get; set; }
        [JsonProperty("response")]
        public TestActionResponse Response { get; set; }

        /// <summary>
        /// MemberwiseClone is shallow, so a clone shares ActionData and Response with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    [JsonObject]
    public class TestSuite
    {
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "testRunConfiguration")]
        public TestRunConfiguration TestRunConfiguration { get; set; }
        /// <summary>
        /// The JSON key testCases holds a list of strings. TestCases and Path are neither read from
        /// nor written to JSON.
        /// </summary>
        [JsonProperty(PropertyName = "testCases")]
        public List<string> TestCasesFiles { get; set; }
        [JsonIgnore]
        public List<TestCase> TestCases { get; set; }
        [JsonIgnore]
        public string Path { get; set; }
    }
}
