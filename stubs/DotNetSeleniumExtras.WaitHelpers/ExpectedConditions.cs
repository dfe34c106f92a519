// Stand-in for the DotNetSeleniumExtras.WaitHelpers package (not served): the two wait conditions
// RalmeNex.Selenium.General uses with WebDriverWait.Until.
using System;
using OpenQA.Selenium;

namespace SeleniumExtras.WaitHelpers
{
    public static class ExpectedConditions
    {
        /// <summary>The shown alert, or null while none is shown.</summary>
        public static Func<IWebDriver, IAlert> AlertIsPresent()
        {
            return driver =>
            {
                try
                {
                    return driver.SwitchTo().Alert();
                }
                catch (NoAlertPresentException)
                {
                    return null;
                }
            };
        }

        /// <summary>The first element found by the locator once it is displayed, else null.</summary>
        public static Func<IWebDriver, IWebElement> ElementIsVisible(By locator)
        {
            return driver =>
            {
                try
                {
                    var element = driver.FindElement(locator);
                    return element.Displayed ? element : null;
                }
                catch (StaleElementReferenceException)
                {
                    return null;
                }
            };
        }
    }
}
