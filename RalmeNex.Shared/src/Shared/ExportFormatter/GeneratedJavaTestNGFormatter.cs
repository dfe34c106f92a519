/*
 * Turns recorded browser test cases into Java source for a TestNG suite that drives a Selenium
 * RemoteWebDriver. GetStart emits the imports and opens a Java class holding shared settings and
 * helper methods. ExportTestCase emits one @Test method per test case, and GetEnd emits the
 * closing brace, so test methods are only valid when written between those two outputs. Each step
 * is rendered by looking up its type in a table of Java snippet templates. Brace placeholders in
 * the snippet are then replaced with values from the step, and string values are escaped as Java
 * and, where needed, XPath literals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalmeNex.Shared.Models;

namespace RalmeNex.Shared.ExportFormatter
{
    public class JavaTestNGFormatter : IFormatter
    {
        /// <summary>
        /// Maps a step type name to a Java snippet containing placeholders such as {selectorText}.
        /// Lookups are case-sensitive, so a recorded type must match a key exactly. A type with no
        /// entry produces no Java output.
        /// </summary>
        private Dictionary<string, string> stepTypes = new Dictionary<string, string>();

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each type can be registered only once here.
        /// The "change" and "mb_window_confirm" recordings have no entry of their own;
        /// ExportTestStep maps them to the derived keys registered below.
        /// </summary>
        public JavaTestNGFormatter()
        {
            // Loads the URL, then polls until document.readyState is 'complete'. The wait lasts up
            // to the generated class's timeout field, in seconds.
            stepTypes.Add("mb_navigate", @"
            webDriver.get({url});
            new WebDriverWait(webDriver, timeout).until(ExpectedConditions.jsReturnsValue(""return document.readyState ? document.readyState === 'complete' : false;""));
");

            stepTypes.Add("mb_waitpageload", @"
            new WebDriverWait(webDriver, timeout).until(ExpectedConditions.jsReturnsValue(""return document.readyState ? document.readyState === 'complete' : false;""));
");

            stepTypes.Add("mb_window_alert", @"
            new WebDriverWait(webDriver, timeout).until(ExpectedConditions.alertIsPresent());
            webDriver.switchTo().alert().accept();
");
            stepTypes.Add("mb_window_confirm_accept", @"
            new WebDriverWait(webDriver, timeout).until(ExpectedConditions.alertIsPresent());
            webDriver.switchTo().alert().accept();
");
            stepTypes.Add("mb_window_confirm_dismiss", @"
            new WebDriverWait(webDriver, timeout).until(ExpectedConditions.alertIsPresent());
            webDriver.switchTo().alert().dismiss();
");

            // Creates the screenshot folder if it is missing, then writes a PNG. The file is named
            // by the current epoch milliseconds, so each capture gets a new file rather than
            // overwriting the last.
            stepTypes.Add("mb_screenshot", @"        
            try {
                if (!Files.exists(Paths.get(screenshotPath))) {
                        Files.createDirectory(Paths.get(screenshotPath));
                }
                
                Files.write(Paths.get(screenshotPath, System.currentTimeMillis() + "".png""), ((TakesScreenshot)webDriver).getScreenshotAs(OutputType.BYTES));
            } catch (IOException e) {
            }
");

            stepTypes.Add("mouseout", @"
            (new Actions(webDriver)).moveByOffset(0, 0).build().perform();
");
            stepTypes.Add("mouseover", @"
            (new Actions(webDriver)).moveToElement(findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).build().perform();
");
            stepTypes.Add("mouseup", @"
            (new Actions(webDriver)).release(findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).build().perform();
");
            stepTypes.Add("MouseDown", @"
            (new Actions(webDriver)).clickAndHold(findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).build().perform();
");
            stepTypes.Add("focus", @"
            ((JavascriptExecutor)webDriver).executeScript(""arguments[0].focus();"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}));
");
            stepTypes.Add("blur", @"
            ((JavascriptExecutor)webDriver).executeScript(""arguments[0].blur();"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}));
");
            stepTypes.Add("keypress", @"
            findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).sendKeys({char});
");
            // The ternary is evaluated in the generated Java: key code 13 sends Enter, and every
            // other code sends Backspace.
            stepTypes.Add("keyup", @"
            findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).sendKeys({keycode} == 13 ? Keys.ENTER : Keys.BACK_SPACE);
");
            stepTypes.Add("input", @"
            findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).sendKeys({value});
");
            stepTypes.Add("click", @"
            findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).click();
");
            stepTypes.Add("dblclick", @"
            (new Actions(webDriver)).doubleClick(findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).build().perform();
");
            // Calls the selectFromDropDownByIndex helper that GetStart writes into the generated
            // class.
            stepTypes.Add("change_select", @"
            selectFromDropDownByIndex(findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), {index});
");
            stepTypes.Add("change_radio", @"
            findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).click();
");
            stepTypes.Add("change_checkbox", @"
            findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).click();
");
            stepTypes.Add("play", @"
            ((JavascriptExecutor)webDriver).executeScript(""arguments[0].play()"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}));
");
            stepTypes.Add("pause", @"
            ((JavascriptExecutor)webDriver).executeScript(""arguments[0].pause()"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}));
");
            // The volume arrives as a quoted decimal string and is turned into a number by
            // Double.parseDouble at test run time. The seeked and ratechange steps below handle
            // their values the same way.
            stepTypes.Add("volumechange", @"
            ((JavascriptExecutor)webDriver).executeScript(""arguments[0].volume = arguments[1];"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), Double.parseDouble({volume}));
");
            stepTypes.Add("ratechange", @"
            ((JavascriptExecutor)webDriver).executeScript(""arguments[0].playbackRate = arguments[1];"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), Double.parseDouble({playbackRate}));
");
            stepTypes.Add("seeked", @"
            ((JavascriptExecutor)webDriver).executeScript(""arguments[0].currentTime = arguments[1];"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), Double.parseDouble({currentTime}));
");
            // A response index above -1 switches the driver from the top document into that frame.
            // The index is also stored in currentFrameId so later findElement calls know where the
            // driver is. The assertion then requires at least one element whose text contains the
            // response text.
            stepTypes.Add("mb_text_select", @"
            if ({responseIndex} > -1) {
                webDriver.switchTo().defaultContent();
                webDriver.switchTo().frame({responseIndex});
                currentFrameId = {responseIndex};
            } else {
                webDriver.switchTo().defaultContent();
                currentFrameId = -1;
            }

            assertFalse(webDriver.findElements(By.xpath(""//*[contains(text(),"" + {responseText} + "")]"")).isEmpty());
");
            // Passes only if the recorded CSS selector matches at least one element in the current
            // context.
            stepTypes.Add("mb_element_select", @"
            assertFalse(webDriver.findElements(By.cssSelector({responseSelector})).isEmpty());
");
        }

        public string GetStart(TestSuite suite)
        {
            // In the generated findElement, windowId is a 1-based position in the window-handle
            // set, and frameId -1 means the top document. It switches window or frame only when
            // these differ from the cached fields. It then waits up to 10 seconds for the element
            // and returns null for an unknown selector type. selectFromDropDownByIndex clicks the
            // option directly on multi-select lists that have option children; otherwise it uses
            // Selenium's Select.
            return @"
import static org.testng.Assert.*;

import org.testng.annotations.Test;
import java.io.IOException;
import java.nio.file.*;
import java.util.Date;
import java.net.URL;
import java.util.*;
import java.util.concurrent.TimeUnit;
import org.openqa.selenium.*;
import org.openqa.selenium.chrome.*;
import org.openqa.selenium.firefox.*;
import org.openqa.selenium.edge.*;
import org.openqa.selenium.ie.*;
import org.openqa.selenium.interactions.Actions;
import org.openqa.selenium.support.ui.*;
import org.openqa.selenium.remote.RemoteWebDriver;

public class Suite
{
    // Change the hubUri to the Selenium Grid Url show inside RalmeNex's Selenium Tab
    private String hubUri = ""http://localhost:4444/wd/hub"";

    // Change the capabilities to specify the browser this test should run in
    private Capabilities capabilities = new ChromeOptions();

    // This is the timeout in seconds the webdriver will wait 
    private int timeout = 60;

    // This is the path where the webdriver will save the screenshots
    private String screenshotPath = Paths.get(System.getProperty(""user.home""), ""Screenshots"").toString();

    // This is the id of the current window
    private int currentWindowId = 1;

    // This is the id of the current frame
    private int currentFrameId = -1;

    private WebElement findElement(WebDriver webDriver, int windowId, int frameId, String selectorType, String selectorText)
    {
        if (windowId != currentWindowId)
        {
            Set<String> windows = webDriver.getWindowHandles();
            webDriver.switchTo().window(windows.toArray(new String[0])[windowId - 1]);
            currentWindowId = windowId;
        }

        if (frameId == -1)
        {
            webDriver.switchTo().defaultContent();
            currentFrameId = -1;
        }
        else if (currentFrameId != frameId)
        {
            webDriver.switchTo().defaultContent();
            webDriver.switchTo().frame(frameId);
            currentFrameId = frameId;
        }

        WebDriverWait wait = new WebDriverWait(webDriver, 10);

        switch (selectorType)
        {
            case ""css"":                    
                return wait.until(ExpectedConditions.presenceOfElementLocated(By.cssSelector(selectorText)));
            case ""id"":
            	return wait.until(ExpectedConditions.presenceOfElementLocated(By.id(selectorText)));
            case ""name"":
            	return wait.until(ExpectedConditions.presenceOfElementLocated(By.name(selectorText)));
            case ""class"":
            	return wait.until(ExpectedConditions.presenceOfElementLocated(By.className(selectorText)));
            case ""link"":
            	return wait.until(ExpectedConditions.presenceOfElementLocated(By.linkText(selectorText)));
            case ""tag"":
            	return wait.until(ExpectedConditions.presenceOfElementLocated(By.tagName(selectorText)));
            case ""xpath"":
            	return wait.until(ExpectedConditions.presenceOfElementLocated(By.xpath(selectorText)));
        }

        return null;
    }

    private void setAttribute(WebDriver webDriver, WebElement element, String attribute, String value)
    {
        JavascriptExecutor executor = (JavascriptExecutor)webDriver;
        executor.executeScript(""arguments[0].setAttribute(arguments[1], arguments[2])"", element, attribute, value);
    }

    private void selectFromDropDownByIndex(WebElement element, int index)
    {
        if (element.getAttribute(""multiple"") != null)
        {
            List<WebElement> optionElements = element.findElements(By.tagName(""option""));
            if (optionElements.size() > 0)
            {
                optionElements.get(index).click();
            }
            else
            {
                Select selectElement = new Select(element);
                selectElement.selectByIndex(index);
            }
        }
        else
        {
            Select selectElement = new Select(element);
            selectElement.selectByIndex(index);
        }
    }
";
        }

        /// <summary>
        /// Closes the class brace left open by GetStart's output.
        /// </summary>
        public string GetEnd()
        {
            return @"
}
";
        }

        public string GetExtension()
        {
            // Returned without a leading dot.
            return "java";
        }

        public string ExportTestCase(RalmeNex.Shared.Models.TestCase test)
        {
            StringBuilder b = new StringBuilder();
            // Every non-word character becomes an underscore, so a valid Java method name can be
            // built from any test name. For example, "1 login" becomes "1_login" here and
            // "_1_login" on the next line.
            string name = System.Text.RegularExpressions.Regex.Replace(test.Name, @"\W", "_");
            // Java identifiers cannot start with a digit, so an underscore is prefixed; an empty
            // name becomes "_".
            if (name.Length == 0 || char.IsDigit(name[0])) name = "_" + name;
            // A lone underscore is not a legal Java identifier in current Java, so it is widened
            // to two.
            if (name == "_") name = "__";
            // Each test opens its own RemoteWebDriver against hubUri with a 60-second implicit
            // wait. It also resets the window and frame trackers, because those are class fields
            // shared by every test in the suite.
            b.Append(@"
    @Test
    public void " + name + @"() throws Exception {
        WebDriver webDriver = new RemoteWebDriver(new URL(hubUri), capabilities);
        webDriver.manage().timeouts().implicitlyWait(60, TimeUnit.SECONDS);
        currentFrameId = -1;
        currentWindowId = 1;

        try {
");

            // Steps are emitted in recorded order; a step with no template contributes an empty
            // string.
            foreach (RalmeNex.Shared.Models.TestStep step in test.TestSteps)
            {
                b.Append(ExportTestStep(step));
            }

            // The finally block quits the browser session even when a step throws or an assertion
            // fails.
            b.Append(@"

        } finally { 
            webDriver.quit(); 
        }

    }
");
            return b.ToString();
        }

        private string ExportTestStep(RalmeNex.Shared.Models.TestStep step)
        {
            string stepName = step.Type;

            // Only select, radio and checkbox elements get a template. Any other element type
            // leaves the name as "change", which has no entry, so that step emits nothing.
            if (stepName.Equals("change"))
            {
                if (step.ActionData.Element.ElementType.Equals("select"))
                {
                    stepName = "change_select";
                }
                else if (step.ActionData.Element.ElementType.Equals("input-radio"))
                {
                    stepName = "change_radio";
                }
                else if (step.ActionData.Element.ElementType.Equals("input-checkbox"))
                {
                    stepName = "change_checkbox";
                }
            }
            else if (stepName.Equals("mb_window_confirm"))
            {
                // A response of exactly "1" accepts the confirm dialog; any other value dismisses
                // it.
                if (step.ActionData.Response.Equals("1"))
                {
                    stepName = "mb_window_confirm_accept";
                }
                else
                {
                    stepName = "mb_window_confirm_dismiss";
                }
            }

            if (this.stepTypes.ContainsKey(stepName))
            {
                // A keypress without a character would produce an empty sendKeys call, so it is
                // skipped entirely.
                if (stepName.Equals("keypress") && String.IsNullOrEmpty(step.ActionData.Data.Char))
                {
                    return String.Empty;
                }

                String exportString = this.stepTypes[stepName];

                // Each placeholder is filled only if the template contains it, so step data a
                // template does not use is never read. String values pass through
                // ToJavaStringLiteral, while integer ids and indexes are inserted as bare Java
                // literals.
                if (exportString.Contains("{url}"))
                {
                    exportString = exportString.Replace("{url}", ToJavaStringLiteral(step.ActionData.Url));
                }
                if (exportString.Contains("{windowId}"))
                {
                    // Inserted as an unquoted int, matching findElement's int parameters in the
                    // generated class.
                    exportString = exportString.Replace("{windowId}", step.ActionData.Element.Document.WindowId.ToString());
                }
                if (exportString.Contains("{frameId}"))
                {
                    // The document's Index becomes the frameId argument, which the generated
                    // findElement treats as the top document when it is -1.
                    exportString = exportString.Replace("{frameId}", step.ActionData.Element.Document.Index.ToString());
                }
                if (exportString.Contains("{selectorType}"))
                {
                    exportString = exportString.Replace("{selectorType}", ToJavaStringLiteral(step.ActionData.Element.Selector.SelectorType));
                }
                if (exportString.Contains("{selectorText}"))
                {
                    exportString = exportString.Replace("{selectorText}", ToJavaStringLiteral(step.ActionData.Element.Selector.SelectorText));
                }
                if (exportString.Contains("{char}"))
                {
                    exportString = exportString.Replace("{char}", ToJavaStringLiteral(step.ActionData.Data.Char));
                }
                if (exportString.Contains("{value}"))
                {
                    exportString = exportString.Replace("{value}", ToJavaStringLiteral(step.ActionData.Data.Value));
                }
                if (exportString.Contains("{elementType}"))
                {
                    exportString = exportString.Replace("{elementType}", ToJavaStringLiteral(step.ActionData.Element.ElementType));
                }
                if (exportString.Contains("{index}"))
                {
                    exportString = exportString.Replace("{index}", step.ActionData.Data.Index.ToString());
                }
                if (exportString.Contains("{volume}"))
                {
                    // The number's text form can use a comma as the decimal separator, which Java
                    // would reject. For example, 0,75 becomes "0.75", quoted so that
                    // Double.parseDouble receives a string.
                    exportString = exportString.Replace("{volume}", "\"" + step.ActionData.Data.Volume.ToString().Replace(",", ".") + "\"");
                }
                if (exportString.Contains("{playbackRate"))
                {
                    exportString = exportString.Replace("{playbackRate}", "\"" + step.ActionData.Data.PlaybackRate.ToString().Replace(",", ".") + "\"");
                }
                if (exportString.Contains("{currentTime}"))
                {
                    exportString = exportString.Replace("{currentTime}", "\"" + step.ActionData.Data.CurrentTime.ToString().Replace(",", ".") + "\"");
                }
                if (exportString.Contains("{responseText"))
                {
                    // The text is escaped twice. It first becomes an XPath literal, then a Java
                    // string, which the generated code concatenates into the XPath expression. For
                    // example, Bob's becomes "Bob's" in XPath, and the Java source holds
                    // "\"Bob's\"".
                    exportString = exportString.Replace("{responseText}", ToJavaStringLiteral(ToXPathLiteral(step.Response.Text ?? String.Empty)));
                }
                if (exportString.Contains("{responseSelector"))
                {
                    exportString = exportString.Replace("{responseSelector}", ToJavaStringLiteral(step.Response.Selector));
                }
                if (exportString.Contains("{responseIndex"))
                {
                    // Inserted unquoted, because the template both compares it with -1 and passes
                    // it to frame().
                    exportString = exportString.Replace("{responseIndex}", step.Response.Index.ToString());
                }
                if (exportString.Contains("{keycode"))
                {
                    exportString = exportString.Replace("{keycode}", step.ActionData.Data.KeyCode.ToString());
                }

                return exportString;
            }

            // Unknown step types produce no code rather than failing the export.
            return String.Empty;
        }

        /// <summary>
        /// Builds an XPath string literal, choosing a quote character the text does not contain.
        /// Text holding both kinds of quote is split on single quotes and joined with concat. For
        /// example, a'b"c becomes concat('a', "'", 'b"c').
        /// </summary>
        private static string ToXPathLiteral(string text)
        {
            if (!text.Contains("'")) return "'" + text + "'";
            if (!text.Contains("\"")) return "\"" + text + "\"";
            return "concat('" + text.Replace("'", "', \"'\", '") + "')";
        }

        /// <summary>
        /// Wraps any value in double quotes as Java source, escaping backslash, quote and the
        /// common whitespace escapes. A null value yields an empty Java string "".
        /// </summary>
        private static string ToJavaStringLiteral(object value)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in Convert.ToString(value) ?? String.Empty)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    // '{' is written as the octal escape \173, which Java still reads as '{'.
                    // Because placeholders are replaced one after another, this stops substituted
                    // text such as "{value}" from being taken for a placeholder by a later
                    // Replace.
                    case '{': sb.Append("\\173"); break;
                    default:
                        // Other control characters and DEL become three-digit octal escapes. For
                        // example, 0x1B is written as \033.
                        if (c < 0x20 || c == 0x7f)
                        {
                            sb.Append('\\').Append(Convert.ToString((int)c, 8).PadLeft(3, '0'));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.Append('"').ToString();
        }
    }
}
