/*
 * Turns recorded test steps into the source of a single Java class, Suite, that replays them on a
 * Selenium Grid through RemoteWebDriver. The constructor fills stepTypes with Java statement
 * templates keyed by step type. ExportTestStep resolves a step's key, fills the {placeholder}
 * slots from the step's data and returns the code. GetStart emits the imports, the fields, a main
 * that calls each test in suite order, and the helpers the templates use, leaving the class open.
 * ExportTestCase emits one method per test, and GetEnd closes the class. MethodName serves both
 * main and the test methods, so each call matches its declaration.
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
    /// read afterwards.
    /// </summary>
    public class JavaFormatter : IFormatter
    {
        /// <summary>
        /// Keys are resolved step types, matched case-sensitively. This table has no plain change
        /// entry, so a change on an element that is not a select, radio or checkbox produces no
        /// code.
        /// </summary>
        private Dictionary<string, string> stepTypes = new Dictionary<string, string>();

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each step type may be added only once.
        /// </summary>
        public JavaFormatter()
        {
            // Loads {url}, then waits up to timeout seconds while the script returns false. The
            // script returns true only once document.readyState exists and equals complete.
            stepTypes.Add("mb_navigate", @"
            webDriver.get({url});
            new WebDriverWait(webDriver, timeout).until(ExpectedConditions.jsReturnsValue(""return document.readyState ? document.readyState === 'complete' : false;""));
");
            stepTypes.Add("mb_waitpageload", @"
            new WebDriverWait(webDriver, timeout).until(ExpectedConditions.jsReturnsValue(""return document.readyState ? document.readyState === 'complete' : false;""));
");
            // Waits up to timeout seconds for an alert and accepts it. mb_window_confirm_accept
            // emits the same lines.
            stepTypes.Add("mb_window_alert", @"
            new WebDriverWait(webDriver, timeout).until(ExpectedConditions.alertIsPresent());
            webDriver.switchTo().alert().accept();
");
            stepTypes.Add("mb_window_confirm_accept", @"
            new WebDriverWait(webDriver, timeout).until(ExpectedConditions.alertIsPresent());
            webDriver.switchTo().alert().accept();
");
            // ExportTestStep picks this key when the recorded confirm response is not "1".
            stepTypes.Add("mb_window_confirm_dismiss", @"
            new WebDriverWait(webDriver, timeout).until(ExpectedConditions.alertIsPresent());
            webDriver.switchTo().alert().dismiss();
");
            // Creates the folder if it is missing, then writes the PNG bytes under the current
            // millisecond count. An IOException from either step is caught and ignored, so a
            // failed screenshot does not stop the test.
            stepTypes.Add("mb_screenshot", @"        
            try {
                if (!Files.exists(Paths.get(screenshotPath))) {
                        Files.createDirectory(Paths.get(screenshotPath));
                }
                
                Files.write(Paths.get(screenshotPath, System.currentTimeMillis() + "".png""), ((TakesScreenshot)webDriver).getScreenshotAs(OutputType.BYTES));
            } catch (IOException e) {
            }
");
            // Moves the pointer by a zero offset with no target element, so this template needs
            // none of the element placeholders.
            stepTypes.Add("mouseout", @"
            (new Actions(webDriver)).moveByOffset(0, 0).build().perform();
");
            // Element templates share the findElement call. The window id and frame index go in as
            // int literals and the selector type and text as quoted Java strings.
            stepTypes.Add("mouseover", @"
            (new Actions(webDriver)).moveToElement(findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).build().perform();
");
            stepTypes.Add("mouseup", @"
            (new Actions(webDriver)).release(findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).build().perform();
");
            // The key is matched exactly, so only a step whose Type is spelled MouseDown with
            // these capitals uses it.
            stepTypes.Add("MouseDown", @"
            (new Actions(webDriver)).clickAndHold(findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText})).build().perform();
");
            stepTypes.Add("focus", @"
            ((JavascriptExecutor)webDriver).executeScript(""arguments[0].focus();"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}));
");
            stepTypes.Add("blur", @"
            ((JavascriptExecutor)webDriver).executeScript(""arguments[0].blur();"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}));
");
            // ExportTestStep leaves this template out when Char is null or empty.
            stepTypes.Add("keypress", @"
            findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).sendKeys({char});
");
            // {keycode} becomes an int literal: 13 sends ENTER and any other code sends
            // BACK_SPACE; for example 8 gives BACK_SPACE.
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
            // {index} becomes an int literal. The emitted selectFromDropDownByIndex clicks the
            // option at that index directly for a multiple select that has options; otherwise it
            // uses Select.selectByIndex.
            stepTypes.Add("change_select", @"
            selectFromDropDownByIndex(findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), {index});
");
            // Radio and checkbox changes are replayed as a click on the element.
            stepTypes.Add("change_radio", @"
            findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).click();
");
            stepTypes.Add("change_checkbox", @"
            findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}).click();
");
            // Calls the media element's play method through JavaScript, with the found element as
            // arguments[0]; pause below works the same way.
            stepTypes.Add("play", @"
            ((JavascriptExecutor)webDriver).executeScript(""arguments[0].play()"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}));
");
            stepTypes.Add("pause", @"
            ((JavascriptExecutor)webDriver).executeScript(""arguments[0].pause()"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}));
");
            // The value is parsed to a number in Java and assigned to the media element property.
            stepTypes.Add("volumechange", @"
            ((JavascriptExecutor)webDriver).executeScript(""arguments[0].volume = arguments[1];"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), Double.parseDouble({volume}));
");
            // As with volumechange, the rate arrives as a quoted string with a dot as its decimal
            // point, for example "1.5", and Double.parseDouble turns it into a double before the
            // script runs.
            stepTypes.Add("ratechange", @"
            ((JavascriptExecutor)webDriver).executeScript(""arguments[0].playbackRate = arguments[1];"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), Double.parseDouble({playbackRate}));
");
            // Sets the media element's currentTime to the recorded position, parsed the same way.
            stepTypes.Add("seeked", @"
            ((JavascriptExecutor)webDriver).executeScript(""arguments[0].currentTime = arguments[1];"", findElement(webDriver, {windowId}, {frameId}, {selectorType}, {selectorText}), Double.parseDouble({currentTime}));
");
            // Index -1 or lower searches the top document. Any other index enters that frame from
            // the top document and records it in currentFrameId. The emitted xpathLiteral wraps
            // text without apostrophes in single quotes and otherwise builds concat(); for example
            // It's becomes concat('It', "'", 's'). When nothing matches, it throws an Exception
            // naming the text.
            stepTypes.Add("mb_text_select", @"
            if ({responseIndex} > -1) {
                webDriver.switchTo().defaultContent();
                webDriver.switchTo().frame({responseIndex});
                currentFrameId = {responseIndex};
            } else {
                webDriver.switchTo().defaultContent();
                currentFrameId = -1;
            }

            if (webDriver.findElements(By.xpath(""//*[contains(text(),"" + xpathLiteral({responseText}) + "")]"")).isEmpty())
            {
                throw new Exception(""Text not found: "" + {responseText});
            }
");
            // Throws an Exception naming the selector when the recorded CSS selector matches no
            // element.
            stepTypes.Add("mb_element_select", @"
            if (webDriver.findElements(By.cssSelector({responseSelector})).isEmpty())
            {
                throw new Exception(""Element not found: "" + {responseSelector});
            }
");
        }

        /// <summary>
        /// Test method names are derived by replacing characters other than letters, digits and
        /// underscores with underscores, prefixing an underscore before a leading digit; two tests
        /// that map to the same name would yield duplicate methods.
        /// </summary>
        public string GetStart(TestSuite suite)
        {
            // The header is kept as a string so the suite's test calls can be appended to it. It
            // ends partway through main, right after the Suite instance is created.
            string result = @"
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

    /* Add this file as program.cs in a console application to run the test */
    public static void main(String[] args) throws Exception {
        Suite suite = new Suite();";
            // main calls every test in suite order on one Suite instance; each test starts its new
            // driver's window tracking at the first window.
            foreach (TestCase test in suite.TestCases)
            {
                // The call uses the same MethodName mapping as the declaration in ExportTestCase,
                // so a test named "Log in" is called as suite.Log_in().
                result += Environment.NewLine + @"
        suite." + MethodName(test.Name) + "();";
            }
            // The emitted findElement only switches windows when the recorded id differs from the
            // tracked one, and enters frames from the top document on every call. Window ids are
            // 1-based positions in the handle set, for
            // example id 2 picks the second handle. An unknown selector type returns null.
            result += Environment.NewLine + @"
    }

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
        else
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

    private String xpathLiteral(String value)
    {
        if (!value.contains(""'""))
            return ""'"" + value + ""'"";
        return ""concat('"" + value.replace(""'"", ""', \""'\"", '"") + ""')"";
    }

        ";

            // The returned text ends inside the class, so the ExportTestCase output and then
            // GetEnd must follow it for the file to compile.
            return result;
        }

        /// <summary>
        /// Closes the Suite class opened by GetStart; the Java output has no package or namespace
        /// to close.
        /// </summary>
        public string GetEnd()
        {
            return @"
}
";
        }

        /// <summary>
        /// Returns the extension for the generated file, without a leading dot.
        /// </summary>
        public string GetExtension()
        {
            return "java";
        }

        /// <summary>
        /// Each emitted method declares throws Exception, which the text and element checks need in
        /// order to throw, and which main also declares.
        /// </summary>
        public string ExportTestCase(TestCase test)
        {
            StringBuilder builder = new StringBuilder();
            // The driver is built from hubUri parsed as a URL plus the class capabilities, with
            // the implicit wait set to timeout seconds. The steps run inside try, so finally quits
            // the driver even when a step throws.
            builder.Append(@"
    public void " + MethodName(test.Name) + @"() throws Exception {
        WebDriver webDriver = new RemoteWebDriver(new URL(hubUri), capabilities);
        webDriver.manage().timeouts().implicitlyWait(timeout, TimeUnit.SECONDS);
        currentWindowId = 1;
        try {
");
            // Steps are emitted in recorded order. An unknown type, or a keypress without a
            // character, contributes an empty string.
            foreach (TestStep step in test.TestSteps)
            {
                builder.Append(ExportTestStep(step));
            }

            builder.Append(@"
        } finally { 
            webDriver.quit(); 
        }
    }
");
            return builder.ToString();
        }

        /// <summary>
        /// Builds a Java method name from a test name.
        /// </summary>
        private static string MethodName(string name)
        {
            // Keeps letters, digits and underscores and replaces every other character with one
            // underscore; for example "Check out #3" becomes Check_out__3. A null name is treated
            // as empty.
            StringBuilder id = new StringBuilder();
            foreach (char c in name ?? string.Empty)
                id.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            // A Java identifier cannot start with a digit, and a lone underscore is not usable as
            // one, so both get an extra leading underscore: "1st" becomes _1st and "_" becomes __.
            if (id.Length == 0 || char.IsDigit(id[0]) || id.ToString() == "_")
                id.Insert(0, '_');
            return id.ToString();
        }

        /// <summary>
        /// Builds a double-quoted Java string literal. Null gives an empty literal.
        /// </summary>
        private static string Quote(string value)
        {
            StringBuilder literal = new StringBuilder("\"");
            foreach (char c in value ?? string.Empty)
            {
                switch (c)
                {
                    // Doubling backslashes and escaping quotes keeps inserted text inside the
                    // literal; for example a\b is written as "a\\b".
                    case '\\': literal.Append("\\\\"); break;
                    case '"': literal.Append("\\\""); break;
                    case '\n': literal.Append("\\n"); break;
                    case '\r': literal.Append("\\r"); break;
                    case '\t': literal.Append("\\t"); break;
                    default:
                        // Other control characters become octal escapes padded to three digits.
                        // The padding stops a following digit from joining the escape: U+0001
                        // followed by 7 is written \0017, which Java reads as \001 then 7.
                        if (c < ' ')
                            literal.Append('\\').Append(Convert.ToString((int)c, 8).PadLeft(3, '0'));
                        else
                            literal.Append(c);
                        break;
                }
            }
            return literal.Append('"').ToString();
        }

        /// <summary>
        /// Resolves the template key and fills the placeholders the same way as the C# formatter.
        /// It returns an empty string when no template matches.
        /// </summary>
        string ExportTestStep(TestStep step)
        {
            string type = step.Type;
            // A change on an element type other than select, input-radio or input-checkbox keeps
            // the key change, which this table lacks, so it emits nothing.
            if (type.Equals("change"))
            {
                if (step.ActionData.Element.ElementType.Equals("select"))
                    type = "change_select";
                else if (step.ActionData.Element.ElementType.Equals("input-radio"))
                    type = "change_radio";
                else if (step.ActionData.Element.ElementType.Equals("input-checkbox"))
                    type = "change_checkbox";
            }
            else if (type.Equals("mb_window_confirm"))
            {
                // A response of exactly "1" accepts the confirm; anything else dismisses it.
                if (step.ActionData.Response.Equals("1"))
                    type = "mb_window_confirm_accept";
                else
                    type = "mb_window_confirm_dismiss";
            }

            // A type with no template falls through to the empty return, so it is left out of the
            // method.
            if(stepTypes.ContainsKey(type))
            {
                // This check runs before filling, so a keypress without a character is skipped
                // rather than sending an empty string.
                if (type.Equals("keypress") && string.IsNullOrEmpty(step.ActionData.Data.Char))
                    return string.Empty;

                string statement = stepTypes[type];
                // Each replacement runs only when its placeholder is present, so the step's Url,
                // Element, Data or Response is read only when the template uses it. Replace
                // substitutes every occurrence.
                if (statement.Contains("{url}"))
                    statement = statement.Replace("{url}", Quote(step.ActionData.Url));
                // Ids and indexes go in as bare integers to match findElement's int parameters.
                // Text goes through Quote.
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
                // The number is formatted in the current culture, so a comma separator is changed
                // to a dot for Double.parseDouble; for example 0,25 becomes "0.25".
                if (statement.Contains("{volume}"))
                    statement = statement.Replace("{volume}", Quote(step.ActionData.Data.Volume.ToString().Replace(",", ".")));
                if (statement.Contains("{playbackRate"))
                    statement = statement.Replace("{playbackRate}", Quote(step.ActionData.Data.PlaybackRate.ToString().Replace(",", ".")));
                if (statement.Contains("{currentTime}"))
                    statement = statement.Replace("{currentTime}", Quote(step.ActionData.Data.CurrentTime.ToString().Replace(",", ".")));
                // Both uses in mb_text_select are replaced: the xpathLiteral argument and the
                // exception message.
                if (statement.Contains("{responseText"))
                    statement = statement.Replace("{responseText}", Quote(step.Response.Text));
                if (statement.Contains("{responseSelector"))
                    statement = statement.Replace("{responseSelector}", Quote(step.Response.Selector));
                // {responseIndex} goes in as a bare integer for the comparison, the frame switch
                // and the currentFrameId assignment.
                if (statement.Contains("{responseIndex"))
                    statement = statement.Replace("{responseIndex}", step.Response.Index.ToString());
                if (statement.Contains("{keycode"))
                    statement = statement.Replace("{keycode}", step.ActionData.Data.KeyCode.ToString());
                return statement;
            }

            return string.Empty;
        }
    }
}
