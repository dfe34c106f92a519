using System;
using System.Net;
using System.Threading;
using RalmeNex.Shared.Helper;

namespace RalmeNex.UI.Tests.Helpers
{
    /// <summary>
    /// Remote helper.
    /// </summary>
    public static class RemoteHelper
    {
        /// <summary>
        /// Base address of the remote interface; it must end in "/", because every command is
        /// appended directly and LaunchApplication parses the port out of this string. FreeTcpPort
        /// rewrites it.
        /// </summary>
        public static string URL = "http://127.0.0.1:12300/";
        /// <summary>
        /// Pause in milliseconds before each poll in the WaitFor methods, so even a first-try
        /// success takes at least this long.
        /// </summary>
        public static int WaitTime = 100;

        /// <summary>
        /// Click the specified view and control.
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="control">Control.</param>
        public static void Click(string view, string control)
        {
            using (var client = new WebClient())
            {
                // Path segments are concatenated without escaping, so names containing "/", "?" or
                // spaces change the request path.
                client.DownloadString(URL + "Click/" + view + "/" + control);
            }
        }

        /// <summary>
        /// Click the specified view, subview and control.
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="subview">Subview.</param>
        /// <param name="control">Control.</param>
        public static void Click(string view, string subview, string control)
        {
            using (var client = new WebClient())
            {
                client.DownloadString(URL + "Click/" + view + "/" + subview + "/" + control);
            }
        }

        /// <summary>
        /// Types the specified text in the control.
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="control">Control.</param>
        /// <param name="input">Input.</param>
        public static void Type(string view, string control, string input)
        {
            using (var client = new WebClient())
            {
                // The input goes into the query string unescaped, so "&" or "#" in the text will
                // cut it short.
                client.DownloadString(URL + "Type/" + view + "/" + control + "?input=" + input);
            }
        }

        /// <summary>
        /// Selects the specified value of the control.
        /// </summary>
        /// <param name="identifier">Identifier.</param>
        /// <param name="view">View.</param>
        /// <param name="control">Control.</param>
        /// <param name="value">Value.</param>
        public static void Select(string identifier, string view, string control, string value)
        {
            using (var client = new WebClient())
            {
                // Extra identifier segment comes first; the server tells the two Select forms
                // apart by the number of segments.
                client.DownloadString(URL + "Select/" + identifier + "/" + view + "/" + control + "/" + value);
            }
        }

        /// <summary>
        /// Selects the specified value of the control.
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="control">Control.</param>
        /// <param name="value">Value.</param>
        public static void Select(string view, string control, string value)
        {
            using (var client = new WebClient())
            {
                client.DownloadString(URL + "Select/" + view + "/" + control + "/" + value);
            }
        }

        /// <summary>
        /// Waits for a specific control property value
        /// </summary>
        /// <returns><c>true</c>, if for property was waited, <c>false</c> otherwise.</returns>
        /// <param name="view">View.</param>
        /// <param name="property">Property.</param>
        /// <param name="expected">Expected.</param>
        /// <param name="timeoutSec">Timeout sec.</param>
        public static bool WaitForProperty(string view, string property, string expected, int timeoutSec)
        {
            var start = DateTime.Now;
            var diff = new TimeSpan(0, 0, 0);
            // Polls until the property matches or timeoutSec elapses; a zero or negative timeout
            // returns false without polling. With WaitTime 100 and timeoutSec 10, that is about
            // 100 attempts.
            while (diff.TotalSeconds < timeoutSec)
            {
                Thread.Sleep(WaitTime);
                if (AssertProperty(view, property, expected))
                {
                    return true;
                }
                // Elapsed time is measured only after a failed check, so the last attempt can
                // start just before the timeout and the request time itself counts toward it.
                diff = DateTime.Now - start;
            }
            return false;
        }

