/*
 * Turns recorded test suites into a Ruby Test::Unit script that drives a remote Selenium
 * WebDriver. GetStart returns the header that opens class Suite with its helper methods.
 * ExportTestCase is called once per test case to add a test_ method, and GetEnd closes the class,
 * so the output must be joined in that order. ExportTestStep picks a template from stepTypes by
 * step type and fills its {placeholder} tokens; text values are escaped for Ruby double-quoted
 * strings and wrapped in them. The generated methods share window and frame state through @@ class
 * variables.
 */
using RalmeNex.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RalmeNex.Shared.ExportFormatter
{
    /// <summary>
    /// This formatter is for ruby exports
    /// </summary>
    public class RubyFormatter : IFormatter
    {
        /// <summary>
        /// This dictionary is for saving the current ruby test steps
        /// </summary>
        private Dictionary<string, string> stepTypes = new Dictionary<string, string>();


        /// <summary>
        /// This constructor fills the dictionary with the ruby test steps
        /// </summary>
        public RubyFormatter()
        {
            // Templates are indented twelve spaces to sit inside the begin block of each generated
            // method, and each one starts with a newline so every step lands on its own line.
            stepTypes.Add("mb_navigate", @"
            webDriver.get {url}
");
            // Emits only a blank line, so page-load steps produce no Ruby statement.
            stepTypes.Add("mb_waitpageload", @"
");

            // alert_present comes from the header. It returns once switch_to.alert succeeds, or
            // raises Selenium's error after @@timeout seconds.
            stepTypes.Add("mb_window_alert", @"
            alert_present(webDriver).accept()
");

            // Used for an mb_window_confirm step whose response is "1".
            stepTypes.Add("mb_window_confirm_accept", @"
            alert_present(webDriver).accept()
");

            // Used for an mb_window_confirm step with any other response; it dismisses the dialog.
            stepTypes.Add("mb_window_confirm_dismiss", @"
            alert_present(webDriver).dismiss()
");

            // File names use local time only to the minute (%Y%m%dT%H%M), and File.join places
            // them under @@screenshotPath.
            stepTypes.Add("mb_screenshot", @"  
            webDriver.save_screenshot(File.join(@@screenshotPath, Time.now.strftime(""%Y%m%dT%H%M"") + "".png""))
");


            // Moves the pointer by a zero offset from its current position, so no element is
            // looked up.
            stepTypes.Add("mouseout", @"
            webDriver.action.move_by_offset(0,0).perform()
");

            stepTypes.Add("mouseover", @"
            webDriver.action.move_to_element(findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).perform()
");

            stepTypes.Add("mouseup", @"
            webDriver.action.release(findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).perform()
");

            // The key is capitalised and the lookup is case sensitive, so only a step type of
            // exactly MouseDown matches.
            stepTypes.Add("MouseDown", @"
            webDriver.action.click_and_hold(findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).perform()
");

            stepTypes.Add("focus", @"
            webDriver.execute_script(""arguments[0].focus();"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}))
");

            stepTypes.Add("blur", @"
            webDriver.execute_script(""arguments[0].blur();"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}))
");

            // ExportTestStep skips keypress steps whose Char is null or empty, so send_keys always
            // receives text.
            stepTypes.Add("keypress", @"
            findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).send_keys({char})
");

            // Sends :enter when the recorded keycode is 13 and :backspace for every other code.
            stepTypes.Add("keyup", @"
            findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).send_keys({keycode} == 13 ? :enter : :backspace)
");

            stepTypes.Add("input", @"
            findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).send_keys({value})
");

            stepTypes.Add("click", @"
            findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).click()
");

            stepTypes.Add("dblclick", @"
            webDriver.action.double_click(findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).perform()
");

            // {index} is a bare integer passed to the header's selectFromDropDownByIndex.
            stepTypes.Add("change_select", @"
            selectFromDropDownByIndex(findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), {index})
");

            // Radio and checkbox changes are both replayed as one click on the element.
            stepTypes.Add("change_radio", @"
            findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).click()
");

            stepTypes.Add("change_checkbox", @"
            findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).click()
");

            stepTypes.Add("play", @"
            webDriver.execute_script(""arguments[0].play()"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}))
");

            stepTypes.Add("pause", @"
            webDriver.execute_script(""arguments[0].pause()"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}))
");

            // The value is parsed to a number in Ruby and assigned to the media element property.
            // For example, volume 0.5 gives "0.5".to_f.
            stepTypes.Add("volumechange", @"
            webDriver.execute_script(""arguments[0].volume = arguments[1];"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), {volume}.to_f)
");

            // {playbackRate} becomes a quoted string such as "1.5", and .to_f turns it into 1.5 at
            // run time.
            stepTypes.Add("ratechange", @"
            webDriver.execute_script(""arguments[0].playbackRate = arguments[1];"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), {playbackRate}.to_f)
");

            // currentTime is set in seconds, so "12.5".to_f seeks to twelve and a half seconds.
            stepTypes.Add("seeked", @"
            webDriver.execute_script(""arguments[0].currentTime = arguments[1];"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), {currentTime}.to_f)
");

            // The frame switch mirrors findElement and records the frame in @@currentFrameId.
            // Quoting for XPath happens at run time: gsub splits each single quote into a separate
            // concat argument, so it's becomes concat('it',"'",'s',''). The assert passes if any
            // element matches.
            stepTypes.Add("mb_text_select", @"
            if {responseIndex} > -1
                webDriver.switch_to.default_content
                webDriver.switch_to.frame {responseIndex}
                @@currentFrameId = {responseIndex}
            else
                webDriver.switch_to.default_content
                @@currentFrameId = -1
            end
            assert webDriver.find_elements(:xpath=> ""//*[contains(text(),concat('"" + {responseText}.gsub(""'"", ""',\""'\"",'"") + ""',''))]"").length > 0
");

            // {responseSelector} is a double-quoted CSS selector; the assert needs at least one
            // match.
            stepTypes.Add("mb_element_select", @"
            assert webDriver.find_elements(:css=>{responseSelector}).length > 0
");
        }

        /// <summary>
        /// This method returns the script start code
        /// </summary>
        /// <param name="suite"></param>
        /// <returns></returns>
        public string GetStart(TestSuite suite)
        {
            // The header opens class Suite. The @@ class variables, including the current window
            // and frame ids, are shared by every test method of the class, which sets the ids back
            // at its start. alert_present retries switch_to.alert every half second until an alert
            // is present; after @@timeout seconds the last try raises. findElement treats windowId
            // as 1-based and frameId -1 as the top document.
            string start = @"
require 'rubygems'
require 'selenium-webdriver'
require 'net/http'
require 'test/unit'

class Suite < Test::Unit::TestCase

    # Change the hubUri to the Selenium Grid Url show inside RalmeNex's Selenium Tab
    @@hubUri = ""http://localhost:4444/wd/hub"";

    # Change the capabilities to specify the browser this test should run in
    @@capabilities = Selenium::WebDriver::Remote::Capabilities.chrome()

    # This is the timeout in seconds the webdriver will wait 
    @@timeout = 60

    # This is the path where the webdriver will save the screenshots
    @@screenshotPath = ENV['USERPROFILE']

    # This is the id of the current window
    @@currentWindowId = 1;

    # This is the id of the current frame
    @@currentFrameId = -1

    def findElement(webDriver, windowId, frameId, selectorType, selectorText)
        if windowId != @@currentWindowId
            windows = webDriver.window_handles
            webDriver.switch_to.window windows[windowId - 1]
            @@currentWindowId = windowId
        end

        if frameId == -1
            webDriver.switch_to.default_content
            @@currentFrameId = -1
        elsif @@currentFrameId != frameId
            webDriver.switch_to.default_content
            webDriver.switch_to.frame frameId
            @@currentFrameId = frameId
        end

        if selectorType == 'css'
            return Selenium::WebDriver::Wait.new(timeout: @@timeout).until { webDriver.find_element(:css=>selectorText) }
        elsif selectorType == 'id'
            return Selenium::WebDriver::Wait.new(timeout: @@timeout).until { webDriver.find_element(:id=>selectorText) }
        elsif selectorType == 'name'
            return Selenium::WebDriver::Wait.new(timeout: @@timeout).until { webDriver.find_element(:name=>selectorText) }
        elsif selectorType ==  'class'
            return Selenium::WebDriver::Wait.new(timeout: @@timeout).until { webDriver.find_element(:class=>selectorText) }
        elsif selectorType ==  'link'
            return Selenium::WebDriver::Wait.new(timeout: @@timeout).until { webDriver.find_element(:link_text=>selectorText) }
        elsif selectorType ==  'tag'
            return Selenium::WebDriver::Wait.new(timeout: @@timeout).until { webDriver.find_element(:tag_name=>selectorText) }
        elsif selectorType ==  'xpath'
            return Selenium::WebDriver::Wait.new(timeout: @@timeout).until { webDriver.find_element(:xpath=>selectorText) }
        end

        return nil
    end

    def setAttribute(webDriver, element, attribute, value)
        webDriver.execute_script('arguments[0].setAttribute(arguments[1], arguments[2])', element, attribute, value)
    end

    def selectFromDropDownByIndex(element, index)
        if element.attribute('multiple') != nil
            optionElements = element.find_elements(:tag_name=>'option')
            if optionElements.length > 0
                optionElements[index].click()
            else
                Selenium::WebDriver::Support::Select.new(element).select_by(:index, index)
            end
        else
            Selenium::WebDriver::Support::Select.new(element).select_by(:index, index)
        end
    end

    def alert_present(webDriver)
        status = true
        deadline = Time.now + @@timeout
        while (status)
            alert = webDriver.switch_to.alert rescue ""exception happened""
            if (alert == ""exception happened"")
                status = true
                alert = ""nothing happened""
                return webDriver.switch_to.alert if Time.now > deadline
                sleep 0.5
            else
                return alert
            end
        end
    end
";
            // In the header, findElement's Wait.until retries find_element until it returns an
            // element or @@timeout seconds pass, and it then raises. An unrecognised selectorType
            // makes findElement return nil.
            return start;
        }

        /// <summary>
        /// This method returns the script end code
        /// </summary>
        /// <returns></returns>
        public string GetEnd()
        {
            // Closes class Suite, which GetStart opened, after the last test method.
            string end = @"
end
";
            return end;
        }

        /// <summary>
        /// Returned without a leading dot.
        /// </summary>
        public string GetExtension() { return "rb"; }

        /// <summary>
        /// This method returns the testcase in ruby code
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        public string ExportTestCase(TestCase test)
        {
            // Class variables keep whatever the previous test left in them, while a new driver
            // starts in its first window at the top document. Resetting both ids here keeps
            // findElement's comparisons in step with the fresh driver. ensure quits the driver
            // even when a step raises.
            StringBuilder builder = new StringBuilder();

            // Add testcase method start
            builder.Append(@"
    def test_" + ToIdentifier(test.Name) + @"() 

        webDriver = Selenium::WebDriver.for :remote, url: @@hubUri, desired_capabilities: @@capabilities
        webDriver.manage.timeouts.implicit_wait = @@timeout
        @@currentFrameId = -1
        @@currentWindowId = 1

        begin

");
            // Add testcase steps
            foreach (TestStep step in test.TestSteps)
            {
                // Unsupported steps contribute an empty string, and Ruby accepts an empty begin
                // body, so no placeholder statement is needed.
                builder.Append(ExportTestStep(step));
            }

            // Add testcase method end
            builder.Append(@"

        ensure
            webDriver.quit()
        end

    end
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
            // step.Type must be non-null because Equals is called on it. Only change and
            // mb_window_confirm steps are mapped to a more specific key.
            string type = step.Type;

            if (type.Equals("change"))
            {
                // A change on any other element type stays change, which has no template, and so
                // it produces no code.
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
                // A response of "1" selects accept; anything else selects dismiss.
                if (step.ActionData.Response.Equals("1"))
                {
                    type = "mb_window_confirm_accept";
                }
                else
                {
                    type = "mb_window_confirm_dismiss";
                }
            }

            // Types without a template return the empty string at the end.
            if (stepTypes.ContainsKey(type))
            {
                if (type.Equals("keypress") && String.IsNullOrEmpty(step.ActionData.Data.Char))
                {
                    return String.Empty;
                }

                string script = stepTypes[type];

                if (script.Contains("{url}"))
                {
                    script = script.Replace("{url}", "\"" + Escape(step.ActionData.Url) + "\"");
                }

                // Inserted as a bare integer; findElement treats it as 1-based.
                if (script.Contains("{windowId}"))
                {
                    script = script.Replace("{windowId}", step.ActionData.Element.Document.WindowId.ToString());
                }

                if (script.Contains("{frameId}"))
                {
                    script = script.Replace("{frameId}", step.ActionData.Element.Document.Index.ToString());
                }

                if (script.Contains("{selectorType}"))
                {
                    // Selector type and text are inserted as escaped, double-quoted strings that
                    // findElement compares and uses.
                    script = script.Replace("{selectorType}", "\"" + Escape(step.ActionData.Element.Selector.SelectorType) + "\"");
                }

                if (script.Contains("{selectorText}"))
                {
                    script = script.Replace("{selectorText}", "\"" + Escape(step.ActionData.Element.Selector.SelectorText) + "\"");
                }

                if (script.Contains("{char}"))
                {
                    script = script.Replace("{char}", "\"" + Escape(step.ActionData.Data.Char) + "\"");
                }

                if (script.Contains("{value}"))
                {
                    script = script.Replace("{value}", "\"" + Escape(step.ActionData.Data.Value) + "\"");
                }

                if (script.Contains("{elementType}"))
                {
                    script = script.Replace("{elementType}", "\"" + Escape(step.ActionData.Element.ElementType) + "\"");
                }

                if (script.Contains("{index}"))
                {
                    // A bare integer, because the helper indexes with it.
                    script = script.Replace("{index}", step.ActionData.Data.Index.ToString());
                }

                if (script.Contains("{volume}"))
                {
                    // ToString follows the current culture, so 0,5 is turned into "0.5" before
                    // .to_f reads it.
                    script = script.Replace("{volume}", "\"" +  step.ActionData.Data.Volume.ToString().Replace(",", ".") + "\"");
                }

                if (script.Contains("{playbackRate"))
                {
                    script = script.Replace("{playbackRate}", "\"" + step.ActionData.Data.PlaybackRate.ToString().Replace(",", ".") + "\"");
                }

                if (script.Contains("{currentTime}"))
                {
                    script = script.Replace("{currentTime}", "\"" + step.ActionData.Data.CurrentTime.ToString().Replace(",", ".") + "\"");
                }

                if (script.Contains("{responseText"))
                {
                    // Here the text only becomes a Ruby string literal, and a null Text becomes
                    // "". XPath quoting is done later by the gsub in the mb_text_select template.
                    script = script.Replace("{responseText}", "\"" + Escape(step.Response.Text) + "\"");
                }

                if (script.Contains("{responseSelector"))
                {
                    script = script.Replace("{responseSelector}", "\"" + Escape(step.Response.Selector) + "\"");
                }

                if (script.Contains("{responseIndex"))
                {
                    // Inserted unquoted in all three places of mb_text_select; -1 selects the top
                    // document.
                    script = script.Replace("{responseIndex}", step.Response.Index.ToString());
                }

                if (script.Contains("{keycode"))
                {
                    // Left as a bare integer for the == 13 test in the keyup template.
                    script = script.Replace("{keycode}", step.ActionData.Data.KeyCode.ToString());
                }

                return script;
            }

            return String.Empty;
        }

        /// <summary>
        /// This method escapes a value for use inside a ruby double quoted string literal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string Escape(string value)
        {
            // Escapes text for a double-quoted Ruby literal. Backslash, double quote and # get a
            // backslash, the # so that #{...} is not interpolated. \n, \r and \t become escapes,
            // other control characters and DEL become \xNN, and single quotes need no escape. For
            // example, a"#{b} gives a\"\#{b}.
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value ?? String.Empty)
            {
                switch (c)
                {
                    case '\\': escaped.Append("\\\\"); break;
                    case '"': escaped.Append("\\\""); break;
                    case '#': escaped.Append("\\#"); break;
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
            // Maps every character other than a letter, digit or underscore to an underscore. A
            // name starting with a digit, such as 1st, still gives a valid method name, test_1st,
            // because of the prefix.
            StringBuilder identifier = new StringBuilder();
            foreach (char c in name ?? String.Empty)
            {
                identifier.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            }
            return identifier.ToString();
        }
    }
}
