/*
 * Shows the user's visible measurement categories as a grid and sends a tap on one of them to a
 * matching screen. Each time the view is created, the category list is read again from user
 * preferences. The adapter is built once with its click handler and is then handed the fresh list.
 * The recycler view and its grid layout are rebuilt every time, with the column count taken from
 * resources. Three fixed category ids get special handling, and any other category opens its own
 * category fragment.
 */
using System;
using System.Collections.Generic;

using Android.OS;
using Android.Views;
using Android.Content;
using Android.Support.V7.Widget;

using Bindings.CrashlyticsKit;

using garderen.Domain;
using garderen.Helpers;
using garderen.Droid.Helpers;
using garderen.Droid.Adapters;
using garderen.Droid.Activities;

namespace garderen.Droid.Fragments
{
    public class MeasurementCategoriesFragment : BaseFragment
    {
        protected RecyclerView mRecyclerView;
        protected MeasurementCategoryAdapter mAdapter;
        /// <summary>
        /// The click lambda reads this field when a tap happens, not when the lambda is made, so it
        /// always indexes the list most recently assigned in OnCreateView.
        /// </summary>
        protected List<MeasurementCategory> categories;

        /// <summary>
        /// No arguments are stored on the new fragment; all its data is loaded in OnCreateView.
        /// </summary>
        public static MeasurementCategoriesFragment NewInstance()
        {
            Logger.Info("Enter");

            var fragment = new MeasurementCategoriesFragment();
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");

            base.OnCreate(savedInstanceState);

            // The crash tag is set again in OnCreateView and OnResume, so it names this fragment
            // even when only OnResume runs on the way back from another screen.
            Crashlytics.SetString("fragment", "MeasurementCategoriesFragment");
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Logger.Info("Enter");

            Crashlytics.SetString("fragment", "MeasurementCategoriesFragment");

            View view = inflater.Inflate(Resource.Layout.MeasurementCategoriesFragment, container, false);

            // The visible categories are read again on every view creation, and the reused adapter
            // is given them, so the grid and the click handler index the same list.
            categories = UserPreferences.Instance.GetVisibleMeasurementCategories();

            try
            {
                SetTitle(GetString(Resource.String.measurements));

                // The adapter outlives the view. Subscribing ItemClick on every view creation
                // would add one more handler each time, and a single tap would then open the
                // target screen several times.
                if (mAdapter == null)
                {
                    Logger.Debug("mAdapter is null, creating...");

                    mAdapter = new MeasurementCategoryAdapter(Activity, categories);

                    Logger.Debug("mAdapter created");

                    Logger.Debug("mAdapter setting item click event");
                    // The handler indexes the categories list the adapter shows. It uses
                    // the same three ids as PatientHomeFragment, but here the first opens the ECG
                    // list, the second opens the ABPM activity and the third does nothing.
                    mAdapter.ItemClick += (object sender, int position) =>
                    {
                        // The position comes from the adapter, which holds the same list as this
                        // field, so both point at the same category.
                        MeasurementCategory item = categories[position];
                        if (item.Id == "200a1fa1-cd1f-47cd-8c21-cfa5f28dd890")
                        {
                            ShowFragment(ECGMeasurementsFragment.NewInstance());
                            return;
                        }
                        else if(item.Id == "da2d2125-6139-420f-bf94-bd5bcc538aa6")
                        {
                            StartActivity(new Intent(Activity, typeof(AbpmHomeActivity)));
                            return;
                        }
                        else if (item.Id == "ccdc69a4-37b6-4276-905c-c752ab476027")
                        {
                            // Do nothing...
                            return;
                        }
                        
                        // This is the same category as item, and it is passed on to the
                        // per-category screen.
                        ShowFragment(MeasurementCategoryFragment.NewInstance(categories[position]));
                    };
                }
                mAdapter.MeasurementCategories = categories;

                mRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.measurementCategories_recyclerView);
                mRecyclerView.SetAdapter(mAdapter);
                // The column count comes from an integer resource, so it can differ between device
                // configurations.
                mRecyclerView.SetLayoutManager(new GridLayoutManager(Activity, 
                    Resources.GetInteger(Resource.Integer.measurement_categories_columns)));
            }
            catch (Exception ex)
            {
                // Any failure during setup goes to ManageError, and the inflated view is still
                // returned, possibly with no adapter attached.
                ManageError(ex);
            }

            return view;
        }

        public override void OnResume()
        {
            Logger.Info("Enter");

            base.OnResume();

            Crashlytics.SetString("fragment", "MeasurementCategoriesFragment");
        }
    }
}
