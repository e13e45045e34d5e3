// The cancel-reason dialog (Controls/CancelReasonsDiag.ascx includes this script): the reasons its code registers
// (id, whether the reason needs notes) and its rules, using the variables it writes (emsCRBoxId, emsCRNoteId,
// requireCancelReason and the messages): a reason where requireCancelReason is 1 (the reason list's own required
// message), notes where the chosen reason needs them, no notes without a reason.
Obbevo.CancelReason = function (id, requireNotes) {
    this.id = id;
    this.requireNotes = requireNotes == 1;
};

Obbevo.CancelReasons = {
    list: [],
    add: function (reason) { this.list.push(reason); },
    reason: function () { return document.getElementById(emsCRBoxId).value; },
    // The notes box may come with white space in it: only what else it holds counts.
    notes: function () { return document.getElementById(emsCRNoteId).value.trim(); },
    // Shows the first rule broken in the dialog's message and says whether none is.
    validate: function () {
        var box = document.getElementById(emsCRBoxId), id = this.reason(), notes = this.notes(), message = "";
        var reason = this.list.filter(function (r) { return String(r.id) === id; })[0];
        if (!id && requireCancelReason == 1) message = box.errorMsg;
        else if (reason && reason.requireNotes && !notes) message = emsCancelReasonRequired;
        else if (!id && notes) message = emsCancelNotesButNoReason;
        document.getElementById("cancel-reason-message").textContent = message;
        return !message;
    }
};
