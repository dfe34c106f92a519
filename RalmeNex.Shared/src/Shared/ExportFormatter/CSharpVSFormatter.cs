/*
 * Turns recorded test steps into the source of an MSTest class that replays them in a browser
 * through Selenium's RemoteWebDriver. The constructor fills stepTypes with one C# code template
 * per step type, each holding {name} placeholders. ExportTestStep picks the template for a step,
 * fills the placeholders from the step's data and returns the code. GetStart emits the usings, the
 * class fields and the helpers the templates call, and leaves the class open. ExportTestCase wraps
 * a test's steps in one test method, and GetEnd closes the class and namespace, so the pieces only
 * compile when joined in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalmeNex.Shared.Models;

namespace RalmeNex.Shared.ExportFormatter
{
    /// <summary>
    /// Holds no state beyond the template table, which is filled once in the constructor and only
    /// read afterwards, so one instance can format any number of tests.
    /// </summary>
    public class CSharpVSFormatter : IFormatter
    {
        /// <summary>
        /// Keys are step types as ExportTestStep resolves them, including derived keys such as
        /// change_select and mb_window_confirm_accept. Values are C# statements with {placeholder}
        /// slots. The dictionary uses the default ordinal comparer, so keys match case-sensitively.
        /// </summary>
        private Dictionary<string, string> stepTypes = new Dictionary<string, string>();

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated key, so each step type may be
        /// registered only once here.
        /// </summary>
        public CSharpVSFormatter()
        {
            // Loads {url}, then polls document.readyState through JavaScript for up to 30 seconds
            // until it reads complete, compared in lower case.
            stepTypes.Add("mb_navigate", @"
                webDriver.Navigate().GoToUrl({url});
                (new WebDriverWait(webDriver, TimeSpan.FromSeconds(30))).Until(d =>
                {
                    var readyState = ((IJavaScriptExecutor)webDriver).ExecuteScript(""if (document.readyState) return document.readyState;"").ToString();
                    var response = readyState.ToLower();
                    return response == ""complete"";
                });
");
            // Uses the same readiness wait as mb_navigate but loads nothing, so it only waits for
            // the page already open.
            stepTypes.Add("mb_waitpageload", @"
                (new WebDriverWait(webDriver, TimeSpan.FromSeconds(30))).Until(d =>
                {
                    var readyState = ((IJavaScriptExecutor)webDriver).ExecuteScript(""if (document.readyState) return document.readyState;"").ToString();
                    var response = readyState.ToLower();
                    return response == ""complete"";
                });
");
            // Waits up to 5 seconds for an alert and accepts it. mb_window_confirm_accept below
            // emits the same lines.
            stepTypes.Add("mb_window_alert", @"
            (new WebDriverWait(webDriver, TimeSpan.FromSeconds(5))).Until(ExpectedConditions.AlertIsPresent());
            webDriver.SwitchTo().Alert().Accept();
");
            stepTypes.Add("mb_window_confirm_accept", @"
            (new WebDriverWait(webDriver, TimeSpan.FromSeconds(5))).Until(ExpectedConditions.AlertIsPresent());
            webDriver.SwitchTo().Alert().Accept();
");
            // ExportTestStep picks this key when a recorded confirm's response is anything other
            // than "1".
            stepTypes.Add("mb_window_confirm_dismiss", @"
            (new WebDriverWait(webDriver, TimeSpan.FromSeconds(5))).Until(ExpectedConditions.AlertIsPresent());
            webDriver.SwitchTo().Alert().Dismiss();
");
            // Creates the folder first if needed. The screenshot bytes are decoded and re-encoded
            // through System.Drawing and saved as a PNG named after the current DateTime.Now tick
            // count.
            stepTypes.Add("mb_screenshot", @"        
                if (!Directory.Exists(screenshotPath))
                    Directory.CreateDirectory(screenshotPath);
            
                using (var memStream = new MemoryStream(((ITakesScreenshot)webDriver).GetScreenshot().AsByteArray))
                {
                    new Bitmap(Image.FromStream(memStream)).Save(Path.Combine(screenshotPath, DateTime.Now.Ticks + "".png""), ImageFormat.Png);
                }
");
            // Moves the pointer by a zero offset from where it is, with no target element, so this
            // template needs none of the element placeholders.
            stepTypes.Add("mouseout", @"
                (new Actions(webDriver)).MoveByOffset(0, 0).Build().Perform();
");
            // Element steps share the generated FindElement call. ExportTestStep inserts windowId
            // and frameId as bare integers and the selector type and text as quoted string
            // literals.
            stepTypes.Add("mouseover", @"
                (new Actions(webDriver)).MoveToElement(FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).Build().Perform();
");
            stepTypes.Add("mouseup", @"
                (new Actions(webDriver)).Release(FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).Build().Perform();
");
            // The key is matched exactly, so only a step whose Type is spelled MouseDown with
            // these capitals reaches it.
            stepTypes.Add("MouseDown", @"
                (new Actions(webDriver)).ClickAndHold(FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).Build().Perform();
");
            // Runs the element's DOM focus method through JavaScript, with the found element
            // passed in as arguments[0]; blur below works the same way.
            stepTypes.Add("focus", @"
                ((IJavaScriptExecutor)webDriver).ExecuteScript(""arguments[0].focus();"", FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}));
");
            stepTypes.Add("blur", @"
                ((IJavaScriptExecutor)webDriver).ExecuteScript(""arguments[0].blur();"", FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}));
");
            // ExportTestStep skips this template when the recorded Char is null or empty, so
            // {char} always becomes a non-empty literal.
            stepTypes.Add("keypress", @"               
                FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).SendKeys({char});
");
            // {keycode} is inserted as an integer, so the generated line sends Keys.Enter for 13
            // and Keys.Backspace for any other code; for example 8 sends Backspace.
            stepTypes.Add("keyup", @"               
                FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).SendKeys({keycode} == 13 ? Keys.Enter : Keys.Backspace);
");
            stepTypes.Add("input", @"
                FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).SendKeys({value});
");
            stepTypes.Add("click", @"
                FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).Click();
");
            stepTypes.Add("dblclick", @"
                (new Actions(webDriver)).DoubleClick(FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).Build().Perform();
");
            // {index} becomes a bare integer that is passed to the generated
            // SelectFromDropDownByIndex.
            stepTypes.Add("change_select", @"
                SelectFromDropDownByIndex(FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), {index});
");
            // Radio and checkbox changes are replayed as a plain click on the element.
            stepTypes.Add("change_radio", @"
                FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).Click();
");
            stepTypes.Add("change_checkbox", @"
                FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).Click();
");
            // A change on an element that is not a select, radio or checkbox keeps this key and
            // types the recorded value again.
            stepTypes.Add("change", @"
                FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).SendKeys({value});
");
            stepTypes.Add("play", @"
                ((IJavaScriptExecutor)webDriver).ExecuteScript(""arguments[0].play()"", FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}));
");
            stepTypes.Add("pause", @"
                ((IJavaScriptExecutor)webDriver).ExecuteScript(""arguments[0].pause()"", FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}));
");
            // The value is sent as text and parsed to a number before the media property is set.
            stepTypes.Add("volumechange", @"
                ((IJavaScriptExecutor)webDriver).ExecuteScript(""arguments[0].volume = parseFloat(arguments[1]);"", FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), {volume});
");
            // As with volumechange, the rate arrives as a quoted string with a dot as its decimal
            // point, and parseFloat in the page turns it into a number.
            stepTypes.Add("ratechange", @"
                ((IJavaScriptExecutor)webDriver).ExecuteScript(""arguments[0].playbackRate = parseFloat(arguments[1]);"", FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), {playbackRate});
");
            // Sets the media element's currentTime to the recorded position, passed as a string in
            // the same way and parsed in the page.
            stepTypes.Add("seeked", @"
                ((IJavaScriptExecutor)webDriver).ExecuteScript(""arguments[0].currentTime = parseFloat(arguments[1]);"", FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), {currentTime});
");
            // Index -1 or lower searches the top document; otherwise the frame at that index,
            // entered from the top document, is searched, and currentFrameId is updated to match.
            // The text is split at apostrophes into an XPath concat(), so it may hold any quote.
            stepTypes.Add("mb_text_select", @"
                if ({responseIndex} > -1)
                {
                    webDriver.SwitchTo().DefaultContent();
                    webDriver.SwitchTo().Frame({responseIndex});
                    currentFrameId = {responseIndex};
                } 
                else
                {
                    webDriver.SwitchTo().DefaultContent();
                    currentFrameId = -1;
                }
                Assert.IsTrue(webDriver.FindElements(By.XPath(""//*[contains(text(),concat('"" + {responseText}.Replace(""'"", ""',\""'\"",'"") + ""',''))]"")).Count > 0, ""Text not found: "" + {responseText});
");
            // Fails the test through Assert.IsTrue when the recorded CSS selector matches no
            // element, naming the selector in the failure message.
            stepTypes.Add("mb_element_select", @"
                Assert.IsTrue(webDriver.FindElements(By.CssSelector({responseSelector})).Count > 0, ""Element not found: "" + {responseSelector});
");
        }

        /// <summary>
        /// Returns fixed text: the usings, the namespace, the opening of the Suite test class, its
        /// setting and tracking fields, and the helpers the step templates call.
        /// </summary>
        public string GetStart(TestSuite suite)
        {
            // The emitted FindElement treats window ids as 1-based positions in WindowHandles, so
            // id 2 picks the second handle. It switches windows only when the id differs from
            // currentWindowId. Frame -1 always returns to the top document, and any other index is
            // entered from the top document only when it differs from currentFrameId. Each lookup
            // waits up to 10 seconds, and an unknown selector type returns null.
            // SelectFromDropDownByIndex clicks the option at the index directly for a multiple
            // select that has options; otherwise it uses SelectElement.SelectByIndex.
            return @"
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Remote;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium.Interactions;
using SeleniumExtras.WaitHelpers;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Edge;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.IE;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Collections.ObjectModel;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace RalmeNex.Selenium.Test
{
    // Add a reference to Selenium.Webdriver, Selenium.Supports and DotNetSeleniumExtras.WaitHelpers to your project (using nuget)
    [TestClass]
    public class Suite
    {
        // Change the hubUri to the Selenium Grid Url show inside RalmeNex's Selenium Tab
        private Uri hubUri = new Uri(""http://localhost:4444/wd/hub"");

        // Change the capabilities to specify the browser this test should run in
        private ICapabilities capabilities = new ChromeOptions().ToCapabilities();

        // This is the timeout in seconds the webdriver will wait 
        private int timeout = 60;

        // This is the path where the webdriver will save the screenshots
        private string screenshotPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ""Screenshots"");

        // This is the id of the current window
        private int currentWindowId = 1;

        // This is the id of the current frame
        private int currentFrameId = -1;

        private IWebElement FindElement(IWebDriver webDriver, int windowId, int frameId, string selectorType, string selectorText)
        {
            if (windowId != currentWindowId)
            {
                ReadOnlyCollection<string> windows = webDriver.WindowHandles;
                webDriver.SwitchTo().Window(windows[windowId - 1]);
                currentWindowId = windowId;
            }

            if (frameId == -1)
            {
                webDriver.SwitchTo().DefaultContent();
                currentFrameId = -1;
            }
            else if (currentFrameId != frameId)
            {
                webDriver.SwitchTo().DefaultContent();
                webDriver.SwitchTo().Frame(frameId);
                currentFrameId = frameId;
            }

            var wait = new WebDriverWait(webDriver, TimeSpan.FromSeconds(10));

            switch (selectorType)
            {
                case ""css"":                    
                    return wait.Until(drv => drv.FindElement(By.CssSelector(selectorText)));
                case ""id"":
                    return wait.Until(drv => drv.FindElement(By.Id(selectorText)));
                case ""name"":
                    return wait.Until(drv => drv.FindElement(By.Name(selectorText)));
                case ""class"":
                    return wait.Until(drv => drv.FindElement(By.ClassName(selectorText)));
                case ""link"":
                    return wait.Until(drv => drv.FindElement(By.LinkText(selectorText)));
                case ""tag"":
                    return wait.Until(drv => drv.FindElement(By.TagName(selectorText)));
                case ""xpath"":
                    return wait.Until(drv => drv.FindElement(By.XPath(selectorText)));
            }

            return null;
        }

        private void SetAttribute(IWebDriver webDriver, IWebElement element, string attribute, string value)
        {
            IJavaScriptExecutor executor = (IJavaScriptExecutor)webDriver;
            executor.ExecuteScript(""arguments[0].setAttribute(arguments[1], arguments[2])"", element, attribute, value);
        }

        private void SelectFromDropDownByIndex(IWebElement element, int index)
        {
            if (element.GetAttribute(""multiple"") != null)
            {
                var optionElements = element.FindElements(By.TagName(""option""));
                if (optionElements.Count > 0)
                {
                    optionElements[index].Click();
                }
                else
                {
                    var selectElement = new SelectElement(element);
                    selectElement.SelectByIndex(index);
                }
            }
            else
            {
                var selectElement = new SelectElement(element);
                selectElement.SelectByIndex(index);
            }
        }

        ";
        }

        /// <summary>
        /// Closes the Suite class and then the namespace, both of which GetStart left open.
        /// </summary>
        public string GetEnd()
        {
            return @"
    }
}
";
        }

        /// <summary>
        /// Returns the extension for the generated text, without a leading dot.
        /// </summary>
        public string GetExtension()
        {
            return "cs";
        }

        /// <summary>
        /// Method names come from test names with every character other than a letter, digit or
        /// underscore replaced by an underscore, and a leading '_' before a digit or for an empty
        /// name. The driver is quit in finally whatever the outcome.
        /// </summary>
        public string ExportTestCase(TestCase test)
        {
            StringBuilder builder = new StringBuilder();
            // \W matches each non-word character, so every space or punctuation mark becomes its
            // own underscore; for example "Login page #2" becomes Login_page__2.
            string name = System.Text.RegularExpressions.Regex.Replace(test.Name, @"\W", "_");
            // For example "2 step" first becomes 2_step and then _2_step.
            if (name.Length == 0 || char.IsDigit(name[0])) name = "_" + name;
            // Each test method creates its own remote driver from the class's hubUri and
            // capabilities and sets the driver's implicit wait to the timeout field in seconds.
            builder.Append(@"
        [TestMethod]
        public void " + name + @"()
        {
            IWebDriver webDriver = new RemoteWebDriver(hubUri, capabilities);
            webDriver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(timeout);

            try
            {
");
            // Steps are emitted in recorded order. A step whose type has no template, or a
            // keypress without a character, adds an empty string and so leaves no line.
            foreach (TestStep step in test.TestSteps)
            {
                builder.Append(ExportTestStep(step));
            }

            builder.Append(@"
            }
            finally 
            { 
                webDriver.Quit(); 
            }
        }
");
            return builder.ToString();
        }

        /// <summary>
        /// Builds a regular C# string literal from any text. Null is treated as empty and gives a
        /// literal with nothing between the two quotes.
        /// </summary>
        private static string Quote(string value)
        {
            StringBuilder literal = new StringBuilder("\"");
            foreach (char c in value ?? string.Empty)
            {
                switch (c)
                {
                    // Doubling backslashes and escaping quotes keeps inserted text inside the
                    // literal; for example the text C:\x is written as "C:\\x".
                    case '\\': literal.Append("\\\\"); break;
                    case '"': literal.Append("\\\""); break;
                    case '\n': literal.Append("\\n"); break;
                    case '\r': literal.Append("\\r"); break;
                    case '\t': literal.Append("\\t"); break;
                    default:
                        if (c < ' ' || c == '\u0085' || c == '\u2028' || c == '\u2029')
                            literal.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            literal.Append(c);
                        break;
                }
            }
            return literal.Append('"').ToString();
        }

        /// <summary>
        /// Resolves the step's template key, then fills the placeholders in that template. It
        /// returns an empty string when no template matches.
        /// </summary>
        string ExportTestStep(TestStep step)
        {
            string type = step.Type;
            // A change step is split by the recorded element type. Any other element type keeps
            // the plain change key.
            if (type.Equals("change"))
            {
                // ElementType is compared exactly and case-sensitively against select, input-radio
                // and input-checkbox.
                if (step.ActionData.Element.ElementType.Equals("select"))
                    type = "change_select";
                else if (step.ActionData.Element.ElementType.Equals("input-radio"))
                    type = "change_radio";
                else if (step.ActionData.Element.ElementType.Equals("input-checkbox"))
                    type = "change_checkbox";
            }
            else if (type.Equals("mb_window_confirm"))
            {
                // A response of exactly "1" accepts the confirm; any other response, such as "0",
                // dismisses it.
                if (step.ActionData.Response.Equals("1"))
                    type = "mb_window_confirm_accept";
                else
                    type = "mb_window_confirm_dismiss";
            }

            // A type with no template falls through to the empty return at the end, so it is left
            // out of the test without failing the export.
            if(stepTypes.ContainsKey(type))
            {
                // This check runs before any placeholder is filled, so a keypress without a
                // character is dropped rather than sending an empty literal.
                if (type.Equals("keypress") && string.IsNullOrEmpty(step.ActionData.Data.Char))
                    return string.Empty;

                string statement = stepTypes[type];
                // Each replacement runs only when its placeholder is present, so the step's Url,
                // Element, Data or Response is read only when the template needs it. Replace
                // substitutes every occurrence of the placeholder.
                if (statement.Contains("{url}"))
                    statement = statement.Replace("{url}", Quote(step.ActionData.Url));
                // Window ids and frame indexes go in as bare integers to match the int parameters
                // of the generated FindElement. String values go through Quote.
                if (statement.Contains("{windowId}"))
                    statement = statement.Replace("{windowId}", step.ActionData.Element.Document.WindowId.ToString());
                if (statement.Contains("{frameId}"))
                    statement = statement.Replace("{frameId}", step.ActionData.Element.Document.Index.ToString());
                if (statement.Contains("{selectorType}"))
                    statement = statement.Replace("{selectorType}", Quote(step.ActionData.Element.Selector.SelectorType));
                if (statement.Contains("{selectorText}"))
                    statement = statement.Replace("{selectorText}", Quote(step.ActionData.Element.Selector.SelectorText));
                if (statement.Contains("{char}"))
                    statement = statement.Replace("{char}", Quote(step.ActionData.Data.Char));
                if (statement.Contains("{value}"))
                    statement = statement.Replace("{value}", Quote(step.ActionData.Data.Value));
                if (statement.Contains("{elementType}"))
                    statement = statement.Replace("{elementType}", Quote(step.ActionData.Element.ElementType));
                if (statement.Contains("{index}"))
                    statement = statement.Replace("{index}", step.ActionData.Data.Index.ToString());
                // The number is formatted in the current culture, so a comma decimal separator is
                // turned into a dot before quoting. For example 0,5 becomes "0.5", which
                // parseFloat in the page reads as 0.5.
                if (statement.Contains("{volume}"))
                    statement = statement.Replace("{volume}", Quote(step.ActionData.Data.Volume.ToString().Replace(",", ".")));
                if (statement.Contains("{playbackRate"))
                    statement = statement.Replace("{playbackRate}", Quote(step.ActionData.Data.PlaybackRate.ToString().Replace(",", ".")));
                if (statement.Contains("{currentTime}"))
                    statement = statement.Replace("{currentTime}", Quote(step.ActionData.Data.CurrentTime.ToString().Replace(",", ".")));
                // mb_text_select uses {responseText} twice, once in the XPath and once in the
                // failure message. Its trailing '' argument keeps concat at two or more arguments;
                // for example It's becomes concat('It',"'",'s','').
                if (statement.Contains("{responseText"))
                    statement = statement.Replace("{responseText}", Quote(step.Response.Text));
                if (statement.Contains("{responseSelector"))
                    statement = statement.Replace("{responseSelector}", Quote(step.Response.Selector));
                // {responseIndex} goes in as a bare integer in all three places it appears: the
                // comparison, the Frame call and the currentFrameId assignment.
                if (statement.Contains("{responseIndex"))
                    statement = statement.Replace("{responseIndex}", step.Response.Index.ToString());
                // {keycode} becomes an integer literal that the generated keyup line compares with
                // 13.
                if (statement.Contains("{keycode"))
                    statement = statement.Replace("{keycode}", step.ActionData.Data.KeyCode.ToString());
                return statement;
            }

            return string.Empty;
        }
    }
}
