/*
 * Turns recorded test suites into a Python unittest script that drives a remote Selenium
 * WebDriver. GetStart returns the module header, which opens the Suite class and defines its
 * helper methods. ExportTestCase is called once per test case and adds an indented test_ method,
 * and GetEnd adds the module-level runner, so the three outputs must be joined in that order.
 * ExportTestCase renders each step through ExportTestStep, which picks a template from stepTypes
 * by step type and fills its {placeholder} tokens from the step's action data or response. Text
 * values go through Escape and are wrapped in single quotes, so they land inside Python string
 * literals.
 */
using RalmeNex.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RalmeNex.Shared.ExportFormatter
{
    /// <summary>
    /// This formatter is for python exports
    /// </summary>
    public class PythonFormatter : IFormatter
    {
        /// <summary>
        /// This dictionary is for saving the current python test steps
        /// </summary>
        private Dictionary<string, string> stepTypes = new Dictionary<string, string>();
        
        /// <summary>
        /// This constructor fills the dictionary with the pyhton test steps
        /// </summary>
        public PythonFormatter()
        {
            // Every template starts with a newline and indents its code by twelve spaces. That
            // places it inside the try block that ExportTestCase opens within a
            // four-space-indented method. Most keys equal a recorded TestStep.Type; the change_
            // and mb_window_confirm_ keys are derived by ExportTestStep.
            stepTypes.Add("mb_navigate", @"
            self.webDriver.get({url})
");
            // Emits only a blank line, so a page-load step generates no Python statement.
            stepTypes.Add("mb_waitpageload", @"
");

            // Waits up to self.timeout seconds for an alert to appear and then accepts it.
            stepTypes.Add("mb_window_alert", @"
            WebDriverWait(self.webDriver, self.timeout).until(EC.alert_is_present())
            self.webDriver.switch_to.alert.accept()
");

            // ExportTestStep chooses this key for an mb_window_confirm step whose response is "1".
            stepTypes.Add("mb_window_confirm_accept", @"
            WebDriverWait(self.webDriver, self.timeout).until(EC.alert_is_present())
            self.webDriver.switch_to.alert.accept()
");

            // Chosen for an mb_window_confirm step with any response other than "1"; it dismisses
            // the dialog instead of accepting it.
            stepTypes.Add("mb_window_confirm_dismiss", @"
            WebDriverWait(self.webDriver, self.timeout).until(EC.alert_is_present())
            self.webDriver.switch_to.alert.dismiss()
");

            // Names each file by the local time to the second (%Y%m%d%H%M%S) plus .png and places
            // it under screenshotPath from the header.
            stepTypes.Add("mb_screenshot", @"  
            self.webDriver.get_screenshot_as_file(os.path.join(self.screenshotPath, datetime.now().strftime('%Y%m%d%H%M%S') + '.png'))
");

            // Moves the pointer by a zero offset from where it already is, so this action has no
            // target element and no element placeholders.
            stepTypes.Add("mouseout", @"
            ActionChains(self.webDriver).move_by_offset(0,0).perform()
");

            // findElement first switches window and frame as needed and waits for the element, and
            // only then does the action chain move onto it.
            stepTypes.Add("mouseover", @"
            ActionChains(self.webDriver).move_to_element(self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).perform()
");

            stepTypes.Add("mouseup", @"
            ActionChains(self.webDriver).release(self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).perform()
");

            // Unlike the other keys this one is capitalised, and the dictionary lookup is case
            // sensitive, so only a step type of exactly MouseDown selects it.
            stepTypes.Add("MouseDown", @"
            ActionChains(self.webDriver).click_and_hold(self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).perform()
");

            // Focus and blur are applied by running JavaScript on the found element, not through
            // driver input events.
            stepTypes.Add("focus", @"
            self.webDriver.execute_script('arguments[0].focus();', self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}))
");

            stepTypes.Add("blur", @"
            self.webDriver.execute_script('arguments[0].blur();', self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}))
");

            // ExportTestStep returns nothing for a keypress whose Char is null or empty, so this
            // send_keys always gets at least one character.
            stepTypes.Add("keypress", @"
            self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).send_keys({char})
");

            // Only two keys are reproduced: keycode 13 sends Enter and any other code sends
            // Backspace, so keycode 65, for example, still sends Backspace.
            stepTypes.Add("keyup", @"
            self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).send_keys(Keys.ENTER if {keycode} == 13 else Keys.BACKSPACE)
");

            // {value} becomes one quoted, escaped Python string, so the whole recorded value is
            // typed in a single send_keys call.
            stepTypes.Add("input", @"
            self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).send_keys({value})
");

            stepTypes.Add("click", @"
            self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).click()
");

            stepTypes.Add("dblclick", @"
            ActionChains(self.webDriver).double_click(self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).perform()
");

            // {index} is the raw integer Data.Index, and selectFromDropDownByIndex in the header
            // uses it to pick the option.
            stepTypes.Add("change_select", @"
            self.selectFromDropDownByIndex(self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), {index})
");

            // Radio and checkbox changes are both replayed as a single click, which selects a
            // radio button or toggles a checkbox.
            stepTypes.Add("change_radio", @"
            self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).click()
");

            stepTypes.Add("change_checkbox", @"
            self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).click()
");

            // Play and pause call the media element's own methods through JavaScript.
            stepTypes.Add("play", @"
            self.webDriver.execute_script('arguments[0].play()', self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}))
");

            stepTypes.Add("pause", @"
            self.webDriver.execute_script('arguments[0].pause()', self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}))
");

            // The value is parsed to a number in Python and assigned to the media element property.
            // For example, volume 0.5 gives float('0.5').
            stepTypes.Add("volumechange", @"
            self.webDriver.execute_script('arguments[0].volume = arguments[1];', self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), float({volume}))
");

            // Works like volumechange: a rate of 1.5 is inserted as '1.5' and passed on as
            // float('1.5').
            stepTypes.Add("ratechange", @"
            self.webDriver.execute_script('arguments[0].playbackRate = arguments[1];', self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), float({playbackRate}))
");

            // Assigns the media element's currentTime in seconds, so a recorded 12.5 seeks to
            // twelve and a half seconds.
            stepTypes.Add("seeked", @"
            self.webDriver.execute_script('arguments[0].currentTime = arguments[1];', self.findElement(self.webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), float({currentTime}))
");

            // A responseIndex above -1 switches from the top document into the frame at that
            // index, and -1 returns to the top document. The stored currentFrameId is what
            // findElement compares against later. The assert passes when at least one element's
            // text contains responseText.
            stepTypes.Add("mb_text_select", @"
            if {responseIndex} > -1:
                self.webDriver.switch_to.default_content()
                self.webDriver.switch_to.frame({responseIndex})
                self.currentFrameId = {responseIndex}
            else:
                self.webDriver.switch_to.default_content()
                self.currentFrameId = -1

            assert len(self.webDriver.find_elements_by_xpath('//*[contains(text(),concat(""{responseText}"",""""))]')) > 0
");

            // responseSelector is inserted as a quoted CSS selector; the assert passes if at least
            // one element matches in the current window and frame.
            stepTypes.Add("mb_element_select", @"
            assert len(self.webDriver.find_elements_by_css_selector({responseSelector})) > 0
");
        }

        /// <summary>
        /// This method returns the script start code
        /// </summary>
        /// <param name="suite"></param>
        /// <returns></returns>
        public string GetStart(TestSuite suite)
        {
            // The header opens class Suite. Each test method appended after it is indented four
            // spaces so it stays inside the class, and GetEnd then adds module-level code.
            // currentWindowId and currentFrameId are class attributes until the generated code
            // first assigns them on the instance. findElement treats windowId as 1-based
            // (windows[windowId - 1]) and frameId -1 as the top document.
            string start = @"
from selenium import webdriver
from selenium.webdriver.common.by import By
from selenium.webdriver.common.keys import Keys
from selenium.webdriver.support.ui import WebDriverWait
from selenium.webdriver.support.ui import Select
from selenium.webdriver.support import expected_conditions as EC
from selenium.webdriver.common.desired_capabilities import DesiredCapabilities
from selenium.webdriver.common.action_chains import ActionChains
import time, unittest, os
from datetime import datetime

class Suite(unittest.TestCase):

    # Change the hubUri to the Selenium Grid Url show inside RalmeNex's Selenium Tab
    hubUri = ""http://localhost:4444/wd/hub"";

    # Change the capabilities to specify the browser this test should run in
    capabilities = DesiredCapabilities.CHROME

    # This is the timeout in seconds the webdriver will wait 
    timeout = 60

    # This is the path where the webdriver will save the screenshots
    screenshotPath = os.path.expanduser('~/Documents/RalmeNex')

    # This is the id of the current window
    currentWindowId = 1;

    # This is the id of the current frame
    currentFrameId = -1

    def findElement(self, webDriver, windowId, frameId, selectorType, selectorText):
        if windowId != self.currentWindowId:
            windows = webDriver.window_handles
            webDriver.switch_to.window(windows[windowId - 1])
            self.currentWindowId = windowId

        if frameId == -1:
            webDriver.switch_to.default_content()
            self.currentFrameId = -1
        elif self.currentFrameId != frameId:
            webDriver.switch_to.default_content()
            webDriver.switch_to.frame(frameId)
            self.currentFrameId = frameId
    
        if selectorType == 'css':
            return WebDriverWait(webDriver, self.timeout).until(EC.presence_of_element_located((By.CSS_SELECTOR, selectorText)))
        elif selectorType == 'id':
            return WebDriverWait(webDriver, self.timeout).until(EC.presence_of_element_located((By.ID ,selectorText)))
        elif selectorType == 'name':
            return WebDriverWait(webDriver, self.timeout).until(EC.presence_of_element_located((By.NAME, selectorText)))
        elif selectorType ==  'class':
            return WebDriverWait(webDriver, self.timeout).until(EC.presence_of_element_located((By.CLASS_NAME, selectorText)))
        elif selectorType ==  'link':
            return WebDriverWait(webDriver, self.timeout).until(EC.presence_of_element_located((By.LINK_TEXT, selectorText)))
        elif selectorType ==  'tag':
            return WebDriverWait(webDriver, self.timeout).until(EC.presence_of_element_located((By.TAG_NAME, selectorText)))
        elif selectorType ==  'xpath':
            return WebDriverWait(webDriver, self.timeout).until(EC.presence_of_element_located((By.XPATH, selectorText)))

        return None

    def setAttribute(self, webDriver, element, attribute, value):
        webDriver.execute_script('arguments[0].setAttribute(arguments[1], arguments[2])', element, attribute, value)

    def selectFromDropDownByIndex(self, element, index):
        if element.get_attribute('multiple') != None:
            optionElements = element.find_elements(By.TAG_NAME, 'option')
            if len(optionElements) > 0:
                optionElements[index].click()
            else:
                Select(element).select_by_index(index)
        else:
            Select(element).select_by_index(index)

";
            // In the header, selectFromDropDownByIndex clicks the option at index directly when
            // the element has a multiple attribute and contains option elements. Otherwise it uses
            // Select.select_by_index, and change_select steps pass the recorded Data.Index to it.
            return start;
        }

        /// <summary>
        /// This method returns the script end code
        /// </summary>
        /// <returns></returns>
        public string GetEnd()
        {
            // This text starts at column 0, so it falls outside the Suite class body and runs
            // unittest.main() only when the file is executed directly.
            string end = @"
if __name__ == '__main__':
    unittest.main()
";
            return end;
        }

        /// <summary>
        /// Returned without a leading dot.
        /// </summary>
        public string GetExtension() { return "py"; }

        /// <summary>
        /// This method returns the testcase in python code
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        public string ExportTestCase(TestCase test)
        {
            // Each test case becomes one test_ method that creates its own remote driver, runs
            // every step inside try, and quits the driver in finally, so a failing step still
            // closes the browser session.
            StringBuilder builder = new StringBuilder();

            // Add testcase method start
            builder.Append(@"
    def test_" + ToIdentifier(test.Name) + @"(self): 
        self.webDriver = webdriver.Remote(command_executor=self.hubUri, desired_capabilities=self.capabilities)
        self.webDriver.implicitly_wait(self.timeout)

        try:
            pass

");
            // Add testcase steps
            foreach (TestStep step in test.TestSteps)
            {
                // Steps with no template, and keypresses without a character, add an empty string.
                // The pass written above keeps the try block valid Python even when no step adds
                // any code.
                builder.Append(ExportTestStep(step));
            }

            // Add testcase method end
            builder.Append(@"

        finally:
            self.webDriver.quit(); 
");

            return builder.ToString();
        }

        /// <summary>
        /// This method returns the code of a single step
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        private string ExportTestStep(TestStep step)
        {
            // step.Type must be non-null because Equals is called on it. Only the change and
            // mb_window_confirm types are refined before the lookup.
            string type = step.Type;

            if (type.Equals("change"))
            {
                // A change on any other element type keeps the type change, which has no template,
                // so that step yields no code.
                if (step.ActionData.Element.ElementType.Equals("select"))
                {
                    type = "change_select";
                }
                else if (step.ActionData.Element.ElementType.Equals("input-radio"))
                {
                    type = "change_radio";
                }
                else if (step.ActionData.Element.ElementType.Equals("input-checkbox"))
                {
                    type = "change_checkbox";
                }
            }
            else if (type.Equals("mb_window_confirm"))
            {
                // A response of "1" selects accept; any other value, such as "0", selects dismiss.
                if (step.ActionData.Response.Equals("1"))
                {
                    type = "mb_window_confirm_accept";
                }
                else
                {
                    type = "mb_window_confirm_dismiss";
                }
            }

            // Types without a template fall through to the empty string at the end, so those
            // recorded events are left out of the script.
            if (stepTypes.ContainsKey(type))
            {
                if (type.Equals("keypress") && String.IsNullOrEmpty(step.ActionData.Data.Char))
                {
                    return String.Empty;
                }

                string script = stepTypes[type];

                // Each token is replaced only when the template contains it, so templates without
                // element tokens never read ActionData.Element. Replace swaps every occurrence of
                // a token, not just the first.
                if (script.Contains("{url}"))
                {
                    script = script.Replace("{url}", "'" + Escape(step.ActionData.Url) + "'");
                }

                // Window and frame ids are inserted as bare integers. For example, WindowId 2 and
                // Index -1 give findElement(self.webDriver, 2, -1, ...), which is the second
                // window's top document.
                if (script.Contains("{windowId}"))
                {
                    script = script.Replace("{windowId}", step.ActionData.Element.Document.WindowId.ToString());
                }

                if (script.Contains("{frameId}"))
                {
                    script = script.Replace("{frameId}", step.ActionData.Element.Document.Index.ToString());
                }

                // Selector strings are escaped and single-quoted, so the selector text a[href='x']
                // becomes 'a[href=\'x\']' in the script.
                if (script.Contains("{selectorType}"))
                {
                    script = script.Replace("{selectorType}", "'" + Escape(step.ActionData.Element.Selector.SelectorType) + "'");
                }

                if (script.Contains("{selectorText}"))
                {
                    script = script.Replace("{selectorText}", "'" + Escape(step.ActionData.Element.Selector.SelectorText) + "'");
                }

                if (script.Contains("{char}"))
                {
                    script = script.Replace("{char}", "'" + Escape(step.ActionData.Data.Char) + "'");
                }

                if (script.Contains("{value}"))
                {
                    script = script.Replace("{value}", "'" + Escape(step.ActionData.Data.Value) + "'");
                }

                if (script.Contains("{elementType}"))
                {
                    script = script.Replace("{elementType}", "'" + Escape(step.ActionData.Element.ElementType) + "'");
                }

                if (script.Contains("{index}"))
                {
                    // Inserted unquoted, because the helper indexes a list with it.
                    script = script.Replace("{index}", step.ActionData.Data.Index.ToString());
                }

                if (script.Contains("{volume}"))
                {
                    // ToString uses the current culture, so 0.5 may print as 0,5. The comma is
                    // turned into a dot and the result is quoted, giving '0.5', which float() in
                    // the template parses.
                    script = script.Replace("{volume}", "'" +  step.ActionData.Data.Volume.ToString().Replace(",", ".") + "'");
                }

                if (script.Contains("{playbackRate"))
                {
                    script = script.Replace("{playbackRate}", "'" + step.ActionData.Data.PlaybackRate.ToString().Replace(",", ".") + "'");
                }

                if (script.Contains("{currentTime}"))
                {
                    script = script.Replace("{currentTime}", "'" + step.ActionData.Data.CurrentTime.ToString().Replace(",", ".") + "'");
                }

                // For example, the text say "hi" ends up as the XPath concat("say
                // ",'"',"hi",'"',"",""). The Escape call turns each quote into a backslash escape
                // so the surrounding Python literal stays intact.
                if (script.Contains("{responseText"))
                {
                    // No quotes are added here, because the template already encloses this token
                    // in double quotes inside an XPath concat(). Each " in the text is split out
                    // as the separate argument '"', so it cannot end the XPath string.
                    script = script.Replace("{responseText}", Escape((step.Response.Text ?? String.Empty).Replace("\"", "\",'\"',\"")));
                }

                if (script.Contains("{responseSelector"))
                {
                    script = script.Replace("{responseSelector}", "'" + Escape(step.Response.Selector) + "'");
                }

                // responseIndex appears unquoted in three places of mb_text_select; a value of 0,
                // for example, gives if 0 > -1 and switches to the first frame.
                if (script.Contains("{responseIndex"))
                {
                    script = script.Replace("{responseIndex}", step.Response.Index.ToString());
                }

                // keycode stays a bare integer so the keyup template can compare it with 13.
                if (script.Contains("{keycode"))
                {
                    script = script.Replace("{keycode}", step.ActionData.Data.KeyCode.ToString());
                }

                return script;
            }

            return String.Empty;
        }

        /// <summary>
        /// This method escapes a value for use inside a python string literal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string Escape(string value)
        {
            // Output is meant to sit between quotes that the caller adds. Backslash, both quote
            // kinds, \n, \r and \t get backslash escapes. Other control characters and DEL become
            // \xNN, so char 1 gives \x01. All other characters, non-ASCII ones included, are
            // copied unchanged, and a null value gives an empty string.
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value ?? String.Empty)
            {
                switch (c)
                {
                    case '\\': escaped.Append("\\\\"); break;
                    case '\'': escaped.Append("\\'"); break;
                    case '"': escaped.Append("\\\""); break;
                    case '\n': escaped.Append("\\n"); break;
                    case '\r': escaped.Append("\\r"); break;
                    case '\t': escaped.Append("\\t"); break;
                    default:
                        if (c < ' ' || c == '\x7f') escaped.AppendFormat("\\x{0:x2}", (int)c);
                        else escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// This method turns a testcase name into a method name part
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string ToIdentifier(string name)
        {
            // Every character that is not a letter, digit or underscore becomes an underscore, so
            // "Login test #2" gives Login_test__2. A null or empty name gives an empty string, and
            // the method is then named just test_.
            StringBuilder identifier = new StringBuilder();
            foreach (char c in name ?? String.Empty)
            {
                identifier.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            }
            return identifier.ToString();
        }
    }
}
