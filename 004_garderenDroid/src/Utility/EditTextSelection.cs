/*
 * Makes an EditText act as a multi-select field: a click, or gaining focus, hides the keyboard and
 * opens a dialog with one checkbox per SelectionItem. Ticking a box updates that item's Checked
 * flag in place. OK cancels the dialog, and the cancel handler writes the checked values into Text
 * as a comma-separated list. SetItems must be called before the field can be tapped or focused,
 * because the dialog and GetSelectedItems read mItems.
 */
using Android.Content;
using Android.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Telephony;
using garderen.Droid.Helpers;

namespace garderen.Droid.Utility
{
    public class EditTextSelection : EditText, View.IOnClickListener, IDialogInterfaceOnMultiChoiceClickListener, IDialogInterfaceOnCancelListener, IDialogInterfaceOnClickListener, View.IOnFocusChangeListener
    {
        private Context mContext;
        /// <summary>
        /// The caller's list; the dialog edits these items directly, so the caller's objects change
        /// even when the user backs out.
        /// </summary>
        private List<SelectionItem> mItems;

        public EditTextSelection(Context context) : base(context)
        {
            mContext = context;
            SetOnClickListener(this);
            OnFocusChangeListener = this;
        }

        public EditTextSelection(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            mContext = context;
            SetOnClickListener(this);
            OnFocusChangeListener = this;
        }

        public EditTextSelection(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            mContext = context;
            SetOnClickListener(this);
            OnFocusChangeListener = this;
        }

        public void SetItems(List<SelectionItem> items)
        {
            mItems = items;
        }

        public List<SelectionItem> GetSelectedItems()
        {
            // Throws if SetItems has not been called yet.
            return mItems.Where(i => i.Checked).ToList();
        }

        public void OnClick(View v)
        {
            ShowAlert();
        }

        public void OnFocusChange(View v, bool hasFocus)
        {
            if (hasFocus)
            {
                ShowAlert();
            }
        }

        private void ShowAlert()
        {
            UIHelper.DismissKeyboard(this);

            var builder = new AlertDialog.Builder(mContext);
            // The label and checked arrays follow list order, so the dialog's which index matches
            // the index in mItems.
            builder.SetMultiChoiceItems(mItems.Select(i => i.Value).ToArray(), mItems.Select(i => i.Checked).ToArray(), this);
            builder.SetPositiveButton("OK", this);
            builder.SetOnCancelListener(this);
            builder.Show();
        }

        public void OnClick(IDialogInterface dialog, int which, bool isChecked)
        {
            if (isChecked)
            {
                // which is the position in mItems, given by the order in which ShowAlert built the
                // arrays.
                mItems[which].Checked = true;
            }
            else
            {
                mItems[which].Checked = false;
            }
        }

        public void OnCancel(IDialogInterface dialog)
        {
            var chosenItems = string.Empty;
            for (int i = 0; i < mItems.Count; i++)
            {
                if (mItems[i].Checked)
                {
                    chosenItems += mItems[i].Value + ",";
                }
            }

            // Checked items A and B build "A,B," and trimming gives "A,B"; with none checked Text
            // becomes empty. Back-button cancels also reach here and commit the choices.
            Text = chosenItems.TrimEnd(',', ' ');
        }

        public void OnClick(IDialogInterface dialog, int which)
        {
            // OK routes through Cancel, so OnCancel is the one place where Text is updated.
            dialog.Cancel();
        }
    }

    public class SelectionItem
    {
        public string Value { get; set; }

        public bool Checked { get; set; }
    }
}
