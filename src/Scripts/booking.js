// Opens a row's booking dialog for the free time appId, described by text.
function BookTime(dialogId, hiddenAppIdId, detailsId, hiddenTextDetailsId, appId, text, userId) {
    document.getElementById(hiddenAppIdId).value = appId;
    document.getElementById(hiddenTextDetailsId).value = text;
    document.getElementById(detailsId).innerText = text;
    document.getElementById(dialogId).style.display = "block";
}
