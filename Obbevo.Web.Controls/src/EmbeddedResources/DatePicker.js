// The date picker's client side (DatePicker, UdfDateBox): what the control's localisation and wire-up blocks call.
var Obbevo = window.Obbevo || {};

Obbevo.dp = {
    // The box's value when it took the focus (set by the wire-up); a date that can't be read goes back to it.
    lastDateValue: "",

    // Leaving a box: a date read in the picker's format, or in it without the day name, is written back in that format;
    // one that can't be read gives way to the value the box had.
    validateDate: function () {
        var box = $(this), text = $.trim(box.val()), format = box.datepicker("option", "dateFormat"), date = null;
        if (text === "") {
            return;
        }
        $.each([format, format.replace(/ D$/, "")], function (i, f) {
            try {
                date = $.datepicker.parseDate(f, text);
                return false;
            } catch (e) {
                return true;
            }
        });
        box.val(date ? $.datepicker.formatDate(format, date) : Obbevo.dp.lastDateValue);
    },

    // Called when the calendar closes; a page that acts once a date is set replaces it.
    afterSet: function () {
    }
};

// The calendar button's rollover: the button image dims while the pointer is on it.
Obbevo.calRollover = function (buttonImage) {
    if (!buttonImage) {
        return;
    }
    $("img.ui-datepicker-trigger").filter(function () { return $(this).attr("src") === buttonImage; })
        .css("cursor", "pointer")
        .hover(function () { $(this).css("opacity", 0.6); }, function () { $(this).css("opacity", 1); });
};
