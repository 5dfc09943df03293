// Buttons with data-message post that message to the tool.
document.querySelectorAll('[data-message]').forEach(function (button) {
    button.addEventListener('click', function () {
        window.chrome.webview.postMessage(button.getAttribute('data-message'));
    });
});
