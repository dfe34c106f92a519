/*
 * Exposes a local HTTP endpoint through which an outside driver, such as a UI test, can click,
 * type into and select controls, check their properties, check message boxes and launched
 * browsers, run scripts and close the program. Start hosts the server, and the module constructor
 * registers the routes. Most routes turn their request into a message on the typed Bus and answer
 * 200 at once. Property assertions are the exception: they wait for a RemoteControlPropertyResult
 * reply, compare it with the expected value and answer 200 or 404. The host and the browser list
 * are static, so every module instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RalmeNex.API;
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.UI;
using Nancy;
using Nancy.Hosting.Self;
using Microsoft.Win32;
using System.IO;

namespace RalmeNex.Services
{
    /// <summary>
    /// Static members hold the server-wide state; instances only register routes and a close
    /// subscription.
    /// </summary>
    public class RemoteControlService : NancyModule
    {
        /// <summary>
        /// Null until Start runs; stopped when a RequestProgramClose message arrives.
        /// </summary>
        private static NancyHost host;

        public static void Start(int port)
        {
            host = new NancyHost(new HostConfiguration() { UrlReservations = { CreateAutomatically = true } }, new Uri("http://127.0.0.1:" + port));
            host.Start();

            // From here on, each RemoteControlBrowserResult records its user agent for
            // /AssertBrowser, including those sent by the /Browser/{browser} route.
            Bus<RemoteControlBrowserResult>.Instance.MessageRecieved += BrowserStarted;
        }

        /// <summary>
        /// User agents in arrival order, with duplicates kept; only /ClearBrowsers empties it.
        /// </summary>
        private static List<string> launchedBrowsers = new List<string>();

        private static void BrowserStarted(object sender, BusEventArgs<RemoteControlBrowserResult> e)
        {
            launchedBrowsers.Add(e.Message.UserAgent);
        }

        public RemoteControlService()
        {
            // Each constructed module adds its own subscription, and any one of them stops the
            // shared static host.
            Bus<RequestProgramClose>.Instance.MessageRecieved += ProgramCloseRequested;

            // Replies 200 as soon as the message is sent, whatever a view does with it; the
            // three-segment form below adds a subview.
            Get("/Click/{view}/{control}", (parameters) =>
            {
                Bus<RemoteControlClickRequested>.Instance.SendMessage(this, new RemoteControlClickRequested() { View = parameters.view, Control = parameters.control });
                return (HttpStatusCode.OK);
            });

            Get("/Click/{view}/{subview}/{control}", (parameters) =>
            {
                Bus<RemoteControlClickRequested>.Instance.SendMessage(this, new RemoteControlClickRequested() { View = parameters.view, Control = parameters.control, SubView=parameters.subview });
                return (HttpStatusCode.OK);
            });

            Get("/Type/{view}/{control}", (parameters) =>
            {
                // The text comes from the query string, as in /Type/Main/Name?input=abc.
                string input = Request.Query["input"];
                Bus<RemoteControlTypeRequested>.Instance.SendMessage(this, new RemoteControlTypeRequested() { View = parameters.view, Control = parameters.control, Input=input });
                return (HttpStatusCode.OK);
            });

            // The leading identifier segment goes to receivers along with the target; the
            // four-segment route below leaves it unset.
            Get("/Select/{identifier}/{view}/{control}/{value}", (parameters) =>
            {
                Bus<RemoteControlSelectRequested>.Instance.SendMessage(this, new RemoteControlSelectRequested() { Identifier = parameters.identifier, View = parameters.view, Control = parameters.control, Value=parameters.value });
                return (HttpStatusCode.OK);
            });

            Get("/Select/{view}/{control}/{value}", (parameters) =>
            {
                Bus<RemoteControlSelectRequested>.Instance.SendMessage(this, new RemoteControlSelectRequested() { View = parameters.view, Control = parameters.control, Value = parameters.value });
                return (HttpStatusCode.OK);
            });

            Get("/Close", (_) =>
            {
                // Replies 200 only after the close call returns.
                ApplicationWrapper.Close();
                return (HttpStatusCode.OK);
            });

            Get("/AssertMessageBox", (parameters) =>
            {
                // Reading and clearing together let each shown message satisfy one assertion: a
                // second call returns 404 unless a new message has arrived.
                string message = ErrorMessageService.LastMessage;
                ErrorMessageService.LastMessage = null;
                if (string.IsNullOrEmpty(message))
                {
                    return (HttpStatusCode.NotFound);
                }

                return (HttpStatusCode.OK);
            });

            Get("/AssertBrowser", (parameters) =>
            {
                string useragent = Request.Query["useragent"];
                // A substring match: useragent=Chrome/58 succeeds if any stored agent contains
                // that text.
                if(launchedBrowsers.Any(o => o.Contains(useragent)))
                {
                    return (HttpStatusCode.OK);
                }
                return (HttpStatusCode.NotFound);
            });

            Get("/ClearBrowsers", (_) =>
            {
                launchedBrowsers.Clear();
                return (HttpStatusCode.OK);
            });


            Get("/Browser/{browser}", (parameters) =>
            {
                // The browser segment becomes Result, and the caller's User-Agent header goes with
                // it; the handler subscribed in Start then appends that header to
                // launchedBrowsers.
                Bus<RemoteControlBrowserResult>.Instance.SendMessage(this, new RemoteControlBrowserResult() { Result = (string)parameters.browser, UserAgent = Request.Headers.UserAgent });
                return HttpStatusCode.OK;
            });

            Get("/Browser", (parameters) =>
            {
                // Answers 200 and sends no message.
                return HttpStatusCode.OK;
            });

            Get("/ClearMessageBox", (_) =>
            {
                // Lets a test discard a message it does not mean to assert on.
                ErrorMessageService.LastMessage = null;
                return (HttpStatusCode.OK);
            });

            Get("/AssertProperty/{view}/{subview}/{control}/{property}/{expected}", async (parameters, ct) =>
            {
                // The handler captures this and only ever changes it to NotFound, so it stays OK
                // unless a reply disagrees.
                var result = HttpStatusCode.OK;

                string expectedString = (string)parameters.expected;
                // Starts at zero with a maximum of one. Because it keeps its count, a reply
                // delivered during SendMessage, before the wait begins, still ends the wait at
                // once.
                SemaphoreSlim signal = new SemaphoreSlim(0, 1);
                var handler = new EventHandler<BusEventArgs<RemoteControlPropertyResult>>((object o, BusEventArgs<RemoteControlPropertyResult> e) =>
                {
                    // Several controllers may share the view: the first answer counts.
                    if (signal.CurrentCount > 0) return;
                    bool expectedBool;
                    int expectedInt;

                    // Expected text is tried as a bool, then as an int, and otherwise taken as a
                    // string. "True" compares booleans. "42" compares integers after
                    // Convert.ToInt32, so a result of 42.0 matches. "1" is read as an int, not a
                    // bool.
                    if (bool.TryParse(expectedString, out expectedBool))
                    {
                        bool value = Convert.ToBoolean(e.Message.Result);
                        if (value != expectedBool)
                        {
                            result = HttpStatusCode.NotFound;
                        }
                    }
                    else if(int.TryParse(expectedString, out expectedInt))
                    {
                        int value = Convert.ToInt32(e.Message.Result);
                        if (value != expectedInt)
                        {
                            result = HttpStatusCode.NotFound;
                        }
                    }
                    else
                    {
                        string value = Convert.ToString(e.Message.Result);
                        // A plain string comparison, so "abc" does not match "ABC".
                        if (value != expectedString)
                        {
                            result = HttpStatusCode.NotFound;
                        }
                    }
                    // Raising the count marks the first answer as taken, so later replies return
                    // early.
                    signal.Release();
                });

                // Subscribing before the request is sent means a reply raised during SendMessage
                // is not missed.
                Bus<RemoteControlPropertyResult>.Instance.MessageRecieved += handler;

                Bus<RemoteControlPropertyRequested>.Instance.SendMessage(this, new RemoteControlPropertyRequested() { View = parameters.view, SubView = parameters.subview, Control = parameters.control, Property = parameters.property });

                // No controller answers for an unknown view: that is a wrong expectation too.
                if (!await signal.WaitAsync(TimeSpan.FromSeconds(5)))
                    result = HttpStatusCode.NotFound;
                // Unsubscribing after the wait keeps replies meant for later requests away from
                // this closure.
                Bus<RemoteControlPropertyResult>.Instance.MessageRecieved -= handler;

                return result;
            });


            // Same comparison as the five-segment route, but the request names only a view and a
            // property.
            Get("/AssertProperty/{view}/{property}/{expected}", async (parameters, ct) =>
            {
                var result = HttpStatusCode.OK;

                string expectedString = (string)parameters.expected;
                SemaphoreSlim signal = new SemaphoreSlim(0, 1);
                var handler = new EventHandler<BusEventArgs<RemoteControlPropertyResult>>((object o, BusEventArgs<RemoteControlPropertyResult> e) =>
                {
                    // Several controllers may share the view: the first answer counts.
                    if (signal.CurrentCount > 0) return;
                    bool expectedBool;
                    int expectedInt;

                    if (bool.TryParse(expectedString, out expectedBool))
                    {
                        bool value = Convert.ToBoolean(e.Message.Result);
                        if (value != expectedBool)
                        {
                            result = HttpStatusCode.NotFound;
                        }
                    }
                    else if (int.TryParse(expectedString, out expectedInt))
                    {
                        int value = Convert.ToInt32(e.Message.Result);
                        if (value != expectedInt)
                        {
                            result = HttpStatusCode.NotFound;
                        }
                    }
                    else
                    {
                        string value = Convert.ToString(e.Message.Result);
                        if (value != expectedString)
                        {
                            result = HttpStatusCode.NotFound;
                        }
                    }
                    signal.Release();
                });

                Bus<RemoteControlPropertyResult>.Instance.MessageRecieved += handler;

                // Control and SubView stay unset, so receivers answer for the view itself.
                Bus<RemoteControlPropertyRequested>.Instance.SendMessage(this, new RemoteControlPropertyRequested() { View = parameters.view, Property = parameters.property });

                // No controller answers for an unknown view: that is a wrong expectation too.
                if (!await signal.WaitAsync(TimeSpan.FromSeconds(5)))
                    result = HttpStatusCode.NotFound;
                Bus<RemoteControlPropertyResult>.Instance.MessageRecieved -= handler;

                return result;
            });

            // Same comparison again; this four-segment form names a control but no subview.
            Get("/AssertProperty/{view}/{control}/{property}/{expected}", async (parameters, ct) =>
            {
                var result = HttpStatusCode.OK;

                string expectedString = (string)parameters.expected;
                SemaphoreSlim signal = new SemaphoreSlim(0, 1);
                var handler = new EventHandler<BusEventArgs<RemoteControlPropertyResult>>((object o, BusEventArgs<RemoteControlPropertyResult> e) =>
                {
                    // Several controllers may share the view: the first answer counts.
                    if (signal.CurrentCount > 0) return;
                    bool expectedBool;
                    int expectedInt;

                    if (bool.TryParse(expectedString, out expectedBool))
                    {
                        bool value = Convert.ToBoolean(e.Message.Result);
                        if(value != expectedBool)
                        {
                            result = HttpStatusCode.NotFound;
                        }
                    }
                    else if (int.TryParse(expectedString, out expectedInt))
                    {
                        int value = Convert.ToInt32(e.Message.Result);
                        if (value != expectedInt)
                        {
                            result = HttpStatusCode.NotFound;
                        }
                    }
                    else
                    {
                        string value = Convert.ToString(e.Message.Result);
                        if (value != expectedString)
                        {
                            result = HttpStatusCode.NotFound;
                        }
                    }
                    signal.Release();
                });

                Bus<RemoteControlPropertyResult>.Instance.MessageRecieved += handler;

                // SubView stays unset here, unlike the five-segment route.
                Bus<RemoteControlPropertyRequested>.Instance.SendMessage(this, new RemoteControlPropertyRequested() { View = parameters.view, Control = parameters.control, Property = parameters.property });

                // No controller answers for an unknown view: that is a wrong expectation too.
                if (!await signal.WaitAsync(TimeSpan.FromSeconds(5)))
                    result = HttpStatusCode.NotFound;
                Bus<RemoteControlPropertyResult>.Instance.MessageRecieved -= handler;

                return result;
            });

            // Registered without a leading slash. The archive comes from the browsers folder under
            // the browser manager's base path.
            Get("Chrome58.zip", (parameters) =>
            {
                string zipPath = Path.Combine(BrowserManager.GetBrowserManager().BrowserBasePath, "browsers", "Chrome58.zip");
                // The whole file is read into memory and sent back as raw bytes.
                return new ByteArrayResponse(File.ReadAllBytes(zipPath), null);
            });

            Post("/ExecuteJavascript", (parameters) =>
            {
                // A web page's form post carries an Origin header; only clients that send none may
                // run scripts.
                if (Request.Headers["Origin"].Any())
                    return HttpStatusCode.Forbidden;
                // The script text comes from the posted form field named script.
                Bus<ExecuteJavascriptRequested>.Instance.SendMessage(this, new ExecuteJavascriptRequested() { Script = Request.Form["script"] });
                return HttpStatusCode.OK;
            });
        }

        /// <summary>
        /// Runs for every subscribed module instance; stopping a host that is already stopped is
        /// left to NancyHost.
        /// </summary>
        private void ProgramCloseRequested(object sender, BusEventArgs<RequestProgramClose> e)
        {
            // The null check covers the case where Start never ran.
            host?.Stop();
        }
    }
}
