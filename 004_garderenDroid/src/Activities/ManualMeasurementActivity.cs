/*
 * Builds a form with one input row per scalar measurement type of the current category, checks the
 * category's required fields, and passes the parsed values on for saving. OnCreate picks the
 * matching mandatory-field rule, styles the header from the category, and calls
 * ShowMeasurementTypes, which inflates the rows in mScalarMeasurementTypes order.
 * CheckMandatoryFields and GetMeasurementValues depend on that order, because they map child i
 * back to type i. Both the Save button and Enter on the last field go through TrySave, which calls
 * DoSave only when the required-field check passes.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Bindings.CrashlyticsKit;
using System;
using System.Collections.Generic;
using System.Linq;
using garderen.Domain;
using garderen.Droid.Helpers;
using garderen.Helpers;

namespace garderen.Droid.Activities
{
    [Activity(Label = "ManualMeasurementActivity", ConfigurationChanges = ConfigChanges.Locale | ConfigChanges.Orientation)]
    public class ManualMeasurementActivity: BaseMeasurementActivity, View.IOnKeyListener
    {
        protected LinearLayout mLinearLayout;
        protected RelativeLayout mHeaderLayout;
        protected Button mSaveButton;
        protected EditText mLastEditText;

        /// <summary>
        /// Null when no rule in Constants.MANDATORY_MEASUREMENT_FIELDS matches the category, and
        /// then any single filled row is enough to save.
        /// </summary>
        protected MandatoryMeasurementField mMandatoryField;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");
            base.OnCreate(savedInstanceState);
            Crashlytics.SetString("activity", "ManualMeasurementActivity");

            SetContentView(Resource.Layout.ManualMeasurementActivity);

            try
            {
                // The first rule whose category code matches, ignoring case, wins, and any later
                // rule for the same code is ignored.
                foreach (MandatoryMeasurementField field in Constants.MANDATORY_MEASUREMENT_FIELDS)
                {
                    if (mMeasurementCategory.Code.Equals(field.MeasurementCategoryCode, StringComparison.InvariantCultureIgnoreCase))
                    {
                        mMandatoryField = field;
                        break;
                    }
                }

                Initialize(GetString(Resource.String.add_measurement), HomeButtonStyles.Back);

                mTitle = FindViewById<TextView>(Resource.Id.addMeasurement_title);
                mTitle.Text = mMeasurementCategory.TranslatedName;

                mIcon = FindViewById<ImageView>(Resource.Id.addMeasurement_icon);
                mIcon.SetImageResource(ResourceHelper.GetDrawableId(this, ResourceHelper.GetWhiteIconName(mMeasurementCategory)));

                mHeaderLayout = FindViewById<RelativeLayout>(Resource.Id.addMeasurement_headerLayout);
                mHeaderLayout.SetBackgroundColor(Color.ParseColor(mMeasurementCategory.Color));

                mSaveButton = FindViewById<Button>(Resource.Id.addMeasurement_save);
                mSaveButton.Click += delegate { TrySave(); };

                mLinearLayout = FindViewById<LinearLayout>(Resource.Id.addMeasurement_linearLayout);

                ShowMeasurementTypes();
            }
            catch (Exception ex)
            {
                ManageError(ex, null, true, true);
            }
        }

        protected override void OnResume()
        {
            Logger.Info("Enter");
            base.OnResume();
            Crashlytics.SetString("activity", "ManualMeasurementActivity");
        }


        protected void ShowMeasurementTypes()
        {
            Logger.Info("Enter");
            
            // Clearing first lets a rebuild start from zero rows and no key-listener target, so no
            // stale fields remain.
            mLinearLayout.RemoveAllViews();

            mLastEditText = null;

            foreach (MeasurementType type in mScalarMeasurementTypes)
            {
                string rangeText = null;

                // The hint comes from the first range whose type id matches, ignoring case; with
                // no match the hint stays null. For min 1234.5 and max 2000, "#,0.##" gives
                // "1,234.5" and "2,000" in a culture with comma grouping.
                foreach (Domain.Range range in SharedData.Ranges)
                    if (range.MeasurementType.Id.Equals(type.Id, StringComparison.InvariantCultureIgnoreCase))
                    {
                        rangeText = string.Format(GetString(Resource.String.range_interval), range.ConvertedMin.ToString("#,0.##"), range.ConvertedMax.ToString("#,0.##"));
                        break;
                    }

                View view = LayoutInflater.Inflate(Resource.Layout.MeasurementValueEditView, mLinearLayout, false);

                // Overwritten on every pass, so after the loop it holds the field of the last row.
                mLastEditText = view.FindViewById<EditText>(Resource.Id.measurementValueEdit_value);

                bool isMandatory = (mMandatoryField != null && mMandatoryField.MeasurementTypeIDs.Contains(type.Id));

                view.FindViewById<TextView>(Resource.Id.measurementValueEdit_type).Text = string.Format("{0}{1}: ", type.TranslatedName, isMandatory ? "*" : null);
                view.FindViewById<TextView>(Resource.Id.measurementValueEdit_unit).SetText(UIHelper.FromHtml(type.GetMeasurementUnit()), TextView.BufferType.Spannable);

                view.FindViewById<ImageView>(Resource.Id.measurementValueEdit_icon).SetImageResource(ResourceHelper.GetDrawableId(this, ResourceHelper.GetBlackIconName(type)));

                view.FindViewById<EditText>(Resource.Id.measurementValueEdit_value).Hint = rangeText;

                mLinearLayout.AddView(view);
            }

            // Only the last field gets Enter-to-save, and there is none when the category has no
            // scalar types.
            if(mLastEditText != null)
            {
                mLastEditText.SetOnKeyListener(this);
            }
        }

        protected void TrySave()
        {
            // The message matches the rule that failed: no rule asks for any one value, an Or rule
            // for one listed value, and an And rule for every listed value.
            if(!CheckMandatoryFields())
            {
                if(mMandatoryField == null)
                {
                    ShowMessage(GetString(Resource.String.measurement_need_one_field_error));
                }
                else if (mMandatoryField.LogicalOperator == LogicalOperators.Or)
                {
                    ShowMessage(GetString(Resource.String.measurement_one_mandatory_field_error));
                }
                else
                {
                    ShowMessage(GetString(Resource.String.measurement_all_mandatory_fields_error));
                }
            }
            else
            {
                DoSave();
            }
            
        }

        public bool OnKey(View v, [GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            Logger.Info("Enter");
            // Reacting only to key-down means one Enter press saves once, and returning true
            // consumes that press.
            if (v == mLastEditText && e.Action == KeyEventActions.Down && keyCode == Keycode.Enter)
            {
                TrySave();
                return true;
            }
            return false;
        }

        protected bool CheckMandatoryFields()
        {
            // Filled only for an And rule: each listed type id starts false and turns true when
            // its row has text. For ids A and B with only A filled, the result is A true, B false,
            // so the check fails.
            Dictionary<string, bool> mandatoryFieldResults = null;

            if (mMandatoryField != null && mMandatoryField.LogicalOperator == LogicalOperators.And)
            {
                mandatoryFieldResults = new Dictionary<string, bool>();

                foreach (string typeId in mMandatoryField.MeasurementTypeIDs)
                {
                    mandatoryFieldResults.Add(typeId, false);
                }
            }

            for (int i = 0; i < mLinearLayout.ChildCount; i++)
            {
                // Row i matches type i because ShowMeasurementTypes adds one row per type in list
                // order.
                MeasurementType type = mScalarMeasurementTypes[i];
                View view = mLinearLayout.GetChildAt(i);
                EditText editText = view.FindViewById<EditText>(Resource.Id.measurementValueEdit_value);

                if (!string.IsNullOrEmpty(editText.Text))
                {
                    if(mMandatoryField == null)
                    {
                        return true;
                    }
                    else if (mMandatoryField != null)
                    {
                        if (mMandatoryField.LogicalOperator == LogicalOperators.Or && mMandatoryField.MeasurementTypeIDs.Contains(type.Id))
                        {
                            return true;
                        }
                        else if (mMandatoryField.LogicalOperator == LogicalOperators.And && 
                                   mMandatoryField.MeasurementTypeIDs.Contains(type.Id) && mandatoryFieldResults.ContainsKey(type.Id))
                        {
                            mandatoryFieldResults[type.Id] = true;
                        }
                    }
                }
            }

            // Reaching here without the dictionary means no rule and no filled row, or an Or rule
            // with none of its listed rows filled, so the check fails. An And rule with no listed
            // ids passes even when every row is empty.
            if (mandatoryFieldResults != null)
            {
                foreach (bool result in mandatoryFieldResults.Values)
                {
                    if(result == false)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        protected override List<MeasurementValue> GetMeasurementValues()
        {
            List<MeasurementValue> measurementValues = new List<MeasurementValue>();

            for (int i = 0; i < mLinearLayout.ChildCount; i++)
            {
                View view = mLinearLayout.GetChildAt(i);
                EditText editText = view.FindViewById<EditText>(Resource.Id.measurementValueEdit_value);

                if (!string.IsNullOrEmpty(editText.Text))
                {
                    string value = editText.Text;

                    // Commas and periods both become a period and then the device's decimal
                    // separator, so decimal.Parse with the current culture accepts either. For
                    // example, "3,5" becomes "3.5" and then "3,5" again on a comma-separator
                    // device.
                    value = value.Replace(",", ".");

                    value = value.Replace(".", UIHelper.GetDecimalSeparator());

                    decimal convertedValue = decimal.Parse(value);

                    MeasurementValue measurementValue = new MeasurementValue();
                    // The type comes from the row index, using the same row-to-type order as
                    // CheckMandatoryFields.
                    measurementValue.MeasurementType = mScalarMeasurementTypes[i];
                    measurementValue.SetConvertedValue(convertedValue);

                    measurementValues.Add(measurementValue);
                }
            }

            return measurementValues;
        }

        /// <summary>
        /// The timestamp is the local time at the moment the values are read.
        /// </summary>
        protected override DateTime GetMeasurementDate()
        {
            return DateTime.Now;
        }
    }
}
