// Records the user's actions in every page and frame as test steps (the TestStep JSON of RalmeNex.Shared.Models)
// and hands them to background.js, which sends them to the recorder as "messageType|{json step}".
(function () {
    var mode = null; // 'text' or 'element' while a check is being picked

    function frameIndex() {
        if (window === window.top) return -1;
        var frames = window.parent.frames;
        for (var i = 0; i < frames.length; i++)
            if (frames[i] === window) return i;
        return -1;
    }

    // CSS path up to the nearest ancestor with a unique id, e.g. "#content > FORM:nth-child(1) > INPUT:nth-child(3)".
    function cssPath(el) {
        var parts = [];
        for (; el && el.nodeType === 1; el = el.parentElement) {
            if (el.id && document.querySelectorAll('#' + CSS.escape(el.id)).length === 1) {
                parts.unshift('#' + CSS.escape(el.id));
                break;
            }
            if (!el.parentElement) {
                parts.unshift(el.tagName);
                break;
            }
            parts.unshift(el.tagName + ':nth-child(' + (Array.prototype.indexOf.call(el.parentElement.children, el) + 1) + ')');
        }
        return parts.join(' > ');
    }

    function elementType(el) {
        var tag = el.tagName.toLowerCase();
        return tag === 'input' ? 'input-' + (el.type || 'text').toLowerCase() : tag;
    }

    function element(el) {
        return {
            id: 0,
            document: { id: 0, window_id: 1, index: frameIndex() },
            selector: { type: 'css', selector: cssPath(el) },
            type: elementType(el),
            type_counter: 0
        };
    }

    function send(messageType, step) {
        step.data = step.data || {};
        step.data.url = location.href;
        step.data.window_title = document.title;
        try {
            chrome.runtime.sendMessage({ messageType: messageType, step: step });
        } catch (e) { } // the extension was reloaded: this page no longer records
    }

    function userStep(type, el, data) {
        send('logEvent', { action_class: 'eventAction', type: type, data: { element: element(el), data: data || {} } });
    }

    function inRecorder(el) {
        return el && el.closest && el.closest('#recorderDiv');
    }

    // Choices are recorded by their change; a click on them as well would toggle them twice when replayed.
    function isChoice(el) {
        if (!el) return false;
        var tag = el.tagName;
        return tag === 'SELECT' || tag === 'OPTION' || (tag === 'INPUT' && (el.type === 'radio' || el.type === 'checkbox'));
    }

    function setMode(newMode) {
        chrome.runtime.sendMessage({ mode: newMode });
    }

    chrome.runtime.onMessage.addListener(function (message) {
        if ('mode' in message) {
            mode = message.mode;
            var div = document.getElementById('recorderDiv');
            if (div) {
                document.getElementById('ralmeNexValidateText').style.background = mode === 'text' ? '#ffd54f' : '';
                document.getElementById('ralmeNexValidateElement').style.background = mode === 'element' ? '#ffd54f' : '';
            }
        }
    });

    window.addEventListener('click', function (e) {
        var el = e.target;
        if (!el || el.nodeType !== 1 || inRecorder(el)) return;
        if (mode === 'element') {
            e.preventDefault();
            e.stopImmediatePropagation();
            el.style.outline = '';
            send('logApiResponse', { action_class: 'apiResponse', type: 'mb_element_select', response: { selector: cssPath(el), text: el.innerText, index: frameIndex() } });
            setMode(null);
            return;
        }
        var label = el.closest('label');
        if (isChoice(el) || (label && isChoice(label.control))) return;
        userStep('click', el);
    }, true);

    // After an mb_text_select the recorder drops the next message: the click that ends the selection.
    window.addEventListener('mouseup', function (e) {
        if (mode !== 'text' || inRecorder(e.target)) return;
        var selection = window.getSelection();
        var text = selection.toString().trim();
        if (!text) return;
        var anchor = selection.anchorNode.nodeType === 1 ? selection.anchorNode : selection.anchorNode.parentElement;
        send('logApiResponse', { action_class: 'apiResponse', type: 'mb_text_select', response: { text: text, selector: cssPath(anchor), index: frameIndex() } });
        setMode(null);
    }, true);

    window.addEventListener('mouseover', function (e) {
        if (mode === 'element' && !inRecorder(e.target)) e.target.style.outline = '2px solid #e53935';
    }, true);
    window.addEventListener('mouseout', function (e) {
        if (mode === 'element') e.target.style.outline = '';
    }, true);

    window.addEventListener('keypress', function (e) {
        if (inRecorder(e.target) || e.key === 'Enter' || e.key.length !== 1) return;
        userStep('keypress', e.target, { char: e.key });
    }, true);

    // Enter and Backspace are the keys a "keyup" step replays (key code 13, any other code). Taken on keydown,
    // because Enter may submit a form and leave the page before its keyup.
    window.addEventListener('keydown', function (e) {
        if (inRecorder(e.target) || (e.keyCode !== 13 && e.keyCode !== 8)) return;
        userStep('keyup', e.target, { key_code: e.keyCode });
    }, true);

    window.addEventListener('change', function (e) {
        var el = e.target;
        if (!isChoice(el) || inRecorder(el)) return;
        userStep('change', el, el.tagName === 'SELECT' ? { value: el.value, index: el.selectedIndex } : { value: el.value });
    }, true);

    window.addEventListener('ralmeNexDialog', function (e) {
        var dialog = JSON.parse(e.detail);
        send('logEvent', { action_class: 'action', type: dialog.type, data: { response: dialog.response } });
    });

    function button(id, text, onClick) {
        var b = document.createElement('button');
        b.id = id;
        b.type = 'button';
        b.textContent = text;
        b.style.cssText = 'margin:2px;padding:2px 6px;font:12px sans-serif;cursor:pointer;';
        b.addEventListener('click', onClick);
        return b;
    }

    // The recorder's own buttons, in the top page only: pick a text or an element to check, take a screenshot.
    function addRecorderDiv() {
        if (window !== window.top || document.getElementById('recorderDiv') || !document.body) return;
        var div = document.createElement('div');
        div.id = 'recorderDiv';
        div.style.cssText = 'position:fixed;right:4px;bottom:4px;z-index:2147483647;background:#fff;border:1px solid #888;padding:2px;';
        div.appendChild(button('ralmeNexValidateText', 'Check text', function () { setMode(mode === 'text' ? null : 'text'); }));
        div.appendChild(button('ralmeNexValidateElement', 'Check element', function () { setMode(mode === 'element' ? null : 'element'); }));
        div.appendChild(button('ralmeNexAddScreenshot', 'Screenshot', function () {
            send('logEvent', { action_class: 'action', type: 'mb_screenshot' });
        }));
        document.body.appendChild(div);
    }

    if (document.readyState === 'loading')
        document.addEventListener('DOMContentLoaded', addRecorderDiv);
    else
        addRecorderDiv();
})();
