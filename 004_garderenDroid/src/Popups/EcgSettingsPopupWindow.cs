/*
 * Settings dialog that ties each radio group to fixed values through parallel id and value arrays.
 * The constructor checks, in each group, the button whose value equals the current setting, then
 * builds the dialog around the inflated view and shows it at once. Save reads the checked button
 * of each group back into the same EcgSettings object, dismisses the dialog and then runs the
 * callback. Closing the dialog without Save changes nothing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using garderen.Domain;
using garderen.Helpers;

namespace garderen.Droid.Popups
{
    /// <summary>
    /// Edits the ECG display settings in place: paper speed (mm/s), gain (mm/mV) and the low-pass
    /// filter. Save writes the checked choices into the settings and calls back.
    /// </summary>
    public class EcgSettingsPopupWindow
    {
        /// <summary>
        /// Each id array pairs with its value array by index, so both must keep the same length and
        /// order; for example, ecg_mm_sec_2 stands for 50.
        /// </summary>
        private static readonly int[] MM_SEC_IDS = { Resource.Id.ecg_mm_sec_1, Resource.Id.ecg_mm_sec_2 };
        private static readonly double[] MM_SEC_VALUES = { 25, 50 };

        private static readonly int[] MM_MV_IDS = { Resource.Id.ecg_mm_mv_1, Resource.Id.ecg_mm_mv_2, Resource.Id.ecg_mm_mv_3, Resource.Id.ecg_mm_mv_4 };
        private static readonly double[] MM_MV_VALUES = { 5, 10, 20, 40 };

        private static readonly int[] FILTER_IDS = { Resource.Id.ecg_filter_1, Resource.Id.ecg_filter_2, Resource.Id.ecg_filter_3, Resource.Id.ecg_filter_4 };
        private static readonly double[] FILTER_VALUES = { 25, 40, 100, 150 };

        private readonly EcgSettings mSettings;
        private readonly Action mOnSaved;
        private readonly View mView;
        private AlertDialog mDialog;

        public EcgSettingsPopupWindow(Context context, EcgSettings settings, Action onSaved)
        {
            Logger.Info("Enter");
            mSettings = settings;
            mOnSaved = onSaved;
            mView = LayoutInflater.From(context).Inflate(Resource.Layout.EcgSettingsPopupWindow, null);

            Check(MM_SEC_IDS, MM_SEC_VALUES, settings.MmSec);
            Check(MM_MV_IDS, MM_MV_VALUES, settings.MmPerMVolt);
            Check(FILTER_IDS, FILTER_VALUES, settings.Filter);
            mView.FindViewById<CompoundButton>(Resource.Id.ecg_filter_switch).Checked = settings.FilterEnable;

            mView.FindViewById<Button>(Resource.Id.save_button).Click += (s, e) => Save();

            // Shown from the constructor; the reference is kept only so that Save can dismiss it.
            mDialog = new AlertDialog.Builder(context)
                .SetTitle(context.GetString(Resource.String.settings))
                .SetView(mView)
                .Show();
        }

        private void Check(int[] ids, double[] values, double value)
        {
            for (int i = 0; i < ids.Length; i++)
            {
                // The comparison is exact, so a setting not in the table, for example MmSec 30,
                // leaves every button of that group unchecked.
                mView.FindViewById<RadioButton>(ids[i]).Checked = values[i] == value;
            }
        }

        /// <summary>
        /// The value of the checked choice, or the current one when none is checked.
        /// </summary>
        private double CheckedValue(int[] ids, double[] values, double current)
        {
            for (int i = 0; i < ids.Length; i++)
            {
                if (mView.FindViewById<RadioButton>(ids[i]).Checked)
                {
                    return values[i];
                }
            }

            // With no button checked, Save keeps the old value, so a MmSec of 30 survives a save
            // unchanged.
            return current;
        }

        private void Save()
        {
            Logger.Info("Enter");
            mSettings.MmSec = CheckedValue(MM_SEC_IDS, MM_SEC_VALUES, mSettings.MmSec);
            mSettings.MmPerMVolt = CheckedValue(MM_MV_IDS, MM_MV_VALUES, mSettings.MmPerMVolt);
            mSettings.Filter = CheckedValue(FILTER_IDS, FILTER_VALUES, mSettings.Filter);
            mSettings.FilterEnable = mView.FindViewById<CompoundButton>(Resource.Id.ecg_filter_switch).Checked;

            mDialog.Dismiss();
            // The callback runs after all four settings are written, so it sees the new values.
            mOnSaved?.Invoke();
        }
    }
}
