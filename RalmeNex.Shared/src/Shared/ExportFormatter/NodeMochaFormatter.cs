/*
 * Turns recorded browser test steps into a Node.js Mocha script that drives Selenium WebDriver.
 * The constructor fills a table of JavaScript snippet templates keyed by step type. GetStart emits
 * a header with helper functions and opens a describe block. ExportTestCase emits one it() block
 * per test case, passing each step through ExportTestStep, and GetEnd closes the describe block.
 * Output must be joined as GetStart, then the test cases, then GetEnd, because the header leaves a
 * brace open that only GetEnd closes. Brace placeholders in the templates are filled from the
 * step, and string values are JSON-escaped.
 */
using RalmeNex.Shared.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RalmeNex.Shared.ExportFormatter
{
    public class NodeMochaFormatter : IFormatter
    {
        /// <summary>
        /// Keys include derived types such as change_select and mb_window_confirm_accept, which
        /// only ExportTestStep produces. Lookup is case sensitive, so "MouseDown" matches only that
        /// exact spelling. Dictionary.Add throws on a repeated key, so each key can be added only
        /// once.
        /// </summary>
        private Dictionary<string, string> stepTypes = new Dictionary<string, string>();

        /// <summary>
        /// The templates use names defined only in the GetStart header: driver, se, expect, fs,
        /// path, screenshotPath, currentFrameId, findElement and selectFromDropDownByIndex.
        /// </summary>
        public NodeMochaFormatter()
        {
            this.stepTypes.Add("mb_navigate", @"
        await driver.get({url});
");
            // The template is only whitespace, so a page-load wait step produces no action in the
            // script.
            this.stepTypes.Add("mb_waitpageload", @"
");
            this.stepTypes.Add("mb_window_alert", @"
        var alert = driver.switchTo().alert();
        alert.dismiss();
");
            this.stepTypes.Add("mb_window_confirm_accept", @"
        var alert = driver.switchTo().alert();
        alert.accept();
");
            this.stepTypes.Add("mb_window_confirm_dismiss", @"
        var alert = driver.switchTo().alert();
        alert.dismiss();
");
            // Creates the screenshot folder if it is absent. Each PNG is named after the current
            // epoch milliseconds, and the data-URL prefix is stripped before the base64 decode.
            this.stepTypes.Add("mb_screenshot", @"        
        if (!fs.existsSync(screenshotPath)){
            fs.mkdirSync(screenshotPath);
        }

        var screenshot = await driver.takeScreenshot();
        await fs.promises.writeFile(path.join(screenshotPath, new Date().getTime() + '.png'), screenshot.replace(/^data:image\/png;base64,/, ''), 'base64');
");
            this.stepTypes.Add("mouseout", @"
        await driver.executeScript('window.moveBy(0,0);');
");
            // These templates emit only a JavaScript comment, so the step leaves a trace in the
            // script but performs no action.
            this.stepTypes.Add("mouseover", @"
        // Not supported in JavaScript (mouseover)
");
            this.stepTypes.Add("mouseup", @"
         // Not supported in JavaScript (mouseup)
");
            this.stepTypes.Add("MouseDown", @"
        // Not supported in JavaScript (mousedown)
");
            // windowId and frameId are inserted as bare numbers, and selectorType and selectorText
            // as JSON strings. findElement compares the numbers with !==, so they must stay
            // numeric.
            this.stepTypes.Add("focus", @"
        await driver.executeScript('arguments[0].focus();', await findElement({windowId}, {frameId}, {selectorType}, {selectorText}));
");
            this.stepTypes.Add("blur", @"
        await driver.executeScript('arguments[0].blur();', await findElement({windowId}, {frameId}, {selectorType}, {selectorText}));
");
            this.stepTypes.Add("keypress", @"
        await (await findElement({windowId}, {frameId}, {selectorType}, {selectorText})).sendKeys({char});
");
            // The keycode is inserted as a bare number. 13 sends Enter and any other code sends
            // Backspace; for example, keycode 65 becomes se.Key.BACK_SPACE.
            this.stepTypes.Add("keyup", @"
        await (await findElement({windowId}, {frameId}, {selectorType}, {selectorText})).sendKeys({keycode} == 13 ? se.Key.ENTER : se.Key.BACK_SPACE);
");
            this.stepTypes.Add("input", @"
        await (await findElement({windowId}, {frameId}, {selectorType}, {selectorText})).sendKeys({value});
");
            this.stepTypes.Add("click", @"
        await (await findElement({windowId}, {frameId}, {selectorType}, {selectorText})).click();
");
            this.stepTypes.Add("dblclick", @"
        // Not supported by JavaScript (double click)
");
            this.stepTypes.Add("change_select", @"
        await selectFromDropDownByIndex(await findElement({windowId}, {frameId}, {selectorType}, {selectorText}), {index});
");
            this.stepTypes.Add("change_radio", @"
        await (await findElement({windowId}, {frameId}, {selectorType}, {selectorText})).click();
");
            this.stepTypes.Add("change_checkbox", @"
        await (await findElement({windowId}, {frameId}, {selectorType}, {selectorText})).click();
");
            this.stepTypes.Add("play", @"
        await driver.executeScript('arguments[0].play();', await findElement({windowId}, {frameId}, {selectorType}, {selectorText}));
");
            this.stepTypes.Add("pause", @"
        await driver.executeScript('arguments[0].pause();', await findElement({windowId}, {frameId}, {selectorType}, {selectorText}));
");
            // The value arrives as a quoted string and is turned back into a number in the page by
            // parseFloat.
            this.stepTypes.Add("volumechange", @"
        await driver.executeScript('arguments[0].volume = parseFloat(arguments[1]);', await findElement({windowId}, {frameId}, {selectorType}, {selectorText}), {volume});
");
            this.stepTypes.Add("ratechange", @"
        await driver.executeScript('arguments[0].playbackRate = parseFloat(arguments[1]);', await findElement({windowId}, {frameId}, {selectorType}, {selectorText}), {playbackRate});
");
            this.stepTypes.Add("seeked", @"
        await driver.executeScript('arguments[0].currentTime = parseFloat(arguments[1]);', await findElement({windowId}, {frameId}, {selectorType}, {selectorText}), {currentTime});
");
            // Switches to frame responseIndex, or to the top document when it is -1. It then
            // asserts that some element's text contains responseText. The text is split on single
            // quotes into an XPath concat() so quotes survive XPath quoting; for example, It's
            // becomes concat('It',"'",'s','').
            this.stepTypes.Add("mb_text_select", @"
        if ({responseIndex} > -1) {
            await driver.switchTo().defaultContent();
            await driver.switchTo().frame({responseIndex});
            currentFrameId = {responseIndex};
        } else {
            await driver.switchTo().defaultContent();
            currentFrameId = -1;
        }

        expect(await driver.findElements(se.By.xpath(""//*[contains(text(),concat('"" + {responseText}.replace(/'/g, ""',\""'\"",'"") + ""',''))]""))).to.not.have.length(0);
");
            // Passes when the CSS selector matches at least one element.
            this.stepTypes.Add("mb_element_select", @"
        expect(await driver.findElements(se.By.css({responseSelector}))).to.not.have.length(0);
");
        }

        /// <summary>
        /// The suite argument is not read, so the header is the same for every suite. findElement
        /// switches window by 1-based position (windows[windowId - 1]), but only when windowId
        /// differs from the tracked one. It switches frame when frameId changes, and -1 means the
        /// top document. Each locator waits up to 10000 ms, and an unknown selector type returns
        /// null. beforeEach opens a new remote Chrome session for every test and resets the
        /// trackers. selectFromDropDownByIndex clicks the option at the given index only when the
        /// list has options.
        /// </summary>
        public string GetStart(TestSuite suite)
        {
            return @"
// add mocha with npm install mocha --save
// add chai with npm install chai --save
// add selenium-webdriver with npm install selenium-webdriver --save
var se = require('selenium-webdriver');
var expect = require('chai').expect;
var driver = null;
var fs = require('fs');
var path = require('path');
var screenshotPath = path.join(require('os').homedir(), 'RalmeNex');           

var currentWindowId = 0;
var currentFrameId = 0;

async function findElement(windowId, frameId, selectorType, selectorText) {

    if (windowId !== currentWindowId) {
        var windows = await driver.getAllWindowHandles();
        driver.switchTo().window(windows[windowId -1]);
        currentWindowId = windowId;
    }

    if (frameId === -1) {
        driver.switchTo().defaultContent();
        currentFrameId = -1;
    }
    else if (currentFrameId !== frameId) {
        await driver.switchTo().defaultContent();
        driver.switchTo().frame(frameId);
        currentFrameId = frameId;
    }

    var element = null;

    switch (selectorType)
    {
        case 'css':  
            element = await driver.wait(se.until.elementLocated(se.By.css(selectorText)), 10000);    
            break;              
        case 'id':
            element = await driver.wait(se.until.elementLocated(se.By.id(selectorText)), 10000);
            break;
        case 'name':
            element = await driver.wait(se.until.elementLocated(se.By.name(selectorText)), 10000);
            break;
        case 'class':
            element = await driver.wait(se.until.elementLocated(se.By.className(selectorText)), 10000);
            break;
        case 'link':
            element = await driver.wait(se.until.elementLocated(se.By.linkText(selectorText)), 10000);
            break;
        case 'tag':
            element = await driver.wait(se.until.elementLocated(se.By.tagName(selectorText)), 10000);
            break;
        case 'xpath':
            element = await driver.wait(se.until.elementLocated(se.By.xpath(selectorText)), 10000);
            break;
    }

    return element;
};

async function setAttribute(element, attribute, value) {
    await driver.executeScript('arguments[0].setAttribute(arguments[1], arguments[2])', element, attribute, value);
}

async function selectFromDropDownByIndex(element, index) {
    var optionElements = await element.findElements(se.By.tagName('option'));
    if (optionElements.length > 0) {
        await optionElements[index].click();
    }
}

describe(""Inner Suite 1"", function(){

    beforeEach(function(){
        var caps = {
            'browserName': 'Chrome'
        }

        driver = new se.Builder().usingServer('http://localhost:4444/wd/hub').withCapabilities(caps).build();    
        currentFrameId = -1;
        currentWindowId = 0;
    });
 
    afterEach(function(){
        driver.close();
    });
        ";
        }

        /// <summary>
        /// Closes the describe block that GetStart opens.
        /// </summary>
        public string GetEnd()
        {
            return @"
});
";
        }

        /// <summary>
        /// Returned without a leading dot.
        /// </summary>
        public string GetExtension()
        {
            return "js";
        }

        /// <summary>
        /// Spaces in the test name become underscores, and the name is JSON-quoted with single
        /// quotes, so "Log in" becomes 'Log_in'. Each test gets a 30000 ms Mocha timeout. Steps are
        /// appended in list order, and a step with no template adds nothing.
        /// </summary>
        public string ExportTestCase(TestCase test)
        {
            StringBuilder skeleton = new StringBuilder();
            skeleton.Append(@"
    it(" + JsonConvert.ToString(test.Name.Replace(" ", "_"), '\'') + @", async function(){

        this.timeout(30000);

");
            foreach (TestStep step in test.TestSteps)
            {
                skeleton.Append(ExportTestStep(step));
            }

            skeleton.Append(@"
    });
");
            return skeleton.ToString();
        }

        /// <summary>
        /// First resolves composite types. A "change" step takes its key from the element type; any
        /// other element type keeps "change", which has no template and yields an empty string.
        /// "mb_window_confirm" becomes accept when Response is "1" and dismiss otherwise. An
        /// unknown key returns an empty string.
        /// </summary>
        private string ExportTestStep(TestStep step)
        {
            var stepType = step.Type;

            if (stepType.Equals("change"))
            {
                if (step.ActionData.Element.ElementType.Equals("select"))
                    stepType = "change_select";
                else if (step.ActionData.Element.ElementType.Equals("input-radio"))
                    stepType = "change_radio";
                else if (step.ActionData.Element.ElementType.Equals("input-checkbox"))
                    stepType = "change_checkbox";
            }
            else if (stepType.Equals("mb_window_confirm"))
            {
                if (step.ActionData.Response.Equals("1"))
                    stepType = "mb_window_confirm_accept";
                else
                    stepType = "mb_window_confirm_dismiss";
            }

            if (this.stepTypes.ContainsKey(stepType))
            {
                // A keypress with no character yields nothing, so no sendKeys call is made with an
                // empty value.
                if (stepType.Equals("keypress") && string.IsNullOrEmpty(step.ActionData.Data.Char))
                {
                    return string.Empty;
                }

                var stepCommand = this.stepTypes[stepType];

                // Each replacement runs only when its placeholder is in the template, so a step's
                // unused fields are never read. A navigate step, for example, needs no Element.
                if (stepCommand.Contains("{url}"))
                {
                    stepCommand = stepCommand.Replace("{url}", ToJsString(step.ActionData.Url));
                }

                if (stepCommand.Contains("{windowId}"))
                {
                    stepCommand = stepCommand.Replace("{windowId}", step.ActionData.Element.Document.WindowId.ToString());
                }

                if (stepCommand.Contains("{frameId}"))
                {
                    stepCommand = stepCommand.Replace("{frameId}", step.ActionData.Element.Document.Index.ToString());
                }

                if (stepCommand.Contains("{selectorType}"))
                {
                    stepCommand = stepCommand.Replace("{selectorType}", ToJsString(step.ActionData.Element.Selector.SelectorType));
                }

                if (stepCommand.Contains("{selectorText}"))
                {
                    stepCommand = stepCommand.Replace("{selectorText}", ToJsString(step.ActionData.Element.Selector.SelectorText));
                }

                if (stepCommand.Contains("{char}"))
                {
                    stepCommand = stepCommand.Replace("{char}", ToJsString(step.ActionData.Data.Char));
                }

                if (stepCommand.Contains("{value}"))
                {
                    stepCommand = stepCommand.Replace("{value}", ToJsString(step.ActionData.Data.Value));
                }

                if (stepCommand.Contains("{elementType}"))
                {
                    stepCommand = stepCommand.Replace("{elementType}", ToJsString(step.ActionData.Element.ElementType));
                }

                if (stepCommand.Contains("{index}"))
                {
                    // Inserted as a bare number and used as the option position by
                    // selectFromDropDownByIndex.
                    stepCommand = stepCommand.Replace("{index}", step.ActionData.Data.Index.ToString());
                }

                if (stepCommand.Contains("{volume}"))
                {
                    // Numbers use the current culture, so commas become dots; e.g. 0,5 becomes
                    // "0.5". The value is passed as a string and parsed to a number in the page.
                    stepCommand = stepCommand.Replace("{volume}", "\"" + step.ActionData.Data.Volume.ToString().Replace(",", ".") + "\"");
                }

                // The check omits the closing brace, but it still matches the one template that
                // holds this placeholder, and Replace uses the full placeholder.
                if (stepCommand.Contains("{playbackRate"))
                {
                    stepCommand = stepCommand.Replace("{playbackRate}", "\"" + step.ActionData.Data.PlaybackRate.ToString().Replace(",", ".") + "\"");
                }

                if (stepCommand.Contains("{currentTime}"))
                {
                    stepCommand = stepCommand.Replace("{currentTime}", "\"" + step.ActionData.Data.CurrentTime.ToString().Replace(",", ".") + "\"");
                }

                // The response placeholders read step.Response rather than ActionData.
                if (stepCommand.Contains("{responseText"))
                {
                    stepCommand = stepCommand.Replace("{responseText}", ToJsString(step.Response.Text));
                }

                if (stepCommand.Contains("{responseSelector"))
                {
                    stepCommand = stepCommand.Replace("{responseSelector}", ToJsString(step.Response.Selector));
                }

                if (stepCommand.Contains("{responseIndex"))
                {
                    // Inserted as a bare number, so the template's -1 comparison works.
                    stepCommand = stepCommand.Replace("{responseIndex}", step.Response.Index.ToString());
                }

                if (stepCommand.Contains("{keycode"))
                {
                    stepCommand = stepCommand.Replace("{keycode}", step.ActionData.Data.KeyCode.ToString());
                }


                return stepCommand;
            }

            return string.Empty;
        }

        /// <summary>
        /// null becomes an empty JSON string (""), and anything else is converted with ToString and
        /// JSON-escaped in double quotes; for example, a"b becomes "a\"b".
        /// </summary>
        private static string ToJsString(object value)
        {
            return JsonConvert.ToString(value == null ? string.Empty : value.ToString());
        }
    }
}
