using System;
using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using garderen.Domain;
using garderen.Droid.Helpers;
using garderen.Helpers;

namespace garderen.Droid
{
    /// <summary>
    ///     Represents an adapter for the checkable measurements
    /// </summary>
    public class CheckableMeasurementCategoryAdapter : RecyclerView.Adapter, View.IOnClickListener
    {
        /// <summary>
        ///     Context
        /// </summary>
        private Context mContext;

        /// <summary>
        ///     Should we show the checkbox?
        /// </summary>
        private bool mShowCheckboxes;

        /// <summary>
        ///     The measurements to display
        /// </summary>
        public List<CheckableMeasurementCategory> MeasurementCategories { get; set; }

        /// <summary>
        ///     Creates a new instance of the CheckableMeasurementCategoryAdapter class.
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="measurementCategories">The measurements types to display</param>
        /// <param name="showCheckboxes">Should we display the checkboxes?</param>
        public CheckableMeasurementCategoryAdapter(Context context, List<CheckableMeasurementCategory> measurementCategories, bool showCheckboxes = true)
        {
            Logger.Info("Enter");
            mContext = context;
            mShowCheckboxes = showCheckboxes;
            MeasurementCategories = measurementCategories;
        }

        /// <summary>
        ///     Item selected event listener
        /// </summary>
        public event EventHandler<int> ItemClick;

        /// <summary>
        ///     Raises the item click event.
        /// </summary>
        /// <param name="position"></param>
        private void OnClick(int position)
            => ItemClick?.Invoke(this, position);

        /// <summary>
        ///     Gets the total number of items
        /// </summary>
        public override int ItemCount => MeasurementCategories == null ? 0 : MeasurementCategories.Count;

        /// <summary>
        ///     Called when the view holder is bound to data
        /// </summary>
        /// <param name="holder">View holder</param>
        /// <param name="position">Adapter position</param>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // cast
            var vh = holder as CheckableMeasurementCategoryViewHolder;

            if (MeasurementCategories != null)
            {
                var measurementCategory = MeasurementCategories[position];

                // checkbox
                vh.CheckBox.Checked = measurementCategory.Checked;
                // The position is stored as a Java Integer tag so the shared click listener can
                // tell which category a recycled checkbox belongs to; it is rewritten on every
                // bind because holders are reused.
                vh.CheckBox.Tag = new Java.Lang.Integer(position);
                // One listener, this adapter, serves every checkbox; the view-level click from the
                // view holder goes to ItemClick instead.
                vh.CheckBox.SetOnClickListener(this);

                // icon
                var iconName = ResourceHelper.GetIconName(measurementCategory, 192, null);
                vh.Icon.SetImageResource(ResourceHelper.GetDrawableId(mContext, iconName));
                // Unchecked categories are drawn at half opacity so the icon mirrors the checkbox
                // state.
                vh.Icon.Alpha = measurementCategory.Checked ? 1f : 0.5f;
            }
        }

        /// <summary>
        ///     Called when a view is clicked.
        /// </summary>
        /// <param name="v">View</param>
        public void OnClick(View v)
        {
            // check boxes
            if (v is CheckBox)
            {
                // Reads back the position set at bind time; a checkbox that was never bound has no
                // tag and would fail this cast.
                var position = (v.Tag as Java.Lang.Integer).IntValue();
                // Only the model is updated here; no notify call is made, so the icon alpha
                // refreshes on the next bind.
                MeasurementCategories[position].Checked = (v as CheckBox).Checked;
            }
        }

        /// <summary>
        ///     Called when the view holder is being created
        /// </summary>
        /// <param name="parent">Parent view</param>
        /// <param name="viewType">View type</param>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // create the view
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.CheckableMeasurementCategoryView, parent, false);

            // and the view holder
            var vh = new CheckableMeasurementCategoryViewHolder(itemView, OnClick, mShowCheckboxes);
            return vh;
        }

        /// <summary>
        ///     View holder for CheckableMeasurementCategories
        /// </summary>
        private class CheckableMeasurementCategoryViewHolder : RecyclerView.ViewHolder
        {
            /// <summary>
            ///     Icon
            /// </summary>
            public ImageView Icon { get; private set; }

            /// <summary>
            ///     Checkbox
            /// </summary>
            public CheckBox CheckBox { get; private set; }

            /// <summary>
            ///     Sets the individual elements of the view.
            /// </summary>
            /// <param name="itemView">View</param>
            /// <param name="listener">OnClick listener</param>
            /// <param name="showCheckboxes">Wether or not to display checkboxes</param>
            public CheckableMeasurementCategoryViewHolder(View itemView, Action<int> listener, bool showCheckboxes)
                : base(itemView)
            {
                // decide which icon and checkbox we display
                if (showCheckboxes)
                {
                    // With checkboxes shown the large icon is used and the small one hidden;
                    // otherwise the reverse.
                    Icon = itemView.FindViewById<ImageView>(Resource.Id.checkableMeasurementCategory_icon);
                    CheckBox = itemView.FindViewById<CheckBox>(Resource.Id.checkableMeasurementCategory_checkbox);
                    itemView.FindViewById<ImageView>(Resource.Id.checkableMeasurementCategory_icon_small).Visibility = ViewStates.Gone;
                }
                else
                {
                    Icon = itemView.FindViewById<ImageView>(Resource.Id.checkableMeasurementCategory_icon_small);
                    CheckBox = itemView.FindViewById<CheckBox>(Resource.Id.checkableMeasurementCategory_checkbox);
                    itemView.FindViewById<ImageView>(Resource.Id.checkableMeasurementCategory_icon).Visibility = ViewStates.Gone;
                }

                // The checkbox is still looked up in both branches so the adapter can always set
                // it, even when it is hidden.
                CheckBox.Visibility = showCheckboxes ? ViewStates.Visible : ViewStates.Gone;

                // handle on clicks
                itemView.Click += (sender, e) => listener(AdapterPosition);
            }
        }
    }
}
