/*
 * Lists the values of a measurement. Each row shows its type icon and name, the formatted value
 * and unit coloured by range status, and a horizontal bar drawing of the shared range defined for
 * that value's type. OnBindViewHolder fills in the text, takes the colour from GetOutOfRangeType
 * against SharedData.Ranges, then calls DrawRangeItems for each matching range, and hides the bar
 * area when none matches. DrawRangeItems rebuilds the bar from plain views: a grey track, coloured
 * sub-ranges, grey dividers at inner boundaries, and a circle marking the value.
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
using Range = garderen.Domain.Range;
using garderen.Helpers;

namespace garderen.Droid.Adapters
{
    public class MeasurementValueAdapter : RecyclerView.Adapter
    {
        #region Fields & Properties

        private Context mContext;

        /// <summary>
        /// Optional in the constructor; a null list shows as empty and makes bind skip filling the
        /// row.
        /// </summary>
        public List<MeasurementValue> MeasurementValues { get; set; }

        #endregion

        #region Events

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

        public MeasurementValueAdapter(Context context, List<MeasurementValue> measurementValues = null)
        {
            Logger.Info("Enter");

            mContext = context;
            MeasurementValues = measurementValues;
        }

        #endregion

        #region Override methods

        public override int ItemCount
        {
            get
            {
                if (MeasurementValues == null)
                {
                    return 0;
                }
                return MeasurementValues.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            MeasurementValueViewHolder viewHolder = (holder as MeasurementValueViewHolder);

            if (MeasurementValues != null)
            {
                var measurementValue = MeasurementValues[position];

                // The icon name is built from the value at size 24 and resolved to a drawable id
                // at runtime.
                string iconName = ResourceHelper.GetBlackIconName(measurementValue, 24);
                viewHolder.Icon.SetImageResource(ResourceHelper.GetDrawableId(mContext, iconName));

                viewHolder.Type.Text = measurementValue.MeasurementType.TranslatedName;
                viewHolder.Value.Text = measurementValue.ConvertedValue.ToString("#,0.##");

                viewHolder.MeasurementUnit.SetText(UIHelper.FromHtml(measurementValue.GetMeasurementUnit()), TextView.BufferType.Spannable);

                // Normal, Above and Below each have a fixed colour and any other status falls back
                // to black; the value and unit always share the colour.
                Android.Graphics.Color color;

                var outOfRangeType = measurementValue.GetOutOfRangeType(garderen.Domain.SharedData.Ranges);
                switch (outOfRangeType)
                {
                    case OutOfRangeType.Normal:
                        color = Android.Graphics.Color.ParseColor("#009900");
                        break;
                    case OutOfRangeType.Above:
                        color = Android.Graphics.Color.ParseColor("#cc0000");
                        break;
                    case OutOfRangeType.Below:
                        color = Android.Graphics.Color.ParseColor("#0000cc");
                        break;
                    default:
                        color = Android.Graphics.Color.Black;
                        break;
                }

                viewHolder.Value.SetTextColor(color);
                viewHolder.MeasurementUnit.SetTextColor(color);

                // Records whether any shared range matches this value's type, so the range area
                // can be hidden when none does.
                bool atLeastOneRange = false;

                // Matching uses Equals on MeasurementType. DrawRangeItems clears the layout first,
                // so when several ranges match, only the last one drawn stays.
                foreach (var range in Domain.SharedData.Ranges)
                {
                    if (range.MeasurementType.Equals(measurementValue.MeasurementType))
                    {
                        atLeastOneRange = true;
                        DrawRangeItems(measurementValue, range, viewHolder);
                    }
                }

                viewHolder.RangeLayout.Visibility = atLeastOneRange ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Draws one range across the row's inner width. The track is inset by half the marker
        /// width on each side, so a marker centred on the range's minimum or maximum still fits.
        /// Range.Max must exceed Range.Min, because equal bounds make the decimal division below
        /// throw.
        /// </summary>
        private void DrawRangeItems(MeasurementValue measurementValue, Range range, MeasurementValueViewHolder viewHolder)
        {
            float height = 16f;
            float width = 16f;
            float lineWidth = 1f;
            float lineHeight = 24f;

            float widthPx = UIHelper.ConvertDpToPixel(mContext, (int)width);

            var displaySize = UIHelper.GetDisplaySize(mContext);
            // The available width is the full display width minus the container's left and right
            // padding.
            var totalWidth = displaySize.X - viewHolder.ContainerLayout.PaddingLeft - viewHolder.ContainerLayout.PaddingRight;

            int measureWidth = (int)(totalWidth - widthPx);
            int margin = (int)(widthPx / 2);

            decimal rangeWidth = range.Max - range.Min;

            // Example: a totalWidth of 1080 px and a widthPx of 48 give a measureWidth of 1032 and
            // a margin of 24; a range from 0 to 200 then yields 5.16 pixels per unit.
            decimal pixelsPerUnit = (decimal)measureWidth / rangeWidth;

            // A recycled holder still carries the previous range drawing, so the layout is emptied
            // before redrawing.
            viewHolder.RangeLayout.RemoveAllViews();

            //primero se dibuja la linea horizontal
            ImageView imageView = new ImageView(mContext);
            // The grey track spans the whole range and is added first, so the coloured sub-ranges
            // added later are drawn over it.
            imageView.SetBackgroundColor(UIHelper.GetColor(mContext, Resource.Color.colorLightGray));
            RelativeLayout.LayoutParams rllpView = new RelativeLayout.LayoutParams(0, 0);
            rllpView.Height = (int)UIHelper.ConvertDpToPixel(mContext, (int)height);
            rllpView.AddRule(LayoutRules.CenterVertical);
            rllpView.Width = measureWidth;
            rllpView.LeftMargin = margin;
            viewHolder.RangeLayout.AddView(imageView, rllpView);

            // segundo se dibujan los rangos de colores para los subranges
            foreach (var sub in range.RangeItems)
            {
                // Each sub-range becomes a coloured block on the same scale: with the numbers
                // above, a sub-range from 50 to 100 is 258 px wide and starts at 258 + 24 = 282
                // px.
                imageView = new ImageView(mContext);
                imageView.SetBackgroundColor(Color.ParseColor(sub.RangeItemLevel.Color));

                rllpView = new RelativeLayout.LayoutParams(0, 0);
                rllpView.Height = (int)UIHelper.ConvertDpToPixel(mContext, (int)height);
                rllpView.AddRule(LayoutRules.CenterVertical);
                rllpView.Width = (int)((sub.Max - sub.Min) * pixelsPerUnit);
                rllpView.LeftMargin = (int)((sub.Min - range.Min) * pixelsPerUnit) + margin;
                viewHolder.RangeLayout.AddView(imageView, rllpView);
            }

            // Every item except the first gets a divider at its Min, and every item except the
            // last gets one at its Max. Where two items touch, two dividers overlap at the shared
            // boundary; the outer ends of the range get none.
            for (int j = 0; j < range.RangeItems.Count; j++)
            {
                var rangeItem = range.RangeItems[j];

                if (j > 0)
                {
                    imageView = new ImageView(mContext);
                    imageView.SetBackgroundColor(UIHelper.GetColor(mContext, Resource.Color.colorGray));
                    rllpView = new RelativeLayout.LayoutParams(0, 0);
                    // Dividers are 1 dp wide and 24 dp tall, taller than the 16 dp track and
                    // vertically centred with it, so they stick out above and below it.
                    rllpView.Width = (int)UIHelper.ConvertDpToPixel(mContext, (int)lineWidth);
                    rllpView.Height = (int)UIHelper.ConvertDpToPixel(mContext, (int)lineHeight);
                    rllpView.AddRule(LayoutRules.CenterVertical);
                    rllpView.LeftMargin = (int)((rangeItem.Min - range.Min) * pixelsPerUnit) + margin;

                    viewHolder.RangeLayout.AddView(imageView, rllpView);
                }

                if (j < range.RangeItems.Count - 1)
                {
                    imageView = new ImageView(mContext);
                    imageView.SetBackgroundColor(UIHelper.GetColor(mContext, Resource.Color.colorGray));
                    rllpView = new RelativeLayout.LayoutParams(0, 0);
                    rllpView.Width = (int)UIHelper.ConvertDpToPixel(mContext, (int)lineWidth);
                    rllpView.Height = (int)UIHelper.ConvertDpToPixel(mContext, (int)lineHeight);
                    rllpView.AddRule(LayoutRules.CenterVertical);
                    rllpView.LeftMargin = (int)((rangeItem.Max - range.Min) * pixelsPerUnit) + margin;

                    viewHolder.RangeLayout.AddView(imageView, rllpView);
                }
            }

            // The marker is widthPx square, and its left edge sits at the value's offset without
            // the margin. Since the margin is half its width, its centre lands on the value's
            // point on the track, and a value outside the range puts it beyond the track ends.
            imageView = new ImageView(mContext);
            imageView.SetBackgroundResource(Resource.Drawable.range_circle);
            rllpView = new RelativeLayout.LayoutParams(0, 0);
            rllpView.Width = (int)UIHelper.ConvertDpToPixel(mContext, (int)width);
            rllpView.Height = (int)UIHelper.ConvertDpToPixel(mContext, (int)width);
            rllpView.AddRule(LayoutRules.CenterVertical);
            rllpView.LeftMargin = (int)((measurementValue.Value - range.Min) * pixelsPerUnit);
            viewHolder.RangeLayout.AddView(imageView, rllpView);
        }

        /// <summary>
        /// Every row uses the same layout; viewType is not used.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.MeasurementValueView, parent, false);
            MeasurementValueViewHolder viewHolder = new MeasurementValueViewHolder(itemView, OnClick);
            return viewHolder;
        }

        #endregion

        #region Internal class
        private class MeasurementValueViewHolder : RecyclerView.ViewHolder
        {
            #region Properties

            public ImageView Icon { get; private set; }

            public TextView Type { get; private set; }

            public TextView Value { get; private set; }

            public TextView MeasurementUnit { get; private set; }

            public RelativeLayout RangeLayout { get; private set; }

            /// <summary>
            /// Only its padding is read, to work out the width available for the range drawing.
            /// </summary>
            public RelativeLayout ContainerLayout { get; private set; }

            #endregion

            #region Constructor

            public MeasurementValueViewHolder(View itemView, Action<int> listener) : base(itemView)
            {
                Icon = itemView.FindViewById<ImageView>(Resource.Id.measurementValue_icon);
                Type = itemView.FindViewById<TextView>(Resource.Id.measurementValue_type);
                Value = itemView.FindViewById<TextView>(Resource.Id.measurementValue_value);
                MeasurementUnit = itemView.FindViewById<TextView>(Resource.Id.measurementValue_measurementUnit);
                RangeLayout = itemView.FindViewById<RelativeLayout>(Resource.Id.measurementValue_rangeItemsLayout);
                ContainerLayout = itemView.FindViewById<RelativeLayout>(Resource.Id.measurementValue_container);
                
                // AdapterPosition is read when tapped, so the index passed to ItemClick matches
                // the item's current place in the list.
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
