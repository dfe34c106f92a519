using RalmeNex.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RalmeNex.Shared.ExportFormatter
{
    /// <summary>
    /// Builds a plain console program: GetStart emits a Main that calls every test case in suite
    /// order, followed by the shared helpers.
    /// </summary>
    public class CSharpFormatter : IFormatter
    {
        /**
         * Steptypes list
         * No element || no parameters
         * mb_navigate                  {url}
         * mb_waitpageload
         * mb_window_alert
         * mb_window_confirm_accept
         * mb_window_confirm_dismiss
         * mb_screenshot
         * 
         * With element
         * mouseout
         * mouseover
         * mouseup
         * MouseDown
         * focus
         * blur
         * keypress                     {char}
         * keyup                        {keycode}
         * input                        {value}
         * click
         * dblclick
         * change_select                {value} {index}
         * change_radio
         * change_checkbox
         * change                       {value} {index}
         * 
         **/

        private Dictionary<string, string> stepTypes = new Dictionary<string, string>();

        /// <summary>
        /// Same template set as the NUnit formatter, except that checks throw Exception instead of
        /// using Assert. This class has no plain "change" template.
        /// </summary>
        public CSharpFormatter()
        {
            stepTypes.Add("mb_navigate", @"
                webDriver.Navigate().GoToUrl({url});
                (new WebDriverWait(webDriver, TimeSpan.FromSeconds(30))).Until(d =>
                {
                    var readyState = ((IJavaScriptExecutor)webDriver).ExecuteScript(""if (document.readyState) return document.readyState;"").ToString();
                    var response = readyState.ToLower();
                    return response == ""complete"";
                });
");
            stepTypes.Add("mb_waitpageload", @"
                (new WebDriverWait(webDriver, TimeSpan.FromSeconds(30))).Until(d =>
                {
                    var readyState = ((IJavaScriptExecutor)webDriver).ExecuteScript(""if (document.readyState) return document.readyState;"").ToString();
                    var response = readyState.ToLower();
                    return response == ""complete"";
                });
");

            stepTypes.Add("mb_window_alert", @"
                (new WebDriverWait(webDriver, TimeSpan.FromSeconds(5))).Until(ExpectedConditions.AlertIsPresent());
                webDriver.SwitchTo().Alert().Accept();
");
            stepTypes.Add("mb_window_confirm_accept", @"
                (new WebDriverWait(webDriver, TimeSpan.FromSeconds(5))).Until(ExpectedConditions.AlertIsPresent());
                webDriver.SwitchTo().Alert().Accept();
");
            stepTypes.Add("mb_window_confirm_dismiss", @"
                (new WebDriverWait(webDriver, TimeSpan.FromSeconds(5))).Until(ExpectedConditions.AlertIsPresent());
                webDriver.SwitchTo().Alert().Dismiss();
");

            // Screenshot files are named by DateTime.Now.Ticks, so two shots in the same tick
            // would share a name.
            stepTypes.Add("mb_screenshot", @"        
                if (!Directory.Exists(screenshotPath))
                    Directory.CreateDirectory(screenshotPath);
            
                using (var memStream = new MemoryStream(((ITakesScreenshot)webDriver).GetScreenshot().AsByteArray))
                {
                    new Bitmap(Image.FromStream(memStream)).Save(Path.Combine(screenshotPath, DateTime.Now.Ticks + "".png""), ImageFormat.Png);
                }
");
            // MoveByOffset(0, 0) leaves the pointer where it is and ignores the recorded element.
            stepTypes.Add("mouseout", @"
                (new Actions(webDriver)).MoveByOffset(0, 0).Build().Perform();
");
            stepTypes.Add("mouseover", @"
                (new Actions(webDriver)).MoveToElement(FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).Build().Perform();
");
            stepTypes.Add("mouseup", @"
                (new Actions(webDriver)).Release(FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).Build().Perform();
");
            stepTypes.Add("MouseDown", @"
                (new Actions(webDriver)).ClickAndHold(FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).Build().Perform();
");
            stepTypes.Add("focus", @"
                ((IJavaScriptExecutor)webDriver).ExecuteScript(""arguments[0].focus();"", FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}));
");
            stepTypes.Add("blur", @"
                ((IJavaScriptExecutor)webDriver).ExecuteScript(""arguments[0].blur();"", FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}));
");
            stepTypes.Add("keypress", @"
                FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).SendKeys({char});
");
            // Key code 13 sends Enter and any other code sends Backspace.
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
            stepTypes.Add("change_select", @"
                SelectFromDropDownByIndex(FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), {index});
");
            stepTypes.Add("change_radio", @"
                FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).Click();
");
            stepTypes.Add("change_checkbox", @"
                FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).Click();
");
            stepTypes.Add("play", @"
                ((IJavaScriptExecutor)webDriver).ExecuteScript(""arguments[0].play()"", FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}));
");
            stepTypes.Add("pause", @"
                ((IJavaScriptExecutor)webDriver).ExecuteScript(""arguments[0].pause()"", FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}));
");
            // The value is passed as text and parsed to a number before the media property is set.
            stepTypes.Add("volumechange", @"
                ((IJavaScriptExecutor)webDriver).ExecuteScript(""arguments[0].volume = parseFloat(arguments[1]);"", FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), {volume});
");
            stepTypes.Add("ratechange", @"
                ((IJavaScriptExecutor)webDriver).ExecuteScript(""arguments[0].playbackRate = parseFloat(arguments[1]);"", FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), {playbackRate});
");
            stepTypes.Add("seeked", @"
                ((IJavaScriptExecutor)webDriver).ExecuteScript(""arguments[0].currentTime = parseFloat(arguments[1]);"", FindElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), {currentTime});
");
            // The frame is switched by index from the top document and currentFrameId is updated
            // to match, so later FindElement calls start from the right context.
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

                if (webDriver.FindElements(By.XPath(""//*[contains(text(),concat('"" + {responseText}.Replace(""'"", ""',\""'\"",'"") + ""',''))]"")).Count == 0)
                {
                    throw new Exception(""Text not found: "" + {responseText});
                }
");
            // The response selector is always matched as CSS.
            stepTypes.Add("mb_element_select", @"
                if (webDriver.FindElements(By.CssSelector({responseSelector})).Count == 0)
                {
                    throw new Exception(""Element not found: "" + {responseSelector});
                }
");
        }

        /// <summary>
        /// Main is generated inside the head, so the test cases must be the same ones later passed
        /// to ExportTestCase, or the calls will not compile.
        /// </summary>
        public string GetStart(TestSuite suite)
        {
            var head = @"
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

namespace RalmeNex.Selenium.Test
{
    // Add a reference to Selenium.Webdriver, Selenium.Supports and DotNetSeleniumExtras.WaitHelpers to your project (using nuget)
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

        /* Add this file as program.cs in a console application to run the test */
        static void Main(string[] args)
        {
            Suite suite = new Suite();";

            // The call names are built with ToIdentifier, so they match the methods that
            // ExportTestCase generates.
            foreach (TestCase c in suite.TestCases)
            {
                head = head + Environment.NewLine + "\n            suite." + ToIdentifier(c.Name) + "();";
            }
            head = head + Environment.NewLine + @"
        }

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

            return head;
        }

        public string GetEnd()
        {
            return @"
    }
}
";
        }

        public string GetExtension()
        {
            return "cs";
        }

        /// <summary>
        /// No Main-level handling exists, so one failing test throws out of Main and the later
        /// tests do not run. Quit still runs through finally.
        /// </summary>
        public string ExportTestCase(TestCase test)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(@"
        public void " + ToIdentifier(test.Name) + @"()
        {
            IWebDriver webDriver = new RemoteWebDriver(hubUri, capabilities);            
            webDriver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(timeout);
            currentFrameId = -1;
            currentWindowId = 1;

            try
            {
");

            foreach (TestStep step in test.TestSteps)
            {
                sb.Append(ExportTestStep(step));
            }

            sb.Append(@"
            }
            finally 
            { 
                webDriver.Quit(); 
            }
        }
");

            return sb.ToString();
        }

        private string ExportTestStep(TestStep step)
        {
            string newStepType = step.Type;
            // A "change" step on any other element type finds no template in this class and is
            // dropped.
            if (newStepType.Equals("change"))
            {
                if (step.ActionData.Element.ElementType.Equals("select"))
                {
                    newStepType = "change_select";
                }
                else if (step.ActionData.Element.ElementType.Equals("input-radio"))
                {
                    newStepType = "change_radio";
                }
                else if (step.ActionData.Element.ElementType.Equals("input-checkbox"))
                {
                    newStepType = "change_checkbox";
                }
            }
            else if (newStepType.Equals("mb_window_confirm"))
            {
                // Response "1" means accept. Any other value means dismiss.
                if (step.ActionData.Response.Equals("1"))
                {
                    newStepType = "mb_window_confirm_accept";
                }
                else
                {
                    newStepType = "mb_window_confirm_dismiss";
                }

            }
            if (stepTypes.ContainsKey(newStepType))
            {
                if (newStepType.Equals("keypress"))
                {
                    // Keypress steps without a character are dropped.
                    if(string.IsNullOrEmpty(step.ActionData.Data.Char))
                    {
                        return string.Empty;
                    }
                }

                string def = stepTypes[newStepType];
                if (def.Contains("{url}"))
                {
                    def = def.Replace("{url}", ToLiteral(step.ActionData.Url));
                }
                if (def.Contains("{windowId}"))
                {
                    def = def.Replace("{windowId}", step.ActionData.Element.Document.WindowId.ToString());
                }
                if (def.Contains("{frameId}"))
                {
                    def = def.Replace("{frameId}", step.ActionData.Element.Document.Index.ToString());
                }
                if (def.Contains("{selectorType}"))
                {
                    def = def.Replace("{selectorType}", ToLiteral(step.ActionData.Element.Selector.SelectorType));
                }
                if (def.Contains("{selectorText}"))
                {
                    def = def.Replace("{selectorText}", ToLiteral(step.ActionData.Element.Selector.SelectorText));
                }
                if (def.Contains("{char}"))
                {
                    def = def.Replace("{char}", ToLiteral(step.ActionData.Data.Char));
                }
                if (def.Contains("{value}"))
                {
                    def = def.Replace("{value}", ToLiteral(step.ActionData.Data.Value));
                }
                if (def.Contains("{elementType}"))
                {
                    def = def.Replace("{elementType}", ToLiteral(step.ActionData.Element.ElementType));
                }
                if (def.Contains("{index}"))
                {
                    def = def.Replace("{index}", step.ActionData.Data.Index.ToString());
                }
                if (def.Contains("{volume}"))
                {
                    // A comma is replaced with a dot so the number reads the same under any
                    // culture, for example 0,5 becomes "0.5".
                    def = def.Replace("{volume}", "\"" + step.ActionData.Data.Volume.ToString().Replace(",", ".") + "\"");
                }
                if (def.Contains("{playbackRate}"))
                {
                    def = def.Replace("{playbackRate}", "\"" + step.ActionData.Data.PlaybackRate.ToString().Replace(",", ".") + "\"");
                }
                if (def.Contains("{currentTime}"))
                {
                    def = def.Replace("{currentTime}", "\"" + step.ActionData.Data.CurrentTime.ToString().Replace(",", ".") + "\"");
                }

                // Response
                if (def.Contains("{responseText}"))
                {
                    def = def.Replace("{responseText}", ToLiteral(step.Response.Text));
                }
                if (def.Contains("{responseSelector}"))
                {
                    def = def.Replace("{responseSelector}", ToLiteral(step.Response.Selector));
                }
                if (def.Contains("{responseIndex}"))
                {
                    def = def.Replace("{responseIndex}", step.Response.Index.ToString());
                }
                if (def.Contains("{keycode}"))
                {
                    def = def.Replace("{keycode}", step.ActionData.Data.KeyCode.ToString());
                }

                return def;
            }

            return string.Empty;
        }

        /// <summary>
        /// Produces an escaped C# string literal. Null becomes "".
        /// </summary>
        private static string ToLiteral(object value)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in Convert.ToString(value))
            {
                if (c == '\\') sb.Append("\\\\");
                else if (c == '"') sb.Append("\\\"");
                else if (char.IsControl(c) || c == '\u2028' || c == '\u2029') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }

        /// <summary>
        /// Replaces every character that is not a letter, digit or underscore with '_'. A digit-led
        /// or empty result gets a leading '_', and a changed name gets a suffix from its hash.
        /// </summary>
        private static string ToIdentifier(string name)
        {
            var sb = new StringBuilder();
            foreach (char c in name)
            {
                sb.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            }
            if (sb.Length == 0 || char.IsDigit(sb[0])) sb.Insert(0, '_');
            if (sb.ToString() != name) sb.Append('_').Append(NameHash(name).ToString("x8"));
            return sb.ToString();
        }

        private static uint NameHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name)
            {
                h = unchecked((h ^ c) * 16777619);
            }
            return h;
        }
    }
}
