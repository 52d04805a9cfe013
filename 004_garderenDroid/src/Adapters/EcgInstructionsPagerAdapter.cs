/*
 * Supplies a ViewPager with the ECG instruction steps as fragments. The constructor builds every
 * step once, with four or seven steps depending on the stored ECG type. Count and GetItem only
 * read that fixed list afterwards, so a changed preference shows only in a newly created adapter.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Support.V4.App;
using garderen.Domain;
using garderen.Droid.Fragments;

namespace garderen.Droid.Adapters
{
    public class EcgInstructionsPagerAdapter : FragmentStatePagerAdapter
    {
        #region Fields & Properties

        /// <summary>
        /// Built once in the constructor and not changed afterwards; its order is the page order
        /// the pager shows.
        /// </summary>
        protected List<EcgInstructionsFragment> fragments;

        #endregion

        #region Constructor

        public EcgInstructionsPagerAdapter(FragmentManager fm, Context context) : base(fm)
        {
            fragments = new List<EcgInstructionsFragment>()
            {
                EcgInstructionsFragment.NewInstance("ic_instructions_1", "Step 1", context.GetString(Resource.String.ecg_instructions_1)),
                EcgInstructionsFragment.NewInstance("ic_instructions_2", "Step 2", context.GetString(Resource.String.ecg_instructions_2)),
                EcgInstructionsFragment.NewInstance("ic_instructions_3", "Step 3", context.GetString(Resource.String.ecg_instructions_3)),
                EcgInstructionsFragment.NewInstance("ic_instructions_4", "Step 4", context.GetString(Resource.String.ecg_instructions_4))
            };

            // The preference is read only here at construction: Bluetooth adds steps 5 to 7, so
            // the pager shows 7 pages instead of 4.
            if (UserPreferences.Instance.EcgTypes == EcgTypes.Bluetooth)
            {
                fragments.Add(EcgInstructionsFragment.NewInstance("ic_instructions_5", "Step 5", context.GetString(Resource.String.ecg_instructions_5)));
                fragments.Add(EcgInstructionsFragment.NewInstance("ic_instructions_6", "Step 6", context.GetString(Resource.String.ecg_instructions_6)));
                fragments.Add(EcgInstructionsFragment.NewInstance("ic_instructions_7", "Step 7", context.GetString(Resource.String.ecg_instructions_7)));
            }
        }

        #endregion

        #region Override methods

        public override int Count
        {
            get
            {
                return fragments.Count;
            }
        }

        /// <summary>
        /// Returns the prebuilt instance for the position instead of creating a fragment; position
        /// must lie in 0..Count-1.
        /// </summary>
        public override Fragment GetItem(int position)
        {
            return fragments[position];
        }

        #endregion
    }
}
