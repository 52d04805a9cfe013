/*
 * Shows a paged, date-filtered list of measurements for the categories the user has checked,
 * either for one patient or for all patients, and reloads it when the category selection, a date,
 * a swipe refresh or a scroll to the bottom asks for it. NewInstance seeds the fields, OnCreate
 * restores them from the bundle written by OnSaveInstanceState, and OnCreateView wires the
 * category and measurement adapters, the refresher, the scroll listener and the two date fields
 * before starting the first load. LoadMeasurementsAsync reads the checked categories from the
 * category adapter and the day range from the date fields, so OnCreateView must run first. It
 * fills the shared mMeasurements list that the measurement adapter displays.
 */
namespace garderen.Droid.Fragments
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Net;
	using System.Threading.Tasks;
	using Android.App;
	using Android.Content;
	using Android.Content.PM;
	using Android.OS;
	using Android.Runtime;
	using Android.Support.V4.Widget;
	using Android.Support.V7.Widget;
	using Android.Views;
	using Android.Widget;
	using garderen.Domain;
	using garderen.Droid.Activities;
	using garderen.Droid.Adapters;
	using garderen.Droid.Helpers;
	using garderen.Helpers;
	using garderen.Network;

	/// <summary>
	/// Measurements fragment.
	/// </summary>
	[Activity(Label = "MeasurementsActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class MeasurementsFragment : BaseFragment
	{
		#region Fields
		/// <summary>
		/// Default day range; OnCreateView copies these into the date fields, and loads then read
		/// the fields, not these values.
		/// </summary>
		protected DateTime mFromDate = Constants.MeasurementsDefaultFromDate;
		protected DateTime mToDate = Constants.MeasurementsDefaultToDate;

		protected RecyclerView mRecyclerViewCategories;
		protected CheckableMeasurementCategoryAdapter mAdapterCategories;

		protected SwipeRefreshLayout mSwipeRefresh;
		protected MeasurementAdapter mAdapterMeasurements;
		protected RecyclerView mRecyclerView;

		protected EditText mFromDateEditText;
		protected EditText mToDateEditText;

		protected List<CheckableMeasurementCategory> mCheckableMeasurementCategories;
		/// <summary>
		/// Holds pages across loads: a clearing load empties it, a load-more appends to it, and its
		/// Number and Last drive the next page request and whether another may be asked for.
		/// </summary>
		protected PagedList<Measurement> mMeasurements;
		protected string mTitle;
		/// <summary>
		/// Passed to the measurement adapter as showPatient.
		/// </summary>
		protected bool mShowPatientInfo;
		/// <summary>
		/// When non-empty, requests go to the per-user endpoint for this id; when null or empty,
		/// the endpoint for all patients is used.
		/// </summary>
		protected string mPatientId;
		/// <summary>
		/// Passed to the preferences lookup of visible categories; restored from JSON in OnCreate.
		/// </summary>
		protected MeasurementCategory mCheckedMeasurementCategory;

		/// <summary>
		/// Bundle keys written by OnSaveInstanceState and read back in OnCreate.
		/// </summary>
		private const string EXTRA_TITLE = "EXTRA_TITLE";
		private const string EXTRA_PATIENT_ID = "EXTRA_PATIENT_ID";
		private const string EXTRA_SHOW_PATIENT_INFO = "EXTRA_SHOW_PATIENT_INFO";
		private const string EXTRA_CHECKED_MEASUREMENT_CATEGORY = "EXTRA_CHECKED_MEASUREMENT_CATEGORY";
		private const string EXTRA_FROM_DATE = "EXTRA_FROM_DATE";
		private const string EXTRA_TO_DATE = "EXTRA_TO_DATE";

		/// <summary>
		/// True while a load runs; the load-more handler checks it so scrolling does not start a
		/// second page request on top of one in flight.
		/// </summary>
		private bool mIsMeasurementsLoading;
		#endregion

		#region Methods
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <returns>The new instance.</returns>
		/// <param name="title">Title.</param>
		/// <param name="patientId">Patient identifier.</param>
		/// <param name="fromDate">From date.</param>
		public static MeasurementsFragment NewInstance(string title, string patientId, DateTime fromDate)
		{
			// Leaves mToDate at its default and mShowPatientInfo false.
			MeasurementsFragment fragment = new MeasurementsFragment
			{
				mTitle = title,
				mPatientId = patientId,
				mFromDate = fromDate,
			};
			return fragment;
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <returns>The new instance.</returns>
		/// <param name="title">Title.</param>
		/// <param name="patientId">Patient identifier.</param>
		/// <param name="checkedMeasurementCategory">Checked measurement category.</param>
		/// <param name="fromDate">From date.</param>
		public static MeasurementsFragment NewInstance(string title, string patientId, MeasurementCategory checkedMeasurementCategory, DateTime fromDate)
		{
			MeasurementsFragment fragment = new MeasurementsFragment
			{
				mTitle = title,
				mPatientId = patientId,
				mFromDate = fromDate,
				mCheckedMeasurementCategory = checkedMeasurementCategory,
			};
			return fragment;
		}


		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <returns>The new instance.</returns>
		/// <param name="title">Title.</param>
		/// <param name="showPatientInfo">If set to <c>true</c> show patient info.</param>
		public static MeasurementsFragment NewInstance(string title, bool showPatientInfo)
		{
			// No patient id, so loads cover every patient.
			MeasurementsFragment fragment = new MeasurementsFragment
			{
				mTitle = title,
				mShowPatientInfo = showPatientInfo,
			};
			return fragment;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			Logger.Info("Enter");
			base.OnCreate(savedInstanceState);
			// Only on re-creation; a fresh instance keeps the values set by NewInstance.
			if (savedInstanceState != null)
			{
				Logger.Info("Getting data from saved instance state");
				this.mTitle = savedInstanceState.GetString(EXTRA_TITLE);
				this.mPatientId = savedInstanceState.GetString(EXTRA_PATIENT_ID);
				this.mShowPatientInfo = savedInstanceState.GetBoolean(EXTRA_SHOW_PATIENT_INFO);
				var json = savedInstanceState.GetString(EXTRA_CHECKED_MEASUREMENT_CATEGORY);
				if (!string.IsNullOrEmpty(json))
				{
					this.mCheckedMeasurementCategory = JsonHelper.FromJson<MeasurementCategory>(json);
				}
				// Both dates are always written as tick counts by OnSaveInstanceState; the
				// restored DateTime values have Unspecified kind.
				var fromDateTicks = savedInstanceState.GetLong(EXTRA_FROM_DATE);
				this.mFromDate = new DateTime(fromDateTicks);
				var toDateTicks = savedInstanceState.GetLong(EXTRA_TO_DATE);
				this.mToDate = new DateTime(toDateTicks);
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.MeasurementsFragment, container, false);
			try
			{
				this.SetTitle(this.mTitle);

				// Asks user preferences for the visible categories, passing the category held in
				// mCheckedMeasurementCategory.
				this.mCheckableMeasurementCategories = UserPreferences.Instance.GetVisibleCheckableMeasurementCategories(this.mCheckedMeasurementCategory);

				// The adapters outlive a single view, so they and their click handlers are created
				// once; creating them on every view would subscribe the handlers again.
				if (this.mAdapterCategories == null)
				{
					this.mAdapterCategories = new CheckableMeasurementCategoryAdapter(this.Context, mCheckableMeasurementCategories, showCheckboxes: false);
					this.mAdapterCategories.ItemClick += this.AdapterCategories_ItemClick;
				}

				// Set RecyclerView
				this.mRecyclerViewCategories = view.FindViewById<RecyclerView>(Resource.Id.recyclerView_categories);
				this.mRecyclerViewCategories.SetAdapter(this.mAdapterCategories);
				this.mRecyclerViewCategories.SetLayoutManager(new LinearLayoutManager(this.Context, LinearLayoutManager.Horizontal, false));

				// Set RecyclerRefresher
				this.mSwipeRefresh = view.FindViewById<SwipeRefreshLayout>(Resource.Id.measurements_refresher);
				this.mSwipeRefresh.Refresh += (sender, e) =>
				{
					// Hides the refresher's own spinner at once; progress shows through
					// SetLoading, and the reload starts from page one without being awaited.
					this.mSwipeRefresh.Refreshing = false;
					this.LoadMeasurementsAsync();
				};

				// Set RecyclerView
				this.mRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.measurements_recyclerView);
				if (this.mAdapterMeasurements == null)
				{
					Logger.Debug("mAdapter is null, creating...");
					// mMeasurements may still be null here; LoadMeasurementsAsync later assigns
					// the list to the adapter.
					this.mAdapterMeasurements = new MeasurementAdapter(this.Context, this.mMeasurements, SharedData.Ranges, animate: true, showPatient: this.mShowPatientInfo);
					Logger.Debug("mAdapter created");
					this.mAdapterMeasurements.ItemClick += this.AdapterMeasurements_ItemClick;
				}
				this.mRecyclerView.SetAdapter(this.mAdapterMeasurements);
				LinearLayoutManager layoutManagerVertical = new LinearLayoutManager(this.Context);
				this.mRecyclerView.SetLayoutManager(layoutManagerVertical);
				RecyclerViewOnScrollListener listener = new RecyclerViewOnScrollListener(layoutManagerVertical);
				listener.LoadMoreEvent += (object sender, EventArgs e) =>
				{
					// Asks for the next page only when no load is running and the last page has
					// not been reached.
					if (!mIsMeasurementsLoading && !this.mMeasurements.Last)
					{
						Logger.Info("LoadMoreEvent");
						this.LoadMeasurementsAsync(clear: false);
					}
				};
				this.mRecyclerView.AddOnScrollListener(listener);
				this.mRecyclerView.AddItemDecoration(new DividerItemDecoration(this.Context, layoutManagerVertical.Orientation));

				// Set date picker from
				this.mFromDateEditText = view.FindViewById<EditText>(Resource.Id.from_date_editText);
				// Fields use dd/MM/yyyy with the invariant culture; LoadMeasurementsAsync and
				// DatePicker parse this same pattern, so all three must agree.
				this.mFromDateEditText.Text = this.mFromDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
				this.DatePicker(this.mFromDateEditText);

				// Set date picker to
				this.mToDateEditText = view.FindViewById<EditText>(Resource.Id.to_date_editText);
				this.mToDateEditText.Text = this.mToDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
				this.DatePicker(this.mToDateEditText);

				// Runs synchronously up to its first await, so mMeasurements is created before any
				// scroll event can read it.
				this.LoadMeasurementsAsync();
			}
			catch (Exception ex)
			{
				this.ManageError(ex);
			}
			return view;
		}

		private void AdapterMeasurements_ItemClick(object sender, int position)
		{
			MeasurementAdapter adapter = sender as MeasurementAdapter;
			// Ignores positions past the end of the adapter's list.
			if (position < adapter.Measurements.Count)
			{
				var measurement = adapter.Measurements[position];
				var category = measurement.MeasurementCategory;
				// Two fixed category ids get special handling; the first only shows a message
				// pointing to the web platform.
				if (category.Id == "da2d2125-6139-420f-bf94-bd5bcc538aa6")
				{
					UIHelper.ShowMessage(this.Context, this.GetString(Resource.String.data_available_on_web_platform), title: null);
				}
				else if (category.Id == "ccdc69a4-37b6-4276-905c-c752ab476027")
				{
					// The second opens the report download screen, but only when the measurement
					// has reports; otherwise the click does nothing.
					if (measurement.HasMedicalReports)
					{
						Intent intent = new Intent(this.Context, typeof(Activities.DownloadMedicalReportActivity));
						intent.PutExtra("EXTRA_MEASUREMENT", JsonHelper.ToJson(measurement));
						this.StartActivity(intent);
					}
				}
				else
				{
					// Any other category makes the measurement's patient the current user before
					// opening the patient screen with the measurement as JSON.
					var patient = measurement.Patient;
					UserHelper.CurrentUser = patient;
					var intent = new Intent(this.Context, typeof(PatientMainActivity));
					intent.PutExtra("EXTRA_MEASUREMENT", measurement.ToJson());
					this.StartActivity(intent);
				}
			}
		}

		private void AdapterCategories_ItemClick(object sender, int position)
		{
			CheckableMeasurementCategoryAdapter adapter = sender as CheckableMeasurementCategoryAdapter;
			// Toggles the tapped category and reloads from page one; with nothing checked the load
			// sends no request and the list ends up empty.
			adapter.MeasurementCategories[position].Checked = !adapter.MeasurementCategories[position].Checked;
			adapter.NotifyDataSetChanged();
			this.LoadMeasurementsAsync();
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			Logger.Info("Enter");
			base.OnSaveInstanceState(outState);
			outState.PutString(EXTRA_TITLE, this.mTitle);
			outState.PutString(EXTRA_PATIENT_ID, this.mPatientId);
			outState.PutBoolean(EXTRA_SHOW_PATIENT_INFO, this.mShowPatientInfo);
			// Skipped when null; OnCreate then finds no JSON and leaves the category unset.
			if (this.mCheckedMeasurementCategory != null)
			{
				outState.PutString(EXTRA_CHECKED_MEASUREMENT_CATEGORY, mCheckedMeasurementCategory.ToJson());
			}
			outState.PutLong(EXTRA_FROM_DATE, this.mFromDate.Ticks);
			outState.PutLong(EXTRA_TO_DATE, this.mToDate.Ticks);
		}

		/// <summary>
		/// Loads the measurements.
		/// </summary>
		public void LoadMeasurementsExtern()
		{
			// Lets other components force a reload from page one; the task is not awaited.
			this.LoadMeasurementsAsync();
		}

		/// <summary>
		/// Loads the measurements.
		/// </summary>
		private async Task LoadMeasurementsAsync(bool clear = true)
		{
			Logger.Info("Enter - Clear: {0}", clear);
			try
			{
				this.SetLoading(true);
				this.mIsMeasurementsLoading = true;
				// The first load creates the list; later loads either clear it (refresh, category
				// or date change) or keep it so the next page is appended.
				if (this.mMeasurements == null)
				{
					this.mMeasurements = new PagedList<Measurement>();
				}
				else if (clear)
				{
					this.mMeasurements.ClearAll();
				}

				// Only the ids of checked categories are passed with the request, wrapped as
				// DomainBase objects.
				var categoryIds = new List<DomainBase>();
				this.mAdapterCategories.MeasurementCategories.ForEach(i =>
				{
					if (i.Checked)
					{
						categoryIds.Add(new DomainBase
						{
							Id = i.Id
						});
					}
				});

				// With no category checked no request is made, and the cleared list is shown
				// empty.
				if (categoryIds.Count > 0)
				{
					// The fields hold only a day, so the range runs from the start of the first day to
					// the end of the last. For example, day 01/03/2024 in a UTC+1 zone gives
					// 2024-03-01T00:00:00.000+01:00 before escaping.
					var fromDate = DateTime.ParseExact(this.mFromDateEditText.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture);
					fromDate = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day, 0, 0, 0, DateTimeKind.Local);
					var toDate = DateTime.ParseExact(this.mToDateEditText.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture);
					// The K specifier adds the local offset; for example 05/03/2024 in a UTC+1
					// zone becomes 2024-03-05T23:59:59.999+01:00.
					toDate = new DateTime(toDate.Year, toDate.Month, toDate.Day, 23, 59, 59, 999, DateTimeKind.Local);

					var api = string.Empty;
					if (!string.IsNullOrEmpty(this.mPatientId))
					{
						// The page requested is the list's Number plus one, so paging moves
						// forward only as SetPaging below changes that Number.
						api = Services.RemoveNullParamsFromGetApi("measurements/by-categories-and-user?userId={0}&from={1}&to={2}&page={3}&userGroupId={4}&sort=date,desc", this.mPatientId, Uri.EscapeDataString(fromDate.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK")), Uri.EscapeDataString(toDate.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK")), this.mMeasurements.Number + 1, UserHelper.CurrentWorkingGroup?.Id);
					}
					else
					{
						api = Services.RemoveNullParamsFromGetApi("measurements/by-categories?from={0}&to={1}&page={2}&userGroupId={3}&sort=date,desc", Uri.EscapeDataString(fromDate.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK")), Uri.EscapeDataString(toDate.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK")), this.mMeasurements.Number + 1, UserHelper.CurrentWorkingGroup?.Id);
					}
					var serverMeasurements = await Services.GetPagedListAsync<Measurement>(api, categoryIds);
					foreach (var measurement in serverMeasurements)
					{
						// Sorts each measurement's values before it is added to the list.
						measurement.SortValuesByMeasurementType();
						this.mMeasurements.Add(measurement);
					}
					// Takes the paging state from the response; the load-more handler reads Last
					// from it.
					this.mMeasurements.SetPaging(serverMeasurements);
				}

				// Assigned on every load because the adapter may have been built while
				// mMeasurements was still null.
				this.mAdapterMeasurements.Measurements = this.mMeasurements;
				this.mAdapterMeasurements.NotifyDataSetChanged();

				Logger.Info("Measurements count: {0}", this.mMeasurements.Count);

				// A toast reports an empty result, including the case where no category is
				// checked.
				if (this.mMeasurements == null || this.mMeasurements.Count == 0)
				{
					this.ShowToast(this.GetString(Resource.String.no_data_available), ToastLength.Short);
				}
			}
			catch (WebException ex)
			{
				// A WebException counts as an error only when the device is online; offline, the
				// latest network state picks between login, a retry from page one, and a
				// services-unavailable notice.
				var isOnline = await NetworkHelper.IsOnline();
				if (isOnline)
				{
					this.ManageError(ex);
				}
				else
				{
					if (NetworkHelper.GetLatestState() == NetworkStates.LoginNeeded)
					{
						UIHelper.ShowLoginActivity(this.Activity, clearWorkingGroup: true);
					}
					else if (NetworkHelper.GetLatestState() == NetworkStates.LoginRenewed)
					{
						// Reloads from page one whenever the state is LoginRenewed.
						await this.LoadMeasurementsAsync();
					}
					else
					{
						Logger.Warn("Show services unavailable");
						UIHelper.ShowServicesUnavailable(this);
					}
				}
			}
			catch (Exception ex)
			{
				this.ManageError(ex);
			}
			finally
			{
				// Runs on success and on failure, so the indicator is cleared and load-more can
				// start again.
				this.SetLoading(false);
				this.mIsMeasurementsLoading = false;
			}
		}

		/// <summary>
		/// Attaches a click handler that opens a date picker at the field's current day; picking a
		/// date rewrites the field and reloads from page one.
		/// </summary>
		private void DatePicker(EditText editText)
		{
			editText.Click += (sender, e) =>
			{
				// Parses the field's own text, so it relies on the dd/MM/yyyy text set in
				// OnCreateView.
				var currentDate = DateTime.ParseExact(editText.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture);
				UIHelper.ShowDatePicker(this.Context, (date) =>
				{
					editText.Text = date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
					this.LoadMeasurementsAsync();
				}, currentDate);
			};
		}
		#endregion
	}
}
