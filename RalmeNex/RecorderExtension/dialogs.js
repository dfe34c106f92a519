// Runs in the page's own world: tells content.js about alert() and confirm() and the answer given.
(function () {
    var alert0 = window.alert, confirm0 = window.confirm;
    function tell(type, response) {
        window.dispatchEvent(new CustomEvent('ralmeNexDialog', { detail: JSON.stringify({ type: type, response: response }) }));
    }
    window.alert = function () {
        var result = alert0.apply(this, arguments);
        tell('mb_window_alert', null);
        return result;
    };
    window.confirm = function () {
        var result = confirm0.apply(this, arguments);
        tell('mb_window_confirm', result ? '1' : '0');
        return result;
    };
})();
