/*
 * Binds measurements to RecyclerView cards, one card per measurement, each holding a row of value
 * subviews rebuilt on every bind. OnCreateViewHolder inflates the card and gives the private view
 * holder OnClick as its callback, which raises ItemClick with a position. OnBindViewHolder fills
 * in the date, optional patient details, one subview per measurement value with range-based
 * colouring, and the status icons. When animation is enabled, the card container starts its
 * animation each time it is attached to the window and has it cleared on detach.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Views.Animations;
using Java.Lang;
using garderen.Droid.Helpers;
using garderen.Domain;
using garderen.Helpers;
using Object = Java.Lang.Object;

namespace garderen.Droid.Adapters
{
    public class MeasurementAdapter : RecyclerView.Adapter
    {
        #region Fields & Properties

        private readonly Context mContext;
        /// <summary>
        /// When true, cards animate on attach and stop animating on detach.
        /// </summary>
        private readonly bool mAnimate;
        /// <summary>
        /// Fixed in the constructor; when true, bind fills in and shows the patient name and birth
        /// date.
        /// </summary>
        private readonly bool mShowPatient;

        /// <summary>
        /// Read on every ItemCount and bind call; a null list counts as empty.
        /// </summary>
        public List<Measurement> Measurements { get; set; }

        public List<Domain.Range> Ranges { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised with the position of the tapped card, or of the card that owns a tapped value
        /// subview.
        /// </summary>
        public event EventHandler<int> ItemClick;

        /// <summary>
        /// Passed to every view holder as its click callback, so a holder reports taps without a
        /// reference to the adapter.
        /// </summary>
        private void OnClick(int position)
        {
            if (ItemClick != null)
            {
                ItemClick(this, position);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Animate and showPatient stay fixed for the adapter's life; the lists can be replaced
        /// later through the properties.
        /// </summary>
        public MeasurementAdapter(Context context, List<Measurement> measurements, List<Domain.Range> ranges, bool animate, bool showPatient = false)
        {
            Logger.Info("Enter");

            mContext = context;
            mAnimate = animate;
            Measurements = measurements;
            Ranges = ranges;
            mShowPatient = showPatient;
        }

        #endregion

        #region Override methods

        public override int ItemCount
        {
            get
            {
                // A null list is treated as empty, so the RecyclerView shows no cards instead of
                // failing.
                if (Measurements == null)
                {
                    return 0;
                }
                return Measurements.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // With a null holder or list, bind does nothing and the recycled card keeps whatever
            // it showed before.
            if (holder != null && Measurements != null)
            {
                var viewHolder = (holder as MeasurementViewHolder);
                var measurement = Measurements[position];
                var measurementCategory = measurement.MeasurementCategory;

                // The format puts the day/month/year date on the first line and the 24-hour time
                // with its AM/PM designator on the second.
                viewHolder.Date.Text = measurement.Date.ToString("dd/MM/yyyy\nHH:mm tt");

                // Patient details are filled in only when the adapter was built with showPatient.
                if (mShowPatient)
                {
                    viewHolder.PatientName.Text = string.Format("{0} {1}", measurement.Patient.FirstName, measurement.Patient.LastName);
                    viewHolder.PatientBirthDate.Text = string.Format("{0} {1}", mContext.GetString(Resource.String.profile_birthdate), measurement.Patient.BirthDate.ToString("dd/MM/yyyy"));

                    viewHolder.PatientInfoLayout.Visibility = ViewStates.Visible;
                }

                // A recycled holder still carries the previous measurement's subviews, so they are
                // removed before new ones are added.
                viewHolder.ValuesLayout.RemoveAllViews();

                if (measurement.MeasurementValues != null)
                {
                    for (int i = 0; i < measurement.MeasurementValues.Count; i++)
                    {
                        var measurementValue = measurement.MeasurementValues[i];

                        // Inflated with the values layout as parent for its layout params but not
                        // attached (false), so the AddView at the end of the loop adds it exactly
                        // once.
                        View view = LayoutInflater.From(mContext).Inflate(Resource.Layout.MeasurementSubview, viewHolder.ValuesLayout, false);

                        // A subview takes the touch itself, so it forwards to the holder's
                        // listener with the position captured at bind time; the card's own click
                        // reads AdapterPosition when tapped.
                        view.Click += (sender, e) =>
                        {
                            viewHolder.ClickListener(position);
                        };

                        TextView nameLabel = view.FindViewById<TextView>(Resource.Id.measurement_subview_name);
                        nameLabel.Text = measurementValue.MeasurementType.TranslatedName;

                        TextView valueLabel = view.FindViewById<TextView>(Resource.Id.measurement_subview_value);
                        // Uses grouping and at most two decimals: 1234.5 shows as 1,234.5 and 7
                        // shows as 7, with separators from the current culture.
                        valueLabel.Text = measurementValue.ConvertedValue.ToString("#,0.##");

                        TextView muLabel = view.FindViewById<TextView>(Resource.Id.measurement_subview_measurementUnit);
                        // The unit string is parsed as HTML, so any markup in it keeps its
                        // formatting in the label.
                        muLabel.SetText(UIHelper.FromHtml(measurementValue.GetMeasurementUnit()), TextView.BufferType.Spannable);

                        ImageView iconView = view.FindViewById<ImageView>(Resource.Id.measurement_subview_icon);

                        // The two listed category ids skip range colouring. Every other category
                        // colours the value and unit by where the value falls against the shared
                        // ranges.
                        if (measurementCategory.Id != "da2d2125-6139-420f-bf94-bd5bcc538aa6" && measurementCategory.Id != "ccdc69a4-37b6-4276-905c-c752ab476027")
                        {
                            // Above and Below show a matching arrow icon and Normal hides the
                            // icon. Any other result colours both labels black and leaves the icon
                            // as inflated.
                            switch (measurementValue.GetOutOfRangeType(SharedData.Ranges))
                            {
                                case OutOfRangeType.Normal:
                                    valueLabel.SetTextColor(Color.ParseColor("#009900"));
                                    muLabel.SetTextColor(Color.ParseColor("#009900"));
                                    iconView.Visibility = ViewStates.Gone;
                                    break;
                                case OutOfRangeType.Above:
                                    valueLabel.SetTextColor(Color.ParseColor("#cc0000"));
                                    muLabel.SetTextColor(Color.ParseColor("#cc0000"));
                                    iconView.SetImageResource(Resource.Drawable.ic_arrow_up_red_16dp);
                                    iconView.Visibility = ViewStates.Visible;
                                    break;
                                case OutOfRangeType.Below:
                                    valueLabel.SetTextColor(Color.ParseColor("#0000cc"));
                                    muLabel.SetTextColor(Color.ParseColor("#0000cc"));
                                    iconView.SetImageResource(Resource.Drawable.ic_arrow_down_blue_16dp);
                                    iconView.Visibility = ViewStates.Visible;
                                    break;
                                default:
                                    valueLabel.SetTextColor(Color.Black);
                                    muLabel.SetTextColor(Color.Black);
                                    break;
                            }
                        }

                        // For the two listed categories, the unit and arrow are hidden. The second
                        // id shows the under-processing text until the measurement has medical
                        // reports; in every other case the value label is hidden too.
                        if (measurementCategory.Id == "da2d2125-6139-420f-bf94-bd5bcc538aa6" || measurementCategory.Id == "ccdc69a4-37b6-4276-905c-c752ab476027")
                        {
                            muLabel.Visibility = ViewStates.Gone;
                            iconView.Visibility = ViewStates.Gone;
                            if (measurementCategory.Id == "ccdc69a4-37b6-4276-905c-c752ab476027" && !measurement.HasMedicalReports)
                            {
                                valueLabel.Text = mContext.GetString(Resource.String.under_processing);
                            }
                            else
                            {
                                valueLabel.Visibility = ViewStates.Gone;
                            }
                        }

                        viewHolder.ValuesLayout.AddView(view);
                    }
                }

                // Card-level icons are set after the value loop and reflect flags on the
                // measurement itself, not on its values.
                string iconName = ResourceHelper.GetBlackIconName(measurement.MeasurementCategory, 24);
                viewHolder.Icon.SetImageResource(ResourceHelper.GetDrawableId(mContext, iconName));
                // Each status icon is set to Visible or Gone explicitly, so a recycled card never
                // keeps the previous measurement's icons.
                viewHolder.IconOffline.Visibility = measurement.IsOffline ? ViewStates.Visible : ViewStates.Gone;
                viewHolder.IconReport.Visibility = measurement.HasMedicalReports ? ViewStates.Visible : ViewStates.Gone;
                viewHolder.IconSelfMade.Visibility = measurement.IsSelfMade ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Attach happens each time a card scrolls into view, so with animation enabled the card
        /// animation replays on every appearance.
        /// </summary>
        public override void OnViewAttachedToWindow(Object holder)
        {
            base.OnViewAttachedToWindow(holder);
            if (mAnimate)
            {
                Animation animation = AnimationUtils.LoadAnimation(mContext, Resource.Animation.card_animation);
                (holder as MeasurementViewHolder).Container.StartAnimation(animation);
            }
        }

        /// <summary>
        /// Clearing on detach stops an animation still running when the card leaves the window.
        /// </summary>
        public override void OnViewDetachedFromWindow(Object holder)
        {
            base.OnViewDetachedFromWindow(holder);
            if (mAnimate)
            {
                (holder as MeasurementViewHolder).Container.ClearAnimation();
            }
        }

        /// <summary>
        /// Every card uses the same layout; viewType is not used.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.MeasurementView, parent, false);
            MeasurementViewHolder viewHolder = new MeasurementViewHolder(itemView, OnClick);
            return viewHolder;
        }

        #endregion

        #region Inner classes
        /// <summary>
        /// Looks up the card's child views once at creation, so bind does not search the view tree
        /// on every call.
        /// </summary>
        private class MeasurementViewHolder : RecyclerView.ViewHolder
        {
            #region Properties

            public RelativeLayout Container { get; private set; }

            public ImageView Icon { get; private set; }

            public ImageView IconOffline { get; private set; }

            public ImageView IconReport { get; private set; }

            public ImageView IconSelfMade { get; private set; }

            public TextView Date { get; private set; }

            public HorizontalScrollView ScrollView { get; private set; }

            public LinearLayout ValuesLayout { get; private set; }

            public LinearLayout PatientInfoLayout { get; private set; }

            public TextView PatientName { get; private set; }

            public TextView PatientBirthDate { get; private set; }

            /// <summary>
            /// Stays null when no listener is given; the adapter always passes OnClick.
            /// </summary>
            public Action<int> ClickListener { get; private set; }

            #endregion

            #region Constructor

            public MeasurementViewHolder(View itemView, Action<int> listener) : base(itemView)
            {
                // With a null view, no child view is looked up and every property stays null.
                if (itemView != null)
                {
                    Container = itemView.FindViewById<RelativeLayout>(Resource.Id.measurement_frameLayout);
                    Icon = itemView.FindViewById<ImageView>(Resource.Id.measurement_icon);
                    IconOffline = itemView.FindViewById<ImageView>(Resource.Id.measurement_icon_cloud);
                    IconSelfMade = itemView.FindViewById<ImageView>(Resource.Id.self_made_measurement_icon);
                    IconReport = itemView.FindViewById<ImageView>(Resource.Id.measurement_icon_report);
                    Date = itemView.FindViewById<TextView>(Resource.Id.measurement_date);
                    ScrollView = itemView.FindViewById<HorizontalScrollView>(Resource.Id.measurement_horizontalScrollView);
                    ValuesLayout = itemView.FindViewById<LinearLayout>(Resource.Id.measurement_values_layout);
                    PatientInfoLayout = itemView.FindViewById<LinearLayout>(Resource.Id.patient_info_layout);
                    PatientName = itemView.FindViewById<TextView>(Resource.Id.patient_name);
                    PatientBirthDate = itemView.FindViewById<TextView>(Resource.Id.patient_birth_date);

                    // The card's own click reports AdapterPosition read at tap time, so it follows
                    // the item after moves without a rebind. Value subviews call ClickListener
                    // with their bound position instead.
                    if (listener != null)
                    {
                        itemView.Click += (sender, e) =>
                        {
                            listener(base.AdapterPosition);
                        };

                        ClickListener = listener;
                    }
                }
            }

            #endregion
        }

        #endregion
    }
}