        /// <summary>
        /// Waits for a specific control property value
        /// </summary>
        /// <returns><c>true</c>, if for property was waited, <c>false</c> otherwise.</returns>
        /// <param name="view">View.</param>
        /// <param name="control">Control.</param>
        /// <param name="property">Property.</param>
        /// <param name="expected">Expected.</param>
        /// <param name="timeoutSec">Timeout sec.</param>
        public static bool WaitForProperty(string view, string control, string property, string expected, int timeoutSec)
        {
            var start = DateTime.Now;
            var diff = new TimeSpan(0, 0, 0);
            while (diff.TotalSeconds < timeoutSec)
            {
                Thread.Sleep(WaitTime);
                if (AssertProperty(view, control, property, expected))
                {
                    return true;
                }
                diff = DateTime.Now - start;
            }
            return false;
        }

        /// <summary>
        /// Waits for a specific control property value
        /// </summary>
        /// <returns><c>true</c>, if for property was waited, <c>false</c> otherwise.</returns>
        /// <param name="view">View.</param>
        /// <param name="subview">Subview.</param>
        /// <param name="control">Control.</param>
        /// <param name="property">Property.</param>
        /// <param name="expected">Expected.</param>
        /// <param name="timeoutSec">Timeout sec.</param>
        public static bool WaitForProperty(string view, string subview, string control, string property, string expected, int timeoutSec)
        {
            var start = DateTime.Now;
            var diff = new TimeSpan(0, 0, 0);
            while (diff.TotalSeconds < timeoutSec)
            {
                Thread.Sleep(WaitTime);
                if (AssertProperty(view, subview, control, property, expected))
                {
                    return true;
                }
                diff = DateTime.Now - start;
            }
            return false;
        }

        /// <summary>
        /// Asserts the value of a specific control property.
        /// </summary>
        /// <returns><c>true</c>, if property was true, <c>false</c> otherwise.</returns>
        /// <param name="view">View.</param>
        /// <param name="property">Property.</param>
        /// <param name="expected">Expected.</param>
        public static bool AssertProperty(string view, string property, string expected)
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Success is signalled by HTTP status alone: any non-error response counts as
                    // a match, and an error status raises WebException, which means false. Other
                    // exceptions are not caught.
                    client.DownloadString(URL + "AssertProperty/" + view + "/" + property + "/" + expected);
                    return true;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Asserts the specific control property value.
        /// </summary>
        /// <returns><c>true</c>, if property was asserted, <c>false</c> otherwise.</returns>
        /// <param name="view">View.</param>
        /// <param name="control">Control.</param>
        /// <param name="property">Property.</param>
        /// <param name="expected">Expected.</param>
        public static bool AssertProperty(string view, string control, string property, string expected)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.DownloadString(URL + "AssertProperty/" + view + "/" + control + "/" + property + "/" + expected);
                    return true;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Asserts the specific control property value.
        /// </summary>
        /// <returns><c>true</c>, if property was asserted, <c>false</c> otherwise.</returns>
        /// <param name="view">View.</param>
        /// <param name="subview">Subview.</param>
        /// <param name="control">Control.</param>
        /// <param name="property">Property.</param>
        /// <param name="expected">Expected.</param>
        public static bool AssertProperty(string view, string subview, string control, string property, string expected)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.DownloadString(URL + "AssertProperty/" + view + "/" + subview + "/" + control + "/" + property + "/" + expected);
                    return true;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Waits for browser.
        /// </summary>
        /// <returns><c>true</c>, if for browser was waited, <c>false</c> otherwise.</returns>
        /// <param name="browser">Browser.</param>
        /// <param name="timeoutSec">Timeout sec.</param>
        public static bool WaitForBrowser(string browser, int timeoutSec)
        {
            var start = DateTime.Now;
            var diff = new TimeSpan(0, 0, 0);
            while (diff.TotalSeconds < timeoutSec)
            {
                Thread.Sleep(WaitTime);
                if (AssertBrowser(browser))
                {
                    return true;
                }
                diff = DateTime.Now - start;
            }
            return false;
        }

