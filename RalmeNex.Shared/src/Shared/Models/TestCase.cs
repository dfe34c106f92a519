/*
 * Json.NET models for recorded test cases. A TestCase has an id, a name and a list of steps.
 * TestActionData describes one action with its element, page URL, window id and title, and a
 * response string. TestActionDataData holds action-specific values, such as a typed character and
 * caret position, a key code, media volume, current time and playback rate. JsonProperty names map
 * all of these to the snake_case or camelCase keys in the JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace RalmeNex.Shared.Models
{
    /// <summary>
    /// An action's JSON carries only the keys it needs; missing ones leave strings null and numbers
    /// 0.
    /// </summary>
    public class TestActionDataData
    {
        [JsonProperty(PropertyName = "char")]
        public string Char { get; set; }

        [JsonProperty(PropertyName = "caret_position")]
        public int CaretPosition { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        [JsonProperty(PropertyName = "volume")]
        public double Volume { get; set; }

        [JsonProperty(PropertyName = "current_time")]
        public double CurrentTime { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("playback_rate")]
        public double PlaybackRate { get; set; }       
        
        [JsonProperty("key_code")]
        public int KeyCode { get; set; }
    }

    public class TestActionData
    {
        [JsonProperty("element")]
        public TestElement Element { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("data")]
        public TestActionDataData Data { get; set; }

        [JsonProperty("window_id")]
        public int WindowId { get; set; }

        [JsonProperty("window_title")]
        public string WindowTitle { get; set; }
        
        [JsonProperty("response")]
        public string Response { get; set; }
    }


    [JsonObject]
    public class TestCase
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "testSteps")]
        public List<TestStep> TestSteps { get; set; }        
    }
    

    /// <summary>
    /// Response payload made of a text, a selector and an index, read from the "text", "selector"
    /// and "index" keys.
    /// </summary>
    [JsonObject]
    public class TestActionResponse
    {

        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }

        [JsonProperty(PropertyName = "selector")]
        public string Selector { get; set; }

        [JsonProperty(PropertyName = "index")]
        public int Index { get; set; }
    }
}
