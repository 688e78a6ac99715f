// Client functions of the forums control panel.
var Forums = {
    // Remembers the forum editor of a control panel, so that the new-forum buttons can show it.
    Create: function (panelId, editorId) {
        Forums.editorId = editorId;
    }
};

// Shows the new forum editor and hides the button that asked for it.
function OnCreateNewForum(buttonId) {
    var editor = Forums.editorId ? document.getElementById(Forums.editorId) : null;
    if (editor) {
        editor.style.display = 'block';
    }
    Forums.buttonId = buttonId;
    var button = document.getElementById(buttonId);
    if (button) {
        button.style.display = 'none';
    }
}

// Hides the new forum editor again and shows the button that opened it.
function OnCancelNewForum() {
    var editor = Forums.editorId ? document.getElementById(Forums.editorId) : null;
    if (editor) {
        editor.style.display = 'none';
    }
    var button = Forums.buttonId ? document.getElementById(Forums.buttonId) : null;
    if (button) {
        button.style.display = '';
    }
}

// Shows or hides an element, such as a category's rename box.
function ToggleDiv(id) {
    var div = document.getElementById(id);
    if (div) {
        div.style.display = div.style.display == 'block' ? 'none' : 'block';
    }
}
