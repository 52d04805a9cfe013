#pragma warning disable 1591

namespace garderen.Droid
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		/// <summary>
		/// Nested class holding one integer ID per string resource. The IDs are not read at runtime
		/// from anywhere else, so code must refer to strings through these names and never copy the
		/// numbers, which can change between builds.
		/// </summary>
		public class String
		{
			/// <summary>
			/// The uppercase constants ABPM to WGHT, with HLT among them, are IDs for strings whose
			/// resource names match these short codes. Renaming the string resource renames the
			/// constant and breaks every caller that uses the old name.
			/// </summary>
			public const int ABPM = 2131296450;
			/// <summary>
			/// BLPR is also a category code in Constants.MANDATORY_MEASUREMENT_FIELDS. There an And
			/// rule asks for both the 491998cc-… and the 3d5837ed-… measurement types, and each of
			/// those two types has its own TYPE_ string ID below.
			/// </summary>
			public const int BLPR = 2131296442;
			public const int ECG = 2131296448;
			/// <summary>
			/// GLCS is the one category that Constants gives an Or rule. A value for either the
			/// 79185c9e-… type or the e63f6e2c-… type satisfies it, and both types have TYPE_
			/// string IDs below.
			/// </summary>
			public const int GLCS = 2131296445;
			/// <summary>
			/// HGHT has a string ID here but no entry in MANDATORY_MEASUREMENT_FIELDS, so that list
			/// requires no field for it.
			/// </summary>
			public const int HGHT = 2131296444;
			/// <summary>
			/// ECG, ABPM and HLT are the three codes that the Constants comment says are handled
			/// apart. None of them appears in MANDATORY_MEASUREMENT_FIELDS, and
			/// EXCLUDED_MEASUREMENT_CATEGORY_CODES is empty, so none of them is dropped either.
			/// </summary>
			public const int HLT = 2131296449;
			/// <summary>
			/// SPO2, TEMP and WGHT each carry a one-type And rule in Constants. One value of
			/// TYPE_d7bf4f57_…, TYPE_6b5d01f7_… or TYPE_59f103ff_… respectively is therefore what a
			/// manual measurement of that category needs.
			/// </summary>
			public const int SPO2 = 2131296446;
			public const int TEMP = 2131296447;
			/// <summary>
			/// The TYPE_ constants carry a GUID in their names because the string resource names
			/// do. Callers that pick one of these by building the name must use the exact GUID
			/// text, with underscores in place of hyphens, since a resource name cannot contain
			/// hyphens.
			/// </summary>
			public const int TYPE_3849fbd7_b09b_47f4_959f_32ff71a23661 = 2131296451;
			/// <summary>
			/// This type and TYPE_491998cc_… two lines down are the pair that the BLPR rule
			/// requires together; leaving either one out fails that rule.
			/// </summary>
			public const int TYPE_3d5837ed_5959_4f93_bcd5_7b767a313bb3 = 2131296452;
			public const int TYPE_41f17186_afe2_4227_b13d_23ebe147d56d = 2131296453;
			public const int TYPE_491998cc_8b4f_4e84_8c51_1c2485fb1846 = 2131296454;
			/// <summary>
			/// Weight type: it is the only id in the WGHT rule in Constants.
			/// </summary>
			public const int TYPE_59f103ff_cc6c_4d6c_b210_f00f5eda129c = 2131296455;
			/// <summary>
			/// Body temperature type: it is the only id in the TEMP rule in Constants.
			/// </summary>
			public const int TYPE_6b5d01f7_38ff_4c33_b24b_655c39e5d3d2 = 2131296456;
			/// <summary>
			/// First of the two GLCS types; under the Or rule, a value for this one alone is
			/// enough.
			/// </summary>
			public const int TYPE_79185c9e_2b6c_4367_9f5c_6d68789349e2 = 2131296457;
			public const int TYPE_7e42d196_48c4_489b_90ea_a317820bd2cf = 2131296458;
			public const int TYPE_8c0a50da_a074_49f8_bdc4_bcbc88b2f87a = 2131296459;
			public const int TYPE_9678ce03_4dba_4d85_aea6_b246336545be = 2131296460;
			/// <summary>
			/// TYPE_b6b75ff0_…, TYPE_b8d2c2a9_… and TYPE_d5c42bb4_… hold 2131296472, 2131296473 and
			/// 2131296471. The other twenty TYPE_ entries fill 2131296451 to 2131296470 one by one
			/// in name order, so these three sit above that run.
			/// </summary>
			public const int TYPE_b6b75ff0_8617_4cc2_96de_73f0605ce52d = 2131296472;
			public const int TYPE_b86dfeca_678d_4fa8_8993_a0b64ad5cf82 = 2131296461;
			public const int TYPE_b8d2c2a9_cae1_47a1_a441_be541e79f447 = 2131296473;
			public const int TYPE_bb4b1c95_89ba_4795_a497_3a2e5b4b2605 = 2131296462;
			public const int TYPE_d5c42bb4_b1bd_46ab_bea4_479b9b01fcce = 2131296471;
			public const int TYPE_d7adec2e_83f9_4ce0_9136_033b8a0fb17b = 2131296463;
			/// <summary>
			/// Oxygen saturation type: it is the only id in the SPO2 rule in Constants.
			/// </summary>
			public const int TYPE_d7bf4f57_31d0_4253_ac62_ba21464e8a03 = 2131296464;
			public const int TYPE_e1c2579e_f305_484c_9d6e_6f71984de41d = 2131296465;
			/// <summary>
			/// Second GLCS type; under the Or rule it can stand in for TYPE_79185c9e_….
			/// </summary>
			public const int TYPE_e63f6e2c_9f22_4c57_8c50_7f7bd0f5dee7 = 2131296466;
			public const int TYPE_e698e660_63a6_4415_966d_4fc474303731 = 2131296467;
			public const int TYPE_fb84197c_b83e_451e_afd1_68ad04c1b7e7 = 2131296468;
			public const int TYPE_fb8c424d_ce03_4201_a76e_fa75a8281550 = 2131296469;
			public const int TYPE_fc8704f3_6b31_4239_855c_69bae7571e35 = 2131296470;
			/// <summary>
			/// Ordinal name order puts WGHT after every TYPE_ entry, since T sorts before W. The
			/// same order puts all uppercase names before the lowercase abc_ entries. That is why
			/// WGHT's ID, 2131296443, sits between 2131296469 and 2131296266.
			/// </summary>
			public const int WGHT = 2131296443;
			/// <summary>
			/// The abc_ entries come from the Android Support Library's appcompat resources. They
			/// are merged into this app's table, so their values share the same numbering range as
			/// the app's own strings.
			/// </summary>
			public const int abc_action_bar_home_description = 2131296266;
			public const int abc_action_bar_up_description = 2131296267;
			public const int abc_action_menu_overflow_description = 2131296268;
			public const int abc_action_mode_done = 2131296269;
			public const int abc_activity_chooser_view_see_all = 2131296270;
			public const int abc_activitychooserview_choose_application = 2131296271;
			/// <summary>
			/// abc_capital_off and abc_capital_on take consecutive values, 2131296272 and
			/// 2131296273.
			/// </summary>
			public const int abc_capital_off = 2131296272;
			public const int abc_capital_on = 2131296273;
			/// <summary>
			/// The font family strings are listed by name, not by value. That is why the numbers
			/// here are not in ascending order relative to the entries around them.
			/// </summary>
			public const int abc_font_family_body_1_material = 2131296284;
			public const int abc_font_family_body_2_material = 2131296285;
			public const int abc_font_family_button_material = 2131296286;
			public const int abc_font_family_caption_material = 2131296287;
			public const int abc_font_family_display_1_material = 2131296288;
			public const int abc_font_family_display_2_material = 2131296289;
			public const int abc_font_family_display_3_material = 2131296290;
			public const int abc_font_family_display_4_material = 2131296291;
			public const int abc_font_family_headline_material = 2131296292;
			public const int abc_font_family_menu_material = 2131296293;
			public const int abc_font_family_subhead_material = 2131296294;
			public const int abc_font_family_title_material = 2131296295;
			/// <summary>
			/// abc_search_hint picks up at 2131296274, one past abc_capital_on. The font family
			/// block between them uses 2131296284 to 2131296295, so the abc_ sequence continues
			/// here.
			/// </summary>
			public const int abc_search_hint = 2131296274;
			public const int abc_searchview_description_clear = 2131296275;
			public const int abc_searchview_description_query = 2131296276;
			public const int abc_searchview_description_search = 2131296277;
			public const int abc_searchview_description_submit = 2131296278;
			public const int abc_searchview_description_voice = 2131296279;
			public const int abc_shareactionprovider_share_with = 2131296280;
			public const int abc_shareactionprovider_share_with_application = 2131296281;
			public const int abc_toolbar_collapse_description = 2131296282;
			public const int abpm_auto_mode_notes = 2131296681;
			public const int abpm_day_alarm_disabled = 2131296610;
			public const int abpm_day_keyboard_disabled = 2131296612;
			public const int abpm_day_screen_disabled = 2131296614;
			public const int abpm_dont_show_result = 2131296678;
			public const int abpm_fixed_mode_notes = 2131296680;
			public const int abpm_holter = 2131296589;
			public const int abpm_holter_device_not_connected = 2131296623;
			public const int abpm_holter_different_patient = 2131296624;
			public const int abpm_holter_download_data_completed = 2131296622;
			public const int abpm_holter_downloading_data = 2131296621;
			public const int abpm_holter_programming_done = 2131296618;
			public const int abpm_initialize_error = 2131296688;
			public const int abpm_night_alarm_disabled = 2131296611;
			public const int abpm_night_keyboard_disabled = 2131296613;
			public const int abpm_night_screen_disabled = 2131296615;
			public const int abpm_no_result_available = 2131296683;
			public const int abpm_previous_not_saved = 2131296686;
			public const int abpm_save_different_patient = 2131296687;
			public const int abpm_select_configuration = 2131296600;
			public const int abpm_silent_mode = 2131296679;
			public const int abpm_sleep_mode_notes = 2131296682;
			public const int abpm_start_measure_in_5_minutes = 2131296616;
			public const int abpm_time_range = 2131296676;
			public const int abpm_twenty_four_measure_mode = 2131296677;
			public const int acquired = 2131296541;
			public const int active_measurements = 2131296395;
			public const int add_measurement = 2131296316;
			public const int add_value = 2131296317;
			public const int address = 2131296572;
			/// <summary>
			/// adult, obese and pediatric share their names with the ABPM_HOLTER_ADULT_CONFIG,
			/// ABPM_HOLTER_OBESE_CONFIG and ABPM_HOLTER_PEDIATRIC_CONFIG presets in Constants.
			/// Nothing in these constants links a string to a preset.
			/// </summary>
			public const int adult = 2131296590;
			public const int advanged_setting = 2131296675;
			public const int allow_usb_access_to_use_function = 2131296697;
			public const int app_name = 2131296256;
			public const int app_name_demo = 2131296700;
			public const int app_version_format = 2131296344;
			public const int appbar_scrolling_view_behavior = 2131296258;
			public const int apply = 2131296319;
			public const int attention = 2131296355;
			public const int auto = 2131296671;
			public const int birth_city = 2131296571;
			public const int birth_city_mandatory = 2131296648;
			/// <summary>
			/// EcgPdfHelper puts this string at the top of its 120-point cell, with the patient's
			/// birth date below it as dd/MM/yyyy. If the patient is null, the cell's second line is
			/// drawn empty.
			/// </summary>
			public const int birth_date = 2131296568;
			public const int birth_date_birth_state = 2131296652;
			public const int birth_date_mandatory = 2131296646;
			public const int birth_state = 2131296569;
			public const int birth_state_mandatory = 2131296647;
			public const int ble_characteristic_not_found = 2131296329;
			public const int ble_connecting_device = 2131296333;
			public const int ble_connecting_previous_device = 2131296334;
			public const int ble_descriptor_not_found = 2131296330;
			public const int ble_device_ready = 2131296336;
			public const int ble_device_unsupported = 2131296326;
			public const int ble_gatt_disconnected = 2131296325;
			public const int ble_not_supported = 2131296322;
			public const int ble_scan_failed = 2131296324;
			public const int ble_searching_device = 2131296332;
			public const int ble_service_not_found = 2131296327;
			public const int ble_supported = 2131296323;
			public const int ble_unsupported_measurement_category = 2131296328;
			public const int ble_waiting_bluetooth = 2131296331;
			public const int ble_wrong_device = 2131296335;
			public const int bluetooth_blpr_text_1 = 2131296371;
			public const int bluetooth_blpr_text_2 = 2131296372;
			public const int bluetooth_glcs_text_1 = 2131296375;
			public const int bluetooth_glcs_text_2 = 2131296376;
			public const int bluetooth_invalid_data = 2131296366;
			public const int bluetooth_spo2_text_1 = 2131296369;
			public const int bluetooth_spo2_text_2 = 2131296370;
			public const int bluetooth_temp_text_1 = 2131296367;
			public const int bluetooth_temp_text_2 = 2131296368;
			public const int bluetooth_wght_text_1 = 2131296373;
			public const int bluetooth_wght_text_2 = 2131296374;
			public const int bottom_sheet_behavior = 2131296259;
			public const int bt_acquiring_data = 2131296485;
			public const int bt_acquisition_completed = 2131296486;
			public const int bt_connect_failed = 2131296483;
			public const int bt_connecting_device = 2131296480;
			public const int bt_discovering_device = 2131296479;
			public const int bt_discovery_cancel_failed = 2131296478;
			public const int bt_discovery_failed = 2131296477;
			public const int bt_input_disconnected = 2131296484;
			public const int bt_not_supported = 2131296474;
			public const int bt_send_data = 2131296487;
			public const int bt_socket_connect_failed = 2131296482;
			public const int bt_socket_failed = 2131296481;
			public const int bt_supported = 2131296475;
			public const int bt_upload_completed = 2131296489;
			public const int bt_upload_failed = 2131296490;
			public const int bt_uploading_data = 2131296488;
			public const int bt_waiting_bluetooth = 2131296476;
			public const int calculate = 2131296626;
			public const int camera = 2131296399;
			public const int cancel = 2131296431;
			public const int change_patient = 2131296662;
			public const int change_working_group = 2131296663;
			public const int character_counter_pattern = 2131296260;
			public const int city = 2131296573;
			public const int click_me_calculate_tax_code = 2131296627;
			public const int clinical_record = 2131296582;
			public const int close = 2131296420;
			/// <summary>
			/// This ID comes from the Crashlytics library resources that are merged into the app.
			/// The string it names is defined by that build step rather than by the app's own
			/// string files.
			/// </summary>
			public const int com_crashlytics_android_build_id = 2131296298;
			public const int configuration = 2131296430;
			public const int configure = 2131296619;
			public const int confirm = 2131296498;
			public const int connecting_device = 2131296504;
			public const int crash_test = 2131296299;
			public const int create_account_uppercase = 2131296345;
			public const int data_available_on_web_platform = 2131296657;
			/// <summary>
			/// In the PDF header this string heads a 180-point cell. The cell holds the measurement
			/// date as dd/MM/yyyy HH:mm:ss and then the heart rate with " bpm" appended.
			/// </summary>
			public const int date = 2131296360;
			public const int day = 2131296595;
			public const int dayEnd = 2131296668;
			public const int dayStart = 2131296667;
			public const int day_interval = 2131296673;
			public const int details = 2131296436;
			public const int device_not_authorized = 2131296625;
			public const int device_not_found = 2131296507;
			public const int device_ready = 2131296506;
			public const int diastolic = 2131296608;
			public const int domicile_address = 2131296575;
			public const int domicile_city = 2131296576;
			public const int download = 2131296620;
			public const int download_completed = 2131296632;
			public const int download_medical_report_in_progress = 2131296659;
			public const int download_updates = 2131296348;
			public const int download_user_guide = 2131296631;
			public const int ecg = 2131296439;
			public const int ecg_already_saved_error = 2131296655;
			public const int ecg_bluetooth = 2131296440;
			public const int ecg_bluetooth_not_connected = 2131296651;
			public const int ecg_current_not_saved = 2131296520;
			public const int ecg_drawing_in_progress = 2131296560;
			public const int ecg_export_already_started = 2131296556;
			public const int ecg_export_check_notification_center = 2131296555;
			public const int ecg_export_failed = 2131296557;
			public const int ecg_export_format_pdf = 2131296551;
			public const int ecg_export_format_scp = 2131296552;
			public const int ecg_export_in_progress_notification = 2131296553;
			/// <summary>
			/// The PDF's settings cell shows this string only while FilterEnable is true. It is
			/// followed by the Filter value and " Hz", which gives "&lt;text&gt; 40 Hz" with the
			/// default settings. When the filter is off, that line is drawn empty.
			/// </summary>
			public const int ecg_filter = 2131296525;
			public const int ecg_information_recovery = 2131296559;
			public const int ecg_instructions_1 = 2131296532;
			public const int ecg_instructions_2 = 2131296533;
			public const int ecg_instructions_3 = 2131296534;
			public const int ecg_instructions_4 = 2131296535;
			public const int ecg_instructions_5 = 2131296536;
			public const int ecg_instructions_6 = 2131296537;
			public const int ecg_instructions_7 = 2131296538;
			public const int ecg_invalid = 2131296653;
			public const int ecg_labels = 2131296524;
			public const int ecg_live_capture = 2131296441;
			public const int ecg_manual_recording = 2131296549;
			public const int ecg_max_recording_time_expired = 2131296635;
			public const int ecg_preview = 2131296519;
			public const int ecg_preview_overlap = 2131296543;
			public const int ecg_saved_locally = 2131296528;
			public const int ecg_show_real_time = 2131296380;
			public const int ecg_start = 2131296531;
			public const int ecg_type = 2131296377;
			public const int ecg_type_bluetooth = 2131296379;
			public const int ecg_type_usb = 2131296378;
			public const int ecg_upload = 2131296523;
			public const int ecg_warning_question = 2131296544;
			public const int email = 2131296578;
			public const int enable_location_service = 2131296630;
			public const int error = 2131296313;
			public const int error_cannot_save_measurement = 2131296342;
			public const int error_cannot_save_out_of_range = 2131296343;
			public const int exception_test = 2131296300;
			public const int exit_app_question = 2131296357;
			public const int export = 2131296521;
			public const int export_completed = 2131296526;
			public const int external_storage_permission_necessary = 2131296629;
			public const int feature_not_available = 2131296346;
			public const int female = 2131296418;
			public const int field_mandatory = 2131296561;
			public const int field_mandatory_chars_limit = 2131296563;
			public const int field_specific_mandatory = 2131296562;
			public const int fields_not_empty = 2131296641;
			public const int file_exists = 2131296558;
			public const int filed_completely = 2131296637;
			public const int fileds_partially = 2131296636;
			public const int first_name = 2131296566;
			public const int first_name_mandatory = 2131296644;
			/// <summary>
			/// The @ prefix lets a C# keyword be used as a member name. The resource itself is
			/// called "fixed", and callers write Resource.String.@fixed.
			/// </summary>
			public const int @fixed = 2131296670;
			public const int foreign_state = 2131296570;
			public const int fullscreen = 2131296362;
			public const int fullscreen_exit = 2131296363;
			public const int function_temporarily_unavailable = 2131296696;
			public const int gallery = 2131296398;
			public const int generic_error = 2131296437;
			public const int glucose_and_cholesterol = 2131296388;
			public const int glucose_and_cholesterol_mg_dl = 2131296389;
			public const int glucose_and_cholesterol_mmol_l = 2131296390;
			public const int go_on = 2131296438;
			public const int groups = 2131296581;
			public const int groups_mandatory = 2131296650;
			public const int height = 2131296580;
			public const int hide_live_capture_preferences = 2131296297;
			public const int history = 2131296396;
			public const int home = 2131296692;
			public const int inflated_pressure = 2131296609;
			public const int information = 2131296312;
			public const int initial_mmHg = 2131296604;
			public const int insert_wakeup_time = 2131296684;
			public const int install = 2131296695;
			public const int instructions = 2131296530;
			public const int internet_unavailable = 2131296419;
			public const int interval = 2131296598;
			public const int invalid_mail = 2131296583;
			public const int language = 2131296381;
			public const int language_english = 2131296382;
			public const int language_italian = 2131296383;
			public const int last_measurements = 2131296664;
			public const int last_name = 2131296567;
			public const int last_name_mandatory = 2131296645;
			public const int latest_measurement = 2131296314;
			public const int library_name = 2131296257;
			public const int login = 2131296337;
			public const int login_check_credentials = 2131296340;
			public const int login_failed = 2131296339;
			public const int login_mandatory_credentials = 2131296341;
			public const int logout = 2131296338;
			public const int logout_question = 2131296358;
			public const int male = 2131296417;
			public const int maximum_mmHg = 2131296605;
			public const int measurement_all_mandatory_fields_error = 2131296427;
			public const int measurement_categories = 2131296359;
			public const int measurement_details = 2131296425;
			public const int measurement_intervals = 2131296601;
			public const int measurement_need_one_field_error = 2131296428;
			public const int measurement_one_mandatory_field_error = 2131296426;
			public const int measurement_parameters = 2131296603;
			public const int measurement_save_completed = 2131296320;
			public const int measurement_save_failed = 2131296321;
			public const int measurement_value_above_limit = 2131296351;
			public const int measurement_value_below_limit = 2131296350;
			public const int measurement_value_invalid = 2131296349;
			public const int measurements = 2131296308;
			public const int measurements_to_save_question = 2131296421;
			/// <summary>
			/// This string is the single header cell on the extra page that EcgPdfHelper adds when
			/// medical reports are included. The cell spans 842 − 2 × 20 = 802 points, and the
			/// reports follow below it, newest first.
			/// </summary>
			public const int medical_report = 2131296658;
			public const int minimum_mmHg = 2131296606;
			public const int minutes_unit = 2131296599;
			public const int mode = 2131296669;
			public const int night = 2131296596;
			public const int night_interval = 2131296674;
			public const int no = 2131296353;
			public const int no_data_available = 2131296422;
			public const int normal_range = 2131296602;
			public const int obese = 2131296591;
			/// <summary>
			/// The page footer is built from the page string, the page number, this string and the
			/// page total. For the second of five pages that reads "&lt;page&gt; 2 &lt;of&gt; 5".
			/// </summary>
			public const int of = 2131296542;
			public const int ok = 2131296432;
			public const int optional_fields = 2131296564;
			public const int overwrite = 2131296356;
			/// <summary>
			/// The footer is drawn at x = 20 and y = 595 − 20 / 2 = 585 points, using integer
			/// division, on every page of the PDF, the report page included.
			/// </summary>
			public const int page = 2131296554;
			public const int password = 2131296303;
			public const int password_colon = 2131296304;
			public const int password_toggle_content_description = 2131296261;
			public const int path = 2131296633;
			public const int path_password_eye = 2131296262;
			public const int path_password_eye_mask_strike_through = 2131296263;
			public const int path_password_eye_mask_visible = 2131296264;
			public const int path_password_strike_through = 2131296265;
			/// <summary>
			/// This string heads the first, 250-point cell of each PDF page. Under it come the
			/// patient's first and last names and then the tax code; with no patient, both of those
			/// lines come out blank.
			/// </summary>
			public const int patient = 2131296665;
			public const int patient_check_in = 2131296565;
			public const int patient_check_in_completed = 2131296584;
			public const int patient_check_in_error = 2131296585;
			public const int patient_checkin = 2131296496;
			public const int patient_details = 2131296497;
			public const int patient_edit_profile = 2131296654;
			public const int patient_not_found = 2131296499;
			public const int patient_not_in_working_group = 2131296661;
			public const int patient_register = 2131296501;
			public const int patient_register_url = 2131296502;
			public const int patient_selection = 2131296495;
			public const int patient_selection_or_checkin = 2131296500;
			public const int patient_serach_title = 2131296494;
			public const int pediatric = 2131296592;
			public const int permission_denied_warning = 2131296691;
			public const int phone = 2131296577;
			public const int position_permission_necessary = 2131296628;
			public const int poweredby = 2131296401;
			public const int preferences = 2131296310;
			public const int preferences_ecg_warning = 2131296588;
			public const int profile = 2131296311;
			public const int profile_alert_text = 2131296405;
			public const int profile_birthdate = 2131296412;
			public const int profile_birthdate_hint = 2131296413;
			public const int profile_email = 2131296411;
			public const int profile_fields_mandatory = 2131296406;
			public const int profile_firstname = 2131296408;
			public const int profile_gender = 2131296414;
			public const int profile_height = 2131296415;
			public const int profile_intro_text = 2131296407;
			public const int profile_lastname = 2131296409;
			public const int profile_username = 2131296410;
			public const int profile_weight = 2131296416;
			public const int province = 2131296574;
			public const int question = 2131296354;
			public const int question_assign_tax_code_to_patient = 2131296693;
			public const int question_ecg_duration = 2131296539;
			public const int question_ecg_export_format = 2131296550;
			public const int question_ecg_record = 2131296540;
			public const int question_export_medical_report = 2131296527;
			public const int question_install_barcode_scanner_app = 2131296694;
			public const int range = 2131296666;
			public const int range_interval = 2131296429;
			/// <summary>
			/// record gets the same @ treatment as fixed. It sorts after range_interval and before
			/// record_number because a name that is a prefix of another comes first in ordinal
			/// order.
			/// </summary>
			public const int @record = 2131296522;
			public const int record_number = 2131296690;
			public const int recording_date = 2131296689;
			public const int reset = 2131296594;
			public const int rotate_for_fullscreen = 2131296364;
			public const int rotate_for_fullscreen_exit = 2131296365;
			public const int save = 2131296318;
			public const int scanner_tax_code_barcode = 2131296586;
			public const int scanner_tax_code_found = 2131296587;
			public const int search = 2131296493;
			public const int search_menu_title = 2131296283;
			public const int searching_device = 2131296503;
			public const int seconds = 2131296529;
			public const int select_photo = 2131296400;
			public const int select_working_group_title = 2131296660;
			public const int serach_by_first_last_name = 2131296638;
			public const int serach_by_first_last_name_note = 2131296640;
			public const int serach_by_tax_code = 2131296639;
			public const int server_unavailable = 2131296423;
			public const int server_url = 2131296434;
			public const int server_url_sample = 2131296435;
			public const int settings = 2131296309;
			public const int sex = 2131296579;
			public const int sex_mandatory = 2131296649;
			public const int sleep = 2131296672;
			public const int slow_connection = 2131296424;
			public const int special = 2131296597;
			public const int start = 2131296593;
			public const int start_measurement = 2131296315;
			public const int status_bar_notification_info_overflow = 2131296296;
			public const int stop = 2131296548;
			public const int systolic = 2131296607;
			public const int take_picture_question = 2131296397;
			public const int taxcode = 2131296491;
			public const int taxcode_mandatory = 2131296492;
			public const int temperature = 2131296385;
			public const int temperature_c = 2131296387;
			public const int temperature_f = 2131296386;
			public const int testing = 2131296347;
			public const int try_again = 2131296433;
			public const int tts_ecg_record_started = 2131296699;
			public const int tts_start_ecg_recording_text_to_find = 2131296698;
			public const int under_processing = 2131296656;
			public const int units = 2131296384;
			public const int url = 2131296305;
			public const int url_colon = 2131296306;
			public const int usb_connecting_to = 2131296510;
			public const int usb_device_detached = 2131296514;
			public const int usb_not_supported = 2131296508;
			public const int usb_permission_necessary = 2131296617;
			public const int usb_read_fail = 2131296513;
			public const int usb_read_success = 2131296512;
			public const int usb_reading_data_from = 2131296511;
			public const int usb_supported = 2131296509;
			public const int usb_upload_data = 2131296515;
			public const int usb_upload_failed = 2131296517;
			public const int usb_upload_success = 2131296518;
			public const int usb_uploading_data = 2131296516;
			public const int user_guide = 2131296634;
			public const int user_page = 2131296307;
			public const int username = 2131296301;
			public const int username_colon = 2131296302;
			public const int username_mandatory = 2131296643;
			public const int username_not_available = 2131296642;
			public const int value = 2131296361;
			public const int verify_abpm_preferences = 2131296685;
			public const int warning_airplane_mode = 2131296547;
			public const int warning_battery_in_charge = 2131296546;
			public const int warning_low_battery = 2131296545;
			public const int website = 2131296402;
			public const int website_biomed = 2131296403;
			public const int website_chroniccare = 2131296404;
			public const int weight = 2131296391;
			public const int weight_kg = 2131296392;
			public const int weight_lb = 2131296393;
			public const int weight_st = 2131296394;
			public const int wrong_device = 2131296505;
			public const int yes = 2131296352;
			/// <summary>
			/// The static constructor runs once, before the first use of any member of this class.
			/// ResourceIdManager.UpdateIdValues lets the runtime adjust the IDs of referenced
			/// libraries to the values in the final app package. Without that step, library
			/// resource lookups could resolve to the wrong entry.
			/// </summary>
			static String()
			{
				// These members are const, so C# copies each value into the calling code when that
				// code is built. Reading Resource.String.page therefore does not by itself run
				// this constructor, and a changed ID only reaches callers once they are built
				// again.
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			/// <summary>
			/// The private constructor stops instances from being created. The class only serves as
			/// a holder for constants.
			/// </summary>
			private String()
			{
			}
		}
	}
}
#pragma warning restore 1591