        /// <summary>
        /// Asserts the browser.
        /// </summary>
        /// <returns><c>true</c>, if browser was asserted, <c>false</c> otherwise.</returns>
        /// <param name="browser">Browser.</param>
        public static bool AssertBrowser(string browser)
        {
            try
            {
                using (var client = new WebClient())
                {
                    // The browser string goes into the query unescaped, so user-agent text
                    // containing "&" or "+" can be changed in transit.
                    client.DownloadString(URL + "AssertBrowser?useragent=" + browser);
                    return true;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Asserts the message box is visible.
        /// </summary>
        /// <returns><c>true</c>, if message box was asserted, <c>false</c> otherwise.</returns>
        public static bool AssertMessageBox()
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.DownloadString(URL + "AssertMessageBox");
                    return true;
                }
            }
            catch (WebException)
            {
                return false;
            }
        } 

        /// <summary>
        /// Clears the message box cache.
        /// </summary>
        public static void ClearMessageBox()
        {
			// Any failure here throws, unlike the Assert methods.
			using (var client = new WebClient())
			{
				client.DownloadString(URL + "ClearMessageBox");
			}
		}

        /// <summary>
        /// Clears the browsers cache.
        /// </summary>
        public static void ClearBrowsers()
        {
            using (var client = new WebClient())
            {
                client.DownloadString(URL + "ClearBrowsers");
            }
        }

        /// <summary>
        /// Waits for message box.
        /// </summary>
        /// <returns><c>true</c>, if message box was waited, <c>false</c> otherwise.</returns>
        /// <param name="timeoutSec">Timeout sec.</param>
        public static bool WaitForMessageBox(int timeoutSec)
        {
            var start = DateTime.Now;
            var diff = new TimeSpan(0, 0, 0);
            while (diff.TotalSeconds < timeoutSec)
            {
                Thread.Sleep(WaitTime);
                if (AssertMessageBox())
                {
                    return true;
                }
                diff = DateTime.Now - start;
            }
            return false;
        }

        /// <summary>
        /// Builds a script that creates a bubbling, cancelable HTMLEvents event and dispatches it
        /// on the selector expression, which must be JavaScript that evaluates to an element, such
        /// as document.getElementById('x'). It is sent through POST.
        /// </summary>
        public static void FireJSEvent(string eventType, string selector)
        {
            var jsCommand = "var event = document.createEvent('HTMLEvents'); event.initEvent('{eventType}', true, true); event.eventName = '{eventType}'; {selector}.dispatchEvent(event);";            

            jsCommand = jsCommand.Replace("{eventType}", eventType);
            // Replace substitutes every occurrence, which matters because eventType appears twice
            // in the template.
            jsCommand = jsCommand.Replace("{selector}", selector);

            using (var client = new WebClient())
            {
                var nameValueCollection = new System.Collections.Specialized.NameValueCollection();
                nameValueCollection.Add("script", jsCommand);
                client.UploadValues(URL + "ExecuteJavascript", "POST", nameValueCollection);
            }
        }

        /// <summary>
        /// Close this instance.
        /// </summary>
        public static void Close()
        {
            // Catching the web exception raised, because once the close
            // command is sent and answered, the application might be
            // closed already, thus produce errors if waiting for a response.
            try
            {
                using (var client = new WebClient())
                {
                    client.DownloadString(URL + "Close");
                }
            }
            catch (WebException){}
        }

        /// <summary>
        /// Frees the TCP port.
        /// </summary>
        /// <returns>The TCP port.</returns>
        public static int FreeTcpPort()
        {
            // Every later remote call goes to this port, so it must match the port the application
            // was launched with.
            var port = TCPPortHelper.FreeTcpPort();
            URL = "http://127.0.0.1:" + port + "/";
            return port;
        }
    }
}
