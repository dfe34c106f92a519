/*
 * Runs a WebSocket listener on every network interface and turns incoming text messages into
 * recorded test steps. Start creates the listener and a background accept loop. Each accepted
 * socket gets its own read loop, which parses 'type|json' text into a TestStep, drops steps that
 * match fixed type and selector filters, and publishes the rest as TestStepRecorded on the bus.
 * All state is static and shared by every connection. Stop cancels the shared token and stops the
 * listener.
 */
using RalmeNex.MessageBus;
using RalmeNex.MessageBus.Messages;
using RalmeNex.Shared.Helper;
using RalmeNex.Shared.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using vtortola.WebSockets;

namespace RalmeNex.Services
{
    public class TestRecorderService {

        private static vtortola.WebSockets.WebSocketListener recorderWebSocketServer;
        private readonly static log4net.ILog log = log4net.LogManager.GetLogger(typeof(TestRecorderService));

        /// <summary>
        /// Shared by all connections: after an mb_text_select step, the next non-null message read
        /// on any connection is dropped without being parsed.
        /// </summary>
        private static bool ignoreNextEvent = false;
        /// <summary>
        /// Replaced on each Start. Cancelling it ends the accept loop and every connection loop
        /// that was given its token.
        /// </summary>
        private static CancellationTokenSource cancellation;

        public static void Start(int port) {
            log.Debug("Starting Test Recorder on " + port);
            try {
                cancellation = new CancellationTokenSource();
                var options = new WebSocketListenerOptions();
                // An infinite ping timeout means idle connections are not timed out by the
                // listener's ping check.
                options.PingTimeout = Timeout.InfiniteTimeSpan;

                recorderWebSocketServer = new WebSocketListener(new IPEndPoint(IPAddress.Any, port), options);

                // Registers the RFC 6455 protocol handler, which the listener needs in order to
                // complete WebSocket handshakes.
                recorderWebSocketServer.Standards.RegisterStandard(new WebSocketFactoryRfc6455());

                // The task from StartAsync is not awaited; the accept loop is launched right after
                // on a thread-pool task.
                recorderWebSocketServer.StartAsync();

                var _listener = Task.Run(() => AcceptWebSocketClientsAsync(recorderWebSocketServer, cancellation.Token));
            }catch(Exception e) {
                // Start failures are only logged at Debug level; the caller receives no exception
                // or result.
                log.Debug("Failed to start recorder Service!", e);
            }
        }

        private static async System.Threading.Tasks.Task AcceptWebSocketClientsAsync(WebSocketListener server, CancellationToken token) {
            // A failed accept is logged and the loop carries on, so only cancellation ends it.
            while (!token.IsCancellationRequested) {
                try {
                    WebSocket ws = await server.AcceptWebSocketAsync(token).ConfigureAwait(false);
                    if (ws == null) continue;
                    // Each connection runs on its own fire-and-forget task, so one slow client
                    // does not block accepting others.
                    Task.Run(() => HandleConnectionAsync(ws, token));
                } catch (Exception ex) {
                    log.Debug("Error Accepting clients: " + ex.GetBaseException().Message);
                }
            }
        }

        private static async System.Threading.Tasks.Task HandleConnectionAsync(WebSocket ws, CancellationToken cancellation) {
            try {
                // Reads one text message at a time until the client disconnects or the token is
                // cancelled.
                while (ws.IsConnected && !cancellation.IsCancellationRequested) {
                    string msg = await ws.ReadStringAsync(cancellation).ConfigureAwait(false);
                    if (msg == null) continue;
                    if (ignoreNextEvent) {
                        ignoreNextEvent = false;
                        continue;
                    }

                    // Messages have the form 'type|json': for 'logApiResponse|{...}', the type is
                    // logApiResponse and the JSON is everything after the first '|'. A message
                    // without '|' makes Remove run past the end and throw, which ends this
                    // connection.
                    string messageType = msg.Split('|')[0];
                    TestStep eventToLog = JsonConvert.DeserializeObject<TestStep>(msg.Remove(0, messageType.Length + 1));

                    // These step types are dropped only when they arrive as logApiResponse; under
                    // any other message type they pass through.
                    if (messageType.Equals("logApiResponse") && (eventToLog.Type.Equals("mb_screenshot") || eventToLog.Type.Equals("mb_element_selection_stop") || eventToLog.Type.Equals("mb_text_selection_stop")  )) {
                        continue;
                    }

                    // The text-select step itself is still published; only the message after it is
                    // skipped.
                    if (eventToLog.Type.Equals("mb_text_select")) {
                        ignoreNextEvent = true;
                    }

                    //ignore recorder events
                    if (eventToLog.Type == "click" && eventToLog.ActionData != null && eventToLog.ActionData.Element != null && eventToLog.ActionData.Element.Selector != null && eventToLog.ActionData.Element.Selector.SelectorText.StartsWith("#ralmeNex")) {
                        continue;
                    }
                    // Same kind of filter applied to the response selector, which also drops the
                    // #recorderDiv prefix.
                    if (eventToLog.Response != null && !string.IsNullOrEmpty(eventToLog.Response.Selector) && (eventToLog.Response.Selector.StartsWith("#ralmeNex") || eventToLog.Response.Selector.StartsWith("#recorderDiv"))) {
                        continue;
                    }

                    // Steps on these three selectors are dropped whatever their type, not only
                    // clicks.
                    if (eventToLog.ActionData != null && eventToLog.ActionData.Element != null && eventToLog.ActionData.Element.Selector != null && (eventToLog.ActionData.Element.Selector.SelectorText.Equals("ralmeNexValidateText") || eventToLog.ActionData.Element.Selector.SelectorText.Equals("ralmeNexValidateElement") || eventToLog.ActionData.Element.Selector.SelectorText.Equals("ralmeNexAddScreenshot") )) {
                        continue;
                    }

                    // Surviving steps reach TestStepRecorded subscribers synchronously on this
                    // connection's task, with the socket as sender.
                    Bus<TestStepRecorded>.Instance.SendMessage(ws, new TestStepRecorded() { Step = eventToLog });
                }
            } catch (Exception ex) {
                // Any read, parse or subscriber exception ends this connection only. Errors from
                // Close are swallowed, and the socket is always disposed.
                log.Debug("Error Handling connection: " + ex.GetBaseException().Message);
                try {
                    ws.Close();
                } catch { }
            } finally {
                ws.Dispose();
            }
        }

        public static void Stop() {
            if(recorderWebSocketServer != null) {
                // Cancelling first lets the accept and read loops see the token before the
                // listener stops. Calling Stop when not started, or a second time, does nothing.
                cancellation.Cancel();
                recorderWebSocketServer.Stop();
                recorderWebSocketServer = null;
            }
        }

        private void ProgramCloseRequested(object sender, BusEventArgs<RequestProgramClose> e) {
            Stop();
        }
    }
}
