// Stand-in of Android.App.DatePickerDialog and TimePickerDialog for the Android host stand-in: the
// dialog is recorded like any other; a run sets the date or time (UpdateDate/UpdateTime, as the
// picker wheels do) and presses OK, which raises DateSet/TimeSet.
using System;
using Android.Content;

namespace Android.App
{
    public class DatePickerDialog : AlertDialog
    {
        int year, month, dayOfMonth;

        /// <summary>The month counts from 0, as on Android.</summary>
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DateSet += callBack;
            UpdateDate(year, monthOfYear, dayOfMonth);
            SetButton(DialogButtonType.Positive, "OK", (dialog, which) => DateSet?.Invoke(this, new DateSetEventArgs(this.year, month, this.dayOfMonth)));
            SetButton(DialogButtonType.Negative, "Cancel", null);
        }

        public event EventHandler<DateSetEventArgs> DateSet;

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            this.year = year;
            this.month = month;
            this.dayOfMonth = dayOfMonth;
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int month, int dayOfMonth) { Year = year; Month = month; DayOfMonth = dayOfMonth; }
            public int Year { get; }
            public int Month { get; }
            public int DayOfMonth { get; }
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        int hourOfDay, minute;

        /// <summary>
        /// The is24HourView argument is ignored here. On Android it chooses between the 12-hour and
        /// the 24-hour display of the picker.
        /// </summary>
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            TimeSet += callBack;
            UpdateTime(hourOfDay, minute);
            SetButton(DialogButtonType.Positive, "OK", (dialog, which) => TimeSet?.Invoke(this, new TimeSetEventArgs(this.hourOfDay, this.minute)));
            SetButton(DialogButtonType.Negative, "Cancel", null);
        }

        public event EventHandler<TimeSetEventArgs> TimeSet;

        public void UpdateTime(int hourOfDay, int minuteOfHour)
        {
            this.hourOfDay = hourOfDay;
            minute = minuteOfHour;
        }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }
}
