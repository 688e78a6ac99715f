// Client functions of the forums RSS settings control.

// Shows the summary length field only for the Summary syndication type.
function ShowLengthFieldForums(list, fieldId) {
    var field = document.getElementById(fieldId);
    if (field) {
        field.style.display = list.value == 'Summary' ? 'block' : 'none';
    }
}

// Shows the forum tree when "chosen forums" is picked, hides it for all forums.
function toggleTreeView(treeId, option) {
    var tree = document.getElementById(treeId);
    if (tree) {
        tree.style.display = option == 'ChooseForums' ? 'block' : 'none';
    }
}

// Sets the forum tree's visibility once the page has loaded.
function setOnLoad(treeId, option) {
    var previous = window.onload;
    window.onload = function () {
        if (previous) {
            previous();
        }
        toggleTreeView(treeId, option);
    };
}
