using Android.Widget;

namespace garderen.Droid.Helpers
{
    /// <summary>
    /// Extension forms of the UIHelper pickers, for callers that import this class statically.
    /// </summary>
    public static class UserInteractionsHelper
    {
        public static void ShowTimePickerOnClick(this EditText editText)
        {
            UIHelper.ShowTimePickerOnClick(editText);
        }
    }
}
