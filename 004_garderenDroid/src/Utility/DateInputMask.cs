using Android.Text;
using Android.Widget;
using Android.Runtime;
using System.Text.RegularExpressions;
using Java.Lang;
using Java.Util;

namespace garderen.Droid.Utility
{
    public class DateInputMask : Java.Lang.Object, ITextWatcher, INoCopySpan
    {
        EditText input;
        string current = "";
        string ddmmyyyy = "DDMMYYYY";
        Calendar cal = Calendar.Instance;

        public DateInputMask(EditText input)
        {
            this.input = input;
            this.input.AddTextChangedListener(this);
        }

        public void BeforeTextChanged(ICharSequence s, int start, int count, int after)
        {
        }

        public void OnTextChanged(ICharSequence s, int start, int before, int count)
        {
            try
            {
                if (s.ToString().Equals(current))
                {
                    return;
                }

                // Strips everything that is not a digit, dots included, so only the typed digits
                // remain.
                var rgx = new Regex("[^\\d.]|\\.");
                var rawText = rgx.Replace(s.ToString(), "");
                var cleanCurrent = rgx.Replace(current, "");

                int cl = rawText.Length;
                int sel = cl;
                // Counts the slashes in front of the cursor: one after 2 digits, two after 4, for
                // example 5 digits puts the cursor at 7.
                for (int i = 2; i <= cl && i < 6; i += 2)
                {
                    sel++;
                }

                //Fix for pressing delete next to a forward slash
                if (rawText.Equals(cleanCurrent)) sel--;

                // Positions not typed yet are filled from the placeholder, so "1203" becomes
                // "1203YYYY" and shows as 12/03/YYYY.
                if (rawText.Length < 8)
                {
                    rawText = rawText + ddmmyyyy.Substring(rawText.Length);
                }
                else
                {
                    //This part makes sure that when we finish entering numbers
                    //the date is correct, fixing it otherwise
                    int day = Integer.ParseInt(rawText.Substring(0, 2));
                    int mon = Integer.ParseInt(rawText.Substring(2, 2));
                    int year = Integer.ParseInt(rawText.Substring(4, 4));

                    // Month is clamped to 1 through 12 and the year to 1900 through 2100 before
                    // the day is checked.
                    mon = mon < 1 ? 1 : mon > 12 ? 12 : mon;
                    // The day is set to 1 first, so today's day of month cannot roll the calendar
                    // into the next month.
                    cal.Set(CalendarField.DayOfMonth, 1);
                    cal.Set(CalendarField.Month, mon - 1);
                    year = (year < 1900) ? 1900 : (year > 2100) ? 2100 : year;
                    cal.Set(CalendarField.Year, year);
                    // ^first set year for the line below to work correctly
                    //with leap years - otherwise, date e.g. 29/02/2012
                    //would be automatically corrected to 28/02/2012

                    day = (day > cal.GetActualMaximum(CalendarField.DayOfMonth)) ? cal.GetActualMaximum(CalendarField.DayOfMonth) : day;
                    rawText = string.Format("{0:00}{1:00}{2:0000}", day, mon, year);
                }

                rawText = string.Format("{0}/{1}/{2}", rawText.Substring(0, 2), rawText.Substring(2, 2), rawText.Substring(4, 4));

                sel = sel < 0 ? 0 : sel;
                // Stored before SetText, because SetText fires this handler again and the equality
                // check at the top then stops the loop.
                current = rawText;
                input.SetText(current, TextView.BufferType.Spannable);
                // The cursor is kept inside the text length so SetSelection does not get an index
                // past the end.
                input.SetSelection(sel < current.Length ? sel : current.Length);
            }
            catch (System.Exception ex)
            {

            }
        }

        public void AfterTextChanged(IEditable s)
        {
        }
    }
}
