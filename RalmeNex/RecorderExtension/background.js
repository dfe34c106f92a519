// Holds the WebSocket to the recorder (RalmeNex TestRecorderService) and sends it every step as
// "messageType|{json TestStep}". The recorder listens on 24533 (test recorder) or 24534 (script recording);
// the first port that accepts is used.
var PORTS = [24533, 24534];
var portIndex = 0;
var socket = null;
var queue = [];
var chain = Promise.resolve();

function connect() {
    if (socket) return;
    var ws = new WebSocket('ws://127.0.0.1:' + PORTS[portIndex]);
    var opened = false;
    socket = ws;
    ws.onopen = function () {
        opened = true;
        while (queue.length) ws.send(queue.shift());
    };
    ws.onclose = function () {
        socket = null;
        if (!opened) portIndex = (portIndex + 1) % PORTS.length;
        if (queue.length) setTimeout(connect, opened ? 0 : 500);
    };
}

function post(text) {
    if (socket && socket.readyState === WebSocket.OPEN) socket.send(text);
    else {
        queue.push(text);
        connect();
    }
}

// Tabs in the order they were first seen give the window id (1, 2, ...) of a step; kept in session
// storage because the browser may stop and restart this worker.
function state() {
    return chrome.storage.session.get({ tabs: [], sequence: 0 });
}

function windowId(s, tabId) {
    var i = s.tabs.indexOf(tabId);
    if (i < 0) {
        s.tabs.push(tabId);
        i = s.tabs.length - 1;
    }
    return i + 1;
}

async function record(messageType, step, tabId) {
    var s = await state();
    step.sequence = ++s.sequence;
    step.data = step.data || {};
    step.data.window_id = windowId(s, tabId);
    if (step.data.element) step.data.element.document.window_id = step.data.window_id;
    await chrome.storage.session.set(s);
    post(messageType + '|' + JSON.stringify(step));
}

chrome.runtime.onMessage.addListener(function (message, sender) {
    var tabId = sender.tab ? sender.tab.id : -1;
    if ('mode' in message) {
        chrome.tabs.sendMessage(tabId, { mode: message.mode });
        return;
    }
    chain = chain.then(function () { return record(message.messageType, message.step, tabId); }).catch(function () { });
});

// Page loads of the top frame: the first one in a tab is the start page (the recorder adds its own
// mb_navigate) or a window a recorded click opened; an address typed by the user is a navigation;
// any other load (link, form, reload) is waited for.
chrome.webNavigation.onCommitted.addListener(function (details) {
    if (details.frameId !== 0 || !/^(https?|file):/.test(details.url)) return;
    chain = chain.then(async function () {
        var s = await state();
        if (s.tabs.indexOf(details.tabId) < 0) {
            windowId(s, details.tabId);
            await chrome.storage.session.set(s);
            return;
        }
        var typed = ['typed', 'generated', 'auto_bookmark', 'keyword', 'keyword_generated'].indexOf(details.transitionType) >= 0
            && details.transitionQualifiers.indexOf('forward_back') < 0;
        if (typed)
            await record('logEvent', { action_class: 'action', type: 'mb_navigate', data: { url: details.url } }, details.tabId);
        else
            await record('logEvent', { action_class: 'action', type: 'mb_waitpageload', data: { url: details.url } }, details.tabId);
    }).catch(function () { });
});
