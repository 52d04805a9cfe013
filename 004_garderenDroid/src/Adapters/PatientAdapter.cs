/*
 * Shows a list of patients as cards in a RecyclerView, one User per row. OnCreateViewHolder
 * inflates the card layout and gives each new PatientViewHolder the adapter's OnClick method.
 * OnBindViewHolder then fills the holder's text views from the User at the bound position. A click
 * on a card passes the holder's current position out through the ItemClick event. When the adapter
 * is built with animate set, each card plays an animation as it is attached to the window, and the
 * animation is cleared when the card is detached.
 */
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using garderen.Domain;
using Logger = garderen.Helpers.Logger;

using Android.Views.Animations;
using System;
using Android.App;
using garderen.Droid.Helpers;

namespace garderen.Droid.Adapters
{
    public class PatientAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The activity is used to resolve string and animation resources.
        /// </summary>
        private Activity mContext;
        /// <summary>
        /// Set only in the constructor; it decides whether the attach and detach hooks touch
        /// animations.
        /// </summary>
        private bool mAnimate;

        /// <summary>
        /// The list is read again for each count and bind, so replacing it takes effect on the next
        /// layout pass.
        /// </summary>
        public List<User> Patients { get; set; }

        /// <summary>
        /// Raised with the adapter position of the tapped card.
        /// </summary>
        public event EventHandler<int> ItemClick;

        /// <summary>
        /// Passed to every view holder as its click listener, so all card taps go through this one
        /// event.
        /// </summary>
        void OnClick(int position)
        {
            ItemClick?.Invoke(this, position);
        }

        public PatientAdapter(Activity context, List<User> patients, bool animate = false)
        {
            mContext = context;
            Patients = patients;
            mAnimate = animate;
        }

        /// <summary>
        /// A null list is shown as an empty list, not as an error.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                if (Patients == null)
                    return 0;

                return Patients.Count;
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // When Patients is null nothing is bound. The cast result is not checked, so the
            // holder is expected to come from OnCreateViewHolder.
            if (holder != null && Patients != null)
            {
                PatientViewHolder patientHolder = holder as PatientViewHolder;

                User item = Patients[position];
                patientHolder.Name.Text = string.Format("{0} {1}", item.FirstName, item.LastName);
                patientHolder.BirthDate.Text = item.BirthDate.ToString("dd/MM/yyyy"); 
                // Any Sex value other than Male shows the female string.
                patientHolder.Sex.Text = item.UserInfo.Sex == Sex.Male ? mContext.GetString(Resource.String.male) : mContext.GetString(Resource.String.female);               

                // Every branch sets BirthCity, including the empty one, because recycled holders
                // still show the text from the row they were last bound to.
                if (item.UserDetail != null)
                {
                    string cityName = string.Empty;

                    // The state name is shown when a state is set and its code is not "it".
                    // Otherwise the city is shown with its province in brackets; for example, city
                    // "Padova" in province "PD" gives "Padova (PD)". With neither set the text
                    // stays empty.
                    if (item.UserDetail.BirthState != null && !item.UserDetail.BirthState.Code.Equals("it")) //no states for italy
                        cityName = item.UserDetail.BirthState.Name;
                    else if (item.UserDetail.BirthCity != null)
                        cityName = $"{item.UserDetail.BirthCity.Name} ({item.UserDetail.BirthCity.Province.Name})";

                    patientHolder.BirthCity.Text = cityName;
                }
                else
                {
                    patientHolder.BirthCity.Text = string.Empty;
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // attachToRoot is false because the RecyclerView adds the item view to the parent
            // itself.
            View itemView = LayoutInflater.From(parent.Context).
                        Inflate(Resource.Layout.PatientView, parent, false);

            return new PatientViewHolder(itemView, OnClick);
        }

        /// <summary>
        /// The holder arrives as a Java object and is cast to the adapter's own holder type.
        /// </summary>
        public override void OnViewAttachedToWindow(Java.Lang.Object holder)
        {
            base.OnViewAttachedToWindow(holder);

            if (mAnimate)
            {
                var animation = AnimationUtils.LoadAnimation(mContext, Resource.Animation.card_animation);
                (holder as PatientViewHolder).Container.StartAnimation(animation);
            }
        }

        /// <summary>
        /// Clearing the animation stops a detached card that is later recycled from still carrying
        /// the animation it started with.
        /// </summary>
        public override void OnViewDetachedFromWindow(Java.Lang.Object holder)
        {
            base.OnViewDetachedFromWindow(holder);

            if (mAnimate)
            {
                (holder as PatientViewHolder).Container.ClearAnimation();
            }
        }

        /// <summary>
        /// Caches the card's child views, so binding does not search the layout on every scroll.
        /// </summary>
        private class PatientViewHolder : RecyclerView.ViewHolder
        {
            public FrameLayout Container { get; private set; }
            public TextView Name { get; private set; }
            public TextView BirthDate { get; private set; }
            public TextView BirthCity { get; private set; }
            public TextView Sex { get; private set; }

            /// <summary>
            /// The listener is stored only when one is given; with a null listener the card has no
            /// click handler.
            /// </summary>
            public Action<int> ClickListener { get; private set; }

            public PatientViewHolder(View itemView, Action<int> listener): base(itemView)
            {
                if (itemView != null)
                {
                    Container = itemView.FindViewById<FrameLayout>(Resource.Id.frameLayout);
                    Name = itemView.FindViewById<TextView>(Resource.Id.patient_name);
                    BirthDate = itemView.FindViewById<TextView>(Resource.Id.patient_birth_date);
                    BirthCity = itemView.FindViewById<TextView>(Resource.Id.patient_birth_city);
                    Sex = itemView.FindViewById<TextView>(Resource.Id.patient_sex);

                    if (listener != null)
                    {
                        // AdapterPosition is read when the tap happens, not when the holder is
                        // built, so it gives the holder's current row even after the holder has
                        // been rebound.
                        itemView.Click += (sender, e) => listener(base.AdapterPosition);
                        ClickListener = listener;
                    }
                }
            }
        }
    }
}
