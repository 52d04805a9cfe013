/*
 * Shows measurement categories as RecyclerView items, each with its translated name in the
 * category's own colour and a large icon looked up by name. OnCreateViewHolder inflates the item
 * and hooks its click to OnClick, which raises ItemClick with the adapter position.
 * OnBindViewHolder then fills the cached views from the category at that position.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using garderen.Droid.Helpers;
using garderen.Domain;
using garderen.Helpers;

namespace garderen.Droid.Adapters
{
    public class MeasurementCategoryAdapter : RecyclerView.Adapter
    {
        #region Fields & Properties

        private Context mContext;

        /// <summary>
        /// Read directly by ItemCount and bind; a null list is shown as empty.
        /// </summary>
        public List<MeasurementCategory> MeasurementCategories { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised with the position of the tapped item, read at tap time.
        /// </summary>
        public event EventHandler<int> ItemClick;

        private void OnClick(int position)
        {
            if (ItemClick != null)
            {
                ItemClick(this, position);
            }
        }

        #endregion

        #region Constructor

        public MeasurementCategoryAdapter(Context context, List<MeasurementCategory> measurementCategories)
        {
            Logger.Info("Enter");

            mContext = context;
            MeasurementCategories = measurementCategories;
        }

        #endregion

        #region Override methods

        public override int ItemCount
        {
            get 
            { 
                // A null list yields zero items, so the RecyclerView never asks bind for a
                // position.
                if (MeasurementCategories == null)
                {
                    return 0;
                }

                return MeasurementCategories.Count; 
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            MeasurementCategoryViewHolder viewHolder = (holder as MeasurementCategoryViewHolder);

            // With a null list, bind leaves the recycled item's previous text and icon untouched.
            if (MeasurementCategories != null)
            {
                var measurementCategory = MeasurementCategories[position]; 

                viewHolder.Name.Text = measurementCategory.TranslatedName;
                // The category's Color string goes through Color.ParseColor, so it must be in a
                // form Android accepts, such as #RRGGBB.
                viewHolder.Name.SetTextColor(Color.ParseColor(measurementCategory.Color)); 

                // Asks for the icon name at size 192; ResourceHelper then maps that name to a
                // drawable id for this context.
                string iconName = ResourceHelper.GetIconName(measurementCategory, 192, null);

                viewHolder.Icon.SetImageResource(ResourceHelper.GetDrawableId(mContext, iconName));
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Every item uses the same layout; viewType is not used.
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.MeasurementCategoryView, parent, false);
            MeasurementCategoryViewHolder viewHolder = new MeasurementCategoryViewHolder(itemView, OnClick);
            return viewHolder;
        }

        #endregion

        #region Internal class
        private class MeasurementCategoryViewHolder : RecyclerView.ViewHolder
        {
            #region Properties

            public ImageView Icon { get; private set; }

            public TextView Name { get; private set; }

            #endregion

            #region Constructor

            public MeasurementCategoryViewHolder(View itemView, Action<int> listener) : base(itemView)
            {
                Icon = itemView.FindViewById<ImageView>(Resource.Id.measurementCategory_icon);
                Name = itemView.FindViewById<TextView>(Resource.Id.measurementCategory_name);

                // AdapterPosition is read at tap time, so the reported index follows the item
                // after insertions or removals above it.
                itemView.Click += (sender, e) =>
                {
                    listener(base.AdapterPosition);
                };
            }

            #endregion
        }

        #endregion
    }
}
