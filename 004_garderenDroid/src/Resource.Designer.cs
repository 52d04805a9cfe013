#pragma warning disable 1591

namespace garderen.Droid {
	public partial class Resource {
		public class Animation {
			
			// aapt resource value: 0x7f040000
			public const int card_animation = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int in_from_left = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int in_from_right = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int out_to_left = 2130968579;
			
			// aapt resource value: 0x7f040004
			public const int out_to_right = 2130968580;
			
			static Animation() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation() {
			}
		}
		
		public class Color {
			
			// aapt resource value: 0x7f0a0000
			public const int colorGray = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public const int colorGreen = 2131361793;
			
			// aapt resource value: 0x7f0a0002
			public const int colorLightGray = 2131361794;
			
			// aapt resource value: 0x7f0a0003
			public const int colorOrange = 2131361795;
			
			// aapt resource value: 0x7f0a0004
			public const int colorPrimary = 2131361796;
			
			// aapt resource value: 0x7f0a0005
			public const int colorRed = 2131361797;
			
			// aapt resource value: 0x7f0a0006
			public const int colorWhite = 2131361798;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public class Drawable {
			
			// aapt resource value: 0x7f020000
			public const int Icon = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int ic_arrow_back_white_24dp = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int ic_arrow_down_blue_16dp = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int ic_arrow_up_red_16dp = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int ic_menu_white_24dp = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int range_circle = 2130837509;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public class Id {
			
			// aapt resource value: 0x7f0c0041
			public const int ALT = 2131492929;
			
			// aapt resource value: 0x7f0c0042
			public const int CTRL = 2131492930;
			
			// aapt resource value: 0x7f0c0043
			public const int FUNCTION = 2131492931;
			
			// aapt resource value: 0x7f0c0044
			public const int META = 2131492932;
			
			// aapt resource value: 0x7f0c0045
			public const int SHIFT = 2131492933;
			
			// aapt resource value: 0x7f0c0046
			public const int SYM = 2131492934;
			
			// aapt resource value: 0x7f0c00a1
			public const int abmp_holter_reset_confg_button = 2131493025;
			
			// aapt resource value: 0x7f0c009e
			public const int abmp_holter_start_button = 2131493022;
			
			// aapt resource value: 0x7f0c00a0
			public const int abpm_holter_configuration_spinner = 2131493024;
			
			// aapt resource value: 0x7f0c00aa
			public const int abpm_holter_day_alarm_disabled = 2131493034;
			
			// aapt resource value: 0x7f0c00a3
			public const int abpm_holter_day_end = 2131493027;
			
			// aapt resource value: 0x7f0c00a4
			public const int abpm_holter_day_interval = 2131493028;
			
			// aapt resource value: 0x7f0c00ac
			public const int abpm_holter_day_keyboard_disabled = 2131493036;
			
			// aapt resource value: 0x7f0c00ae
			public const int abpm_holter_day_screen_disabled = 2131493038;
			
			// aapt resource value: 0x7f0c00a2
			public const int abpm_holter_day_start = 2131493026;
			
			// aapt resource value: 0x7f0c00a8
			public const int abpm_holter_initial_pressure = 2131493032;
			
			// aapt resource value: 0x7f0c00a9
			public const int abpm_holter_max_inflated_pressure = 2131493033;
			
			// aapt resource value: 0x7f0c00ab
			public const int abpm_holter_night_alarm_disabled = 2131493035;
			
			// aapt resource value: 0x7f0c00a6
			public const int abpm_holter_night_end = 2131493030;
			
			// aapt resource value: 0x7f0c00a7
			public const int abpm_holter_night_interval = 2131493031;
			
			// aapt resource value: 0x7f0c00ad
			public const int abpm_holter_night_keyboard_disabled = 2131493037;
			
			// aapt resource value: 0x7f0c00af
			public const int abpm_holter_night_screen_disabled = 2131493039;
			
			// aapt resource value: 0x7f0c00a5
			public const int abpm_holter_night_start = 2131493029;
			
			// aapt resource value: 0x7f0c008b
			public const int abpm_holter_progressbar = 2131493003;
			
			// aapt resource value: 0x7f0c00b0
			public const int abpm_holter_start_measure_in_5_minutes = 2131493040;
			
			// aapt resource value: 0x7f0c00b1
			public const int abpm_home_configure_holter_button = 2131493041;
			
			// aapt resource value: 0x7f0c00b2
			public const int abpm_home_download_holter_button = 2131493042;
			
			// aapt resource value: 0x7f0c0163
			public const int action0 = 2131493219;
			
			// aapt resource value: 0x7f0c007b
			public const int action_bar = 2131492987;
			
			// aapt resource value: 0x7f0c0004
			public const int action_bar_activity_content = 2131492868;
			
			// aapt resource value: 0x7f0c007a
			public const int action_bar_container = 2131492986;
			
			// aapt resource value: 0x7f0c0076
			public const int action_bar_root = 2131492982;
			
			// aapt resource value: 0x7f0c0005
			public const int action_bar_spinner = 2131492869;
			
			// aapt resource value: 0x7f0c005a
			public const int action_bar_subtitle = 2131492954;
			
			// aapt resource value: 0x7f0c0059
			public const int action_bar_title = 2131492953;
			
			// aapt resource value: 0x7f0c0160
			public const int action_container = 2131493216;
			
			// aapt resource value: 0x7f0c007c
			public const int action_context_bar = 2131492988;
			
			// aapt resource value: 0x7f0c0167
			public const int action_divider = 2131493223;
			
			// aapt resource value: 0x7f0c0161
			public const int action_image = 2131493217;
			
			// aapt resource value: 0x7f0c0006
			public const int action_menu_divider = 2131492870;
			
			// aapt resource value: 0x7f0c0007
			public const int action_menu_presenter = 2131492871;
			
			// aapt resource value: 0x7f0c0078
			public const int action_mode_bar = 2131492984;
			
			// aapt resource value: 0x7f0c0077
			public const int action_mode_bar_stub = 2131492983;
			
			// aapt resource value: 0x7f0c005b
			public const int action_mode_close_button = 2131492955;
			
			// aapt resource value: 0x7f0c0162
			public const int action_text = 2131493218;
			
			// aapt resource value: 0x7f0c0170
			public const int actions = 2131493232;
			
			// aapt resource value: 0x7f0c005c
			public const int activity_chooser_view_content = 2131492956;
			
			// aapt resource value: 0x7f0c003c
			public const int add = 2131492924;
			
			// aapt resource value: 0x7f0c0132
			public const int addMeasurement_headerLayout = 2131493170;
			
			// aapt resource value: 0x7f0c0133
			public const int addMeasurement_icon = 2131493171;
			
			// aapt resource value: 0x7f0c0136
			public const int addMeasurement_linearLayout = 2131493174;
			
			// aapt resource value: 0x7f0c0135
			public const int addMeasurement_save = 2131493173;
			
			// aapt resource value: 0x7f0c0134
			public const int addMeasurement_title = 2131493172;
			
			// aapt resource value: 0x7f0c006f
			public const int alertTitle = 2131492975;
			
			// aapt resource value: 0x7f0c002a
			public const int all = 2131492906;
			
			// aapt resource value: 0x7f0c0047
			public const int always = 2131492935;
			
			// aapt resource value: 0x7f0c004c
			public const int @async = 2131492940;
			
			// aapt resource value: 0x7f0c0018
			public const int auto = 2131492888;
			
			// aapt resource value: 0x7f0c003f
			public const int beginning = 2131492927;
			
			// aapt resource value: 0x7f0c004d
			public const int blocking = 2131492941;
			
			// aapt resource value: 0x7f0c0019
			public const int bottom = 2131492889;
			
			// aapt resource value: 0x7f0c0062
			public const int buttonPanel = 2131492962;
			
			// aapt resource value: 0x7f0c00f6
			public const int button_next = 2131493110;
			
			// aapt resource value: 0x7f0c00f5
			public const int button_prev = 2131493109;
			
			// aapt resource value: 0x7f0c0164
			public const int cancel_action = 2131493220;
			
			// aapt resource value: 0x7f0c001a
			public const int center = 2131492890;
			
			// aapt resource value: 0x7f0c001b
			public const int center_horizontal = 2131492891;
			
			// aapt resource value: 0x7f0c001c
			public const int center_vertical = 2131492892;
			
			// aapt resource value: 0x7f0c0188
			public const int check_in_patient_address_input_layout = 2131493256;
			
			// aapt resource value: 0x7f0c0182
			public const int check_in_patient_birth_city_input_layout = 2131493250;
			
			// aapt resource value: 0x7f0c0180
			public const int check_in_patient_birth_date_input_layout = 2131493248;
			
			// aapt resource value: 0x7f0c0181
			public const int check_in_patient_birth_state_input_layout = 2131493249;
			
			// aapt resource value: 0x7f0c0189
			public const int check_in_patient_city_input_layout = 2131493257;
			
			// aapt resource value: 0x7f0c018a
			public const int check_in_patient_domicile_address_input_layout = 2131493258;
			
			// aapt resource value: 0x7f0c018b
			public const int check_in_patient_domicile_city_input_layout = 2131493259;
			
			// aapt resource value: 0x7f0c018d
			public const int check_in_patient_email_input_layout = 2131493261;
			
			// aapt resource value: 0x7f0c0185
			public const int check_in_patient_groups_input = 2131493253;
			
			// aapt resource value: 0x7f0c0184
			public const int check_in_patient_groups_input_layout = 2131493252;
			
			// aapt resource value: 0x7f0c018f
			public const int check_in_patient_height_input_layout = 2131493263;
			
			// aapt resource value: 0x7f0c017e
			public const int check_in_patient_name_input_layout = 2131493246;
			
			// aapt resource value: 0x7f0c0190
			public const int check_in_patient_notes_input_layout = 2131493264;
			
			// aapt resource value: 0x7f0c018c
			public const int check_in_patient_phone_input_layout = 2131493260;
			
			// aapt resource value: 0x7f0c017d
			public const int check_in_patient_save = 2131493245;
			
			// aapt resource value: 0x7f0c0183
			public const int check_in_patient_sex_input_layout = 2131493251;
			
			// aapt resource value: 0x7f0c017f
			public const int check_in_patient_surname_input_layout = 2131493247;
			
			// aapt resource value: 0x7f0c0186
			public const int check_in_patient_tax_code = 2131493254;
			
			// aapt resource value: 0x7f0c0187
			public const int check_in_patient_tax_code_scanner = 2131493255;
			
			// aapt resource value: 0x7f0c018e
			public const int check_in_patient_weight_input_layout = 2131493262;
			
			// aapt resource value: 0x7f0c00c8
			public const int checkableMeasurementCategory_checkbox = 2131493064;
			
			// aapt resource value: 0x7f0c00c7
			public const int checkableMeasurementCategory_icon = 2131493063;
			
			// aapt resource value: 0x7f0c00c6
			public const int checkableMeasurementCategory_icon_small = 2131493062;
			
			// aapt resource value: 0x7f0c0072
			public const int checkbox = 2131492978;
			
			// aapt resource value: 0x7f0c016c
			public const int chronometer = 2131493228;
			
			// aapt resource value: 0x7f0c0026
			public const int clip_horizontal = 2131492902;
			
			// aapt resource value: 0x7f0c0027
			public const int clip_vertical = 2131492903;
			
			// aapt resource value: 0x7f0c0048
			public const int collapseActionView = 2131492936;
			
			// aapt resource value: 0x7f0c009f
			public const int configuration_layout = 2131493023;
			
			// aapt resource value: 0x7f0c00c9
			public const int configuration_server_url = 2131493065;
			
			// aapt resource value: 0x7f0c00cc
			public const int container = 2131493068;
			
			// aapt resource value: 0x7f0c0065
			public const int contentPanel = 2131492965;
			
			// aapt resource value: 0x7f0c00cd
			public const int coordinator = 2131493069;
			
			// aapt resource value: 0x7f0c006c
			public const int custom = 2131492972;
			
			// aapt resource value: 0x7f0c006b
			public const int customPanel = 2131492971;
			
			// aapt resource value: 0x7f0c0094
			public const int day_interval_layout = 2131493012;
			
			// aapt resource value: 0x7f0c0095
			public const int day_interval_spinner = 2131493013;
			
			// aapt resource value: 0x7f0c0099
			public const int day_time_end = 2131493017;
			
			// aapt resource value: 0x7f0c0098
			public const int day_time_start = 2131493016;
			
			// aapt resource value: 0x7f0c0079
			public const int decor_content_parent = 2131492985;
			
			// aapt resource value: 0x7f0c005f
			public const int default_activity_button = 2131492959;
			
			// aapt resource value: 0x7f0c00cf
			public const int design_bottom_sheet = 2131493071;
			
			// aapt resource value: 0x7f0c00d6
			public const int design_menu_item_action_area = 2131493078;
			
			// aapt resource value: 0x7f0c00d5
			public const int design_menu_item_action_area_stub = 2131493077;
			
			// aapt resource value: 0x7f0c00d4
			public const int design_menu_item_text = 2131493076;
			
			// aapt resource value: 0x7f0c00d3
			public const int design_navigation_view = 2131493075;
			
			// aapt resource value: 0x7f0c0036
			public const int disableHome = 2131492918;
			
			// aapt resource value: 0x7f0c009c
			public const int dont_show_result_check_box = 2131493020;
			
			// aapt resource value: 0x7f0c00f4
			public const int download_user_guide = 2131493108;
			
			// aapt resource value: 0x7f0c00fb
			public const int drawer_layout = 2131493115;
			
			// aapt resource value: 0x7f0c00e1
			public const int ecg_bpm = 2131493089;
			
			// aapt resource value: 0x7f0c00e3
			public const int ecg_date = 2131493091;
			
			// aapt resource value: 0x7f0c00e2
			public const int ecg_date_layout = 2131493090;
			
			// aapt resource value: 0x7f0c00db
			public const int ecg_duration = 2131493083;
			
			// aapt resource value: 0x7f0c0118
			public const int ecg_ecgView = 2131493144;
			
			// aapt resource value: 0x7f0c00de
			public const int ecg_export_button = 2131493086;
			
			// aapt resource value: 0x7f0c0112
			public const int ecg_filter_1 = 2131493138;
			
			// aapt resource value: 0x7f0c0113
			public const int ecg_filter_2 = 2131493139;
			
			// aapt resource value: 0x7f0c0114
			public const int ecg_filter_3 = 2131493140;
			
			// aapt resource value: 0x7f0c0115
			public const int ecg_filter_4 = 2131493141;
			
			// aapt resource value: 0x7f0c0111
			public const int ecg_filter_switch = 2131493137;
			
			// aapt resource value: 0x7f0c00e0
			public const int ecg_heart_imageview = 2131493088;
			
			// aapt resource value: 0x7f0c00f1
			public const int ecg_home_galmetix = 2131493105;
			
			// aapt resource value: 0x7f0c00ea
			public const int ecg_home_buttons = 2131493098;
			
			// aapt resource value: 0x7f0c00eb
			public const int ecg_home_instructions = 2131493099;
			
			// aapt resource value: 0x7f0c00f0
			public const int ecg_home_livecapture = 2131493104;
			
			// aapt resource value: 0x7f0c00ed
			public const int ecg_home_login = 2131493101;
			
			// aapt resource value: 0x7f0c00ee
			public const int ecg_home_logout = 2131493102;
			
			// aapt resource value: 0x7f0c00ef
			public const int ecg_home_preferences = 2131493103;
			
			// aapt resource value: 0x7f0c00ec
			public const int ecg_home_start = 2131493100;
			
			// aapt resource value: 0x7f0c00f7
			public const int ecg_instructions_contents = 2131493111;
			
			// aapt resource value: 0x7f0c00fa
			public const int ecg_instructions_image = 2131493114;
			
			// aapt resource value: 0x7f0c00f9
			public const int ecg_instructions_text = 2131493113;
			
			// aapt resource value: 0x7f0c00f8
			public const int ecg_instructions_title = 2131493112;
			
			// aapt resource value: 0x7f0c00da
			public const int ecg_linearlayout = 2131493082;
			
			// aapt resource value: 0x7f0c0105
			public const int ecg_measurements = 2131493125;
			
			// aapt resource value: 0x7f0c010d
			public const int ecg_mm_mv_1 = 2131493133;
			
			// aapt resource value: 0x7f0c010e
			public const int ecg_mm_mv_2 = 2131493134;
			
			// aapt resource value: 0x7f0c010f
			public const int ecg_mm_mv_3 = 2131493135;
			
			// aapt resource value: 0x7f0c0110
			public const int ecg_mm_mv_4 = 2131493136;
			
			// aapt resource value: 0x7f0c010b
			public const int ecg_mm_sec_1 = 2131493131;
			
			// aapt resource value: 0x7f0c010c
			public const int ecg_mm_sec_2 = 2131493132;
			
			// aapt resource value: 0x7f0c0107
			public const int ecg_progress_icon = 2131493127;
			
			// aapt resource value: 0x7f0c0106
			public const int ecg_progress_measurement = 2131493126;
			
			// aapt resource value: 0x7f0c0108
			public const int ecg_progress_text = 2131493128;
			
			// aapt resource value: 0x7f0c0102
			public const int ecg_record_button = 2131493122;
			
			// aapt resource value: 0x7f0c0104
			public const int ecg_refresher = 2131493124;
			
			// aapt resource value: 0x7f0c0101
			public const int ecg_settings = 2131493121;
			
			// aapt resource value: 0x7f0c0103
			public const int ecg_startMeasurement = 2131493123;
			
			// aapt resource value: 0x7f0c00df
			public const int ecg_upload_button = 2131493087;
			
			// aapt resource value: 0x7f0c0117
			public const int ecg_view_VScroll = 2131493143;
			
			// aapt resource value: 0x7f0c00e4
			public const int ecg_view_container_layout = 2131493092;
			
			// aapt resource value: 0x7f0c00fe
			public const int ecg_zoom_in_button = 2131493118;
			
			// aapt resource value: 0x7f0c00fc
			public const int ecg_zoom_layout = 2131493116;
			
			// aapt resource value: 0x7f0c00fd
			public const int ecg_zoom_out_button = 2131493117;
			
			// aapt resource value: 0x7f0c00ff
			public const int ecg_zoom_percentage = 2131493119;
			
			// aapt resource value: 0x7f0c007d
			public const int edit_query = 2131492989;
			
			// aapt resource value: 0x7f0c001d
			public const int end = 2131492893;
			
			// aapt resource value: 0x7f0c0172
			public const int end_padder = 2131493234;
			
			// aapt resource value: 0x7f0c0013
			public const int enterAlways = 2131492883;
			
			// aapt resource value: 0x7f0c0014
			public const int enterAlwaysCollapsed = 2131492884;
			
			// aapt resource value: 0x7f0c0015
			public const int exitUntilCollapsed = 2131492885;
			
			// aapt resource value: 0x7f0c005d
			public const int expand_activities_button = 2131492957;
			
			// aapt resource value: 0x7f0c0071
			public const int expanded_menu = 2131492977;
			
			// aapt resource value: 0x7f0c0028
			public const int fill = 2131492904;
			
			// aapt resource value: 0x7f0c0029
			public const int fill_horizontal = 2131492905;
			
			// aapt resource value: 0x7f0c001e
			public const int fill_vertical = 2131492894;
			
			// aapt resource value: 0x7f0c002d
			public const int @fixed = 2131492909;
			
			// aapt resource value: 0x7f0c0092
			public const int fixed_interval_layout = 2131493010;
			
			// aapt resource value: 0x7f0c0093
			public const int fixed_interval_spinner = 2131493011;
			
			// aapt resource value: 0x7f0c004e
			public const int forever = 2131492942;
			
			// aapt resource value: 0x7f0c0194
			public const int frameLayout = 2131493268;
			
			// aapt resource value: 0x7f0c013e
			public const int from_date_editText = 2131493182;
			
			// aapt resource value: 0x7f0c0008
			public const int home = 2131492872;
			
			// aapt resource value: 0x7f0c0037
			public const int homeAsUp = 2131492919;
			
			// aapt resource value: 0x7f0c011d
			public const int home_history = 2131493149;
			
			// aapt resource value: 0x7f0c011a
			public const int home_layout = 2131493146;
			
			// aapt resource value: 0x7f0c011e
			public const int home_layout_topleft = 2131493150;
			
			// aapt resource value: 0x7f0c011b
			public const int home_layout_topright = 2131493147;
			
			// aapt resource value: 0x7f0c011c
			public const int home_measurementCategories = 2131493148;
			
			// aapt resource value: 0x7f0c0123
			public const int home_recyclerView = 2131493155;
			
			// aapt resource value: 0x7f0c0122
			public const int home_refresher = 2131493154;
			
			// aapt resource value: 0x7f0c0120
			public const int home_userimage = 2131493152;
			
			// aapt resource value: 0x7f0c0121
			public const int home_userimage_mask = 2131493153;
			
			// aapt resource value: 0x7f0c011f
			public const int home_userinfo = 2131493151;
			
			// aapt resource value: 0x7f0c0061
			public const int icon = 2131492961;
			
			// aapt resource value: 0x7f0c0171
			public const int icon_group = 2131493233;
			
			// aapt resource value: 0x7f0c0049
			public const int ifRoom = 2131492937;
			
			// aapt resource value: 0x7f0c005e
			public const int image = 2131492958;
			
			// aapt resource value: 0x7f0c016d
			public const int info = 2131493229;
			
			// aapt resource value: 0x7f0c0124
			public const int info_galmetix = 2131493156;
			
			// aapt resource value: 0x7f0c0126
			public const int info_chroniccare = 2131493158;
			
			// aapt resource value: 0x7f0c0128
			public const int info_poweredby = 2131493160;
			
			// aapt resource value: 0x7f0c0192
			public const int info_textview = 2131493266;
			
			// aapt resource value: 0x7f0c0127
			public const int info_version = 2131493159;
			
			// aapt resource value: 0x7f0c0125
			public const int info_website = 2131493157;
			
			// aapt resource value: 0x7f0c004f
			public const int italic = 2131492943;
			
			// aapt resource value: 0x7f0c0003
			public const int item_touch_helper_previous_elevation = 2131492867;
			
			// aapt resource value: 0x7f0c00cb
			public const int largeLabel = 2131493067;
			
			// aapt resource value: 0x7f0c001f
			public const int left = 2131492895;
			
			// aapt resource value: 0x7f0c000d
			public const int line1 = 2131492877;
			
			// aapt resource value: 0x7f0c000e
			public const int line3 = 2131492878;
			
			// aapt resource value: 0x7f0c0034
			public const int listMode = 2131492916;
			
			// aapt resource value: 0x7f0c0060
			public const int list_item = 2131492960;
			
			// aapt resource value: 0x7f0c0129
			public const int login_galmetix = 2131493161;
			
			// aapt resource value: 0x7f0c012f
			public const int login_button = 2131493167;
			
			// aapt resource value: 0x7f0c012a
			public const int login_chroniccare = 2131493162;
			
			// aapt resource value: 0x7f0c0130
			public const int login_configuration = 2131493168;
			
			// aapt resource value: 0x7f0c0131
			public const int login_livecapture = 2131493169;
			
			// aapt resource value: 0x7f0c012e
			public const int login_password = 2131493166;
			
			// aapt resource value: 0x7f0c012b
			public const int login_table = 2131493163;
			
			// aapt resource value: 0x7f0c012d
			public const int login_username = 2131493165;
			
			// aapt resource value: 0x7f0c012c
			public const int login_username_label = 2131493164;
			
			// aapt resource value: 0x7f0c01d8
			public const int masked = 2131493336;
			
			// aapt resource value: 0x7f0c0137
			public const int measurementCategories_recyclerView = 2131493175;
			
			// aapt resource value: 0x7f0c0053
			public const int measurementCategory_addMeasurement = 2131492947;
			
			// aapt resource value: 0x7f0c0051
			public const int measurementCategory_buttonsLayout = 2131492945;
			
			// aapt resource value: 0x7f0c0050
			public const int measurementCategory_chart = 2131492944;
			
			// aapt resource value: 0x7f0c0057
			public const int measurementCategory_date = 2131492951;
			
			// aapt resource value: 0x7f0c013b
			public const int measurementCategory_icon = 2131493179;
			
			// aapt resource value: 0x7f0c0056
			public const int measurementCategory_latestMeasurement = 2131492950;
			
			// aapt resource value: 0x7f0c013c
			public const int measurementCategory_name = 2131493180;
			
			// aapt resource value: 0x7f0c0138
			public const int measurementCategory_patient_info_layout = 2131493176;
			
			// aapt resource value: 0x7f0c0058
			public const int measurementCategory_recyclerView = 2131492952;
			
			// aapt resource value: 0x7f0c0054
			public const int measurementCategory_refresher = 2131492948;
			
			// aapt resource value: 0x7f0c0052
			public const int measurementCategory_startMeasurement = 2131492946;
			
			// aapt resource value: 0x7f0c0055
			public const int measurementCategory_topLinearLayout = 2131492949;
			
			// aapt resource value: 0x7f0c0147
			public const int measurementValueEdit_icon = 2131493191;
			
			// aapt resource value: 0x7f0c0148
			public const int measurementValueEdit_type = 2131493192;
			
			// aapt resource value: 0x7f0c0149
			public const int measurementValueEdit_unit = 2131493193;
			
			// aapt resource value: 0x7f0c014a
			public const int measurementValueEdit_value = 2131493194;
			
			// aapt resource value: 0x7f0c014b
			public const int measurementValue_container = 2131493195;
			
			// aapt resource value: 0x7f0c014c
			public const int measurementValue_headerLayout = 2131493196;
			
			// aapt resource value: 0x7f0c014d
			public const int measurementValue_icon = 2131493197;
			
			// aapt resource value: 0x7f0c0150
			public const int measurementValue_measurementUnit = 2131493200;
			
			// aapt resource value: 0x7f0c0151
			public const int measurementValue_rangeItemsLayout = 2131493201;
			
			// aapt resource value: 0x7f0c014e
			public const int measurementValue_type = 2131493198;
			
			// aapt resource value: 0x7f0c014f
			public const int measurementValue_value = 2131493199;
			
			// aapt resource value: 0x7f0c0157
			public const int measurement_date = 2131493207;
			
			// aapt resource value: 0x7f0c0152
			public const int measurement_frameLayout = 2131493202;
			
			// aapt resource value: 0x7f0c015b
			public const int measurement_horizontalScrollView = 2131493211;
			
			// aapt resource value: 0x7f0c0156
			public const int measurement_icon = 2131493206;
			
			// aapt resource value: 0x7f0c0155
			public const int measurement_icon_cloud = 2131493205;
			
			// aapt resource value: 0x7f0c015a
			public const int measurement_icon_report = 2131493210;
			
			// aapt resource value: 0x7f0c0154
			public const int measurement_icons = 2131493204;
			
			// aapt resource value: 0x7f0c0158
			public const int measurement_icons_right = 2131493208;
			
			// aapt resource value: 0x7f0c0144
			public const int measurement_subview_icon = 2131493188;
			
			// aapt resource value: 0x7f0c0146
			public const int measurement_subview_measurementUnit = 2131493190;
			
			// aapt resource value: 0x7f0c0143
			public const int measurement_subview_name = 2131493187;
			
			// aapt resource value: 0x7f0c0145
			public const int measurement_subview_value = 2131493189;
			
			// aapt resource value: 0x7f0c015c
			public const int measurement_values_layout = 2131493212;
			
			// aapt resource value: 0x7f0c0142
			public const int measurements_recyclerView = 2131493186;
			
			// aapt resource value: 0x7f0c0141
			public const int measurements_refresher = 2131493185;
			
			// aapt resource value: 0x7f0c0166
			public const int media_actions = 2131493222;
			
			// aapt resource value: 0x7f0c01d6
			public const int message = 2131493334;
			
			// aapt resource value: 0x7f0c0040
			public const int middle = 2131492928;
			
			// aapt resource value: 0x7f0c002b
			public const int mini = 2131492907;
			
			// aapt resource value: 0x7f0c008f
			public const int mode_auto_radio_button = 2131493007;
			
			// aapt resource value: 0x7f0c008e
			public const int mode_fixed_radio_button = 2131493006;
			
			// aapt resource value: 0x7f0c008d
			public const int mode_radio_group = 2131493005;
			
			// aapt resource value: 0x7f0c0090
			public const int mode_sleep_radio_button = 2131493008;
			
			// aapt resource value: 0x7f0c002f
			public const int multiply = 2131492911;
			
			// aapt resource value: 0x7f0c01df
			public const int nav_change_group = 2131493343;
			
			// aapt resource value: 0x7f0c01e7
			public const int nav_change_patient = 2131493351;
			
			// aapt resource value: 0x7f0c01dd
			public const int nav_ecg_settings = 2131493341;
			
			// aapt resource value: 0x7f0c01e3
			public const int nav_fullscreen = 2131493347;
			
			// aapt resource value: 0x7f0c01e5
			public const int nav_fullscreen_exit = 2131493349;
			
			// aapt resource value: 0x7f0c01dc
			public const int nav_help = 2131493340;
			
			// aapt resource value: 0x7f0c01e4
			public const int nav_history = 2131493348;
			
			// aapt resource value: 0x7f0c01de
			public const int nav_home = 2131493342;
			
			// aapt resource value: 0x7f0c01e2
			public const int nav_information = 2131493346;
			
			// aapt resource value: 0x7f0c01e0
			public const int nav_last_measurements = 2131493344;
			
			// aapt resource value: 0x7f0c01db
			public const int nav_login = 2131493339;
			
			// aapt resource value: 0x7f0c015d
			public const int nav_logo = 2131493213;
			
			// aapt resource value: 0x7f0c01da
			public const int nav_logout = 2131493338;
			
			// aapt resource value: 0x7f0c01e6
			public const int nav_measurements = 2131493350;
			
			// aapt resource value: 0x7f0c01e1
			public const int nav_preferences = 2131493345;
			
			// aapt resource value: 0x7f0c01d9
			public const int nav_profile = 2131493337;
			
			// aapt resource value: 0x7f0c015f
			public const int nav_username = 2131493215;
			
			// aapt resource value: 0x7f0c015e
			public const int nav_version = 2131493214;
			
			// aapt resource value: 0x7f0c0119
			public const int nav_view = 2131493145;
			
			// aapt resource value: 0x7f0c00d2
			public const int navigation_header_container = 2131493074;
			
			// aapt resource value: 0x7f0c004a
			public const int never = 2131492938;
			
			// aapt resource value: 0x7f0c0096
			public const int night_interval_layout = 2131493014;
			
			// aapt resource value: 0x7f0c0097
			public const int night_interval_spinner = 2131493015;
			
			// aapt resource value: 0x7f0c009b
			public const int night_time_end = 2131493019;
			
			// aapt resource value: 0x7f0c009a
			public const int night_time_start = 2131493018;
			
			// aapt resource value: 0x7f0c0023
			public const int none = 2131492899;
			
			// aapt resource value: 0x7f0c002c
			public const int normal = 2131492908;
			
			// aapt resource value: 0x7f0c0091
			public const int note_text = 2131493009;
			
			// aapt resource value: 0x7f0c016f
			public const int notification_background = 2131493231;
			
			// aapt resource value: 0x7f0c0169
			public const int notification_main_column = 2131493225;
			
			// aapt resource value: 0x7f0c0168
			public const int notification_main_column_container = 2131493224;
			
			// aapt resource value: 0x7f0c00e8
			public const int page_indiricator_textview = 2131493096;
			
			// aapt resource value: 0x7f0c00f2
			public const int pager = 2131493106;
			
			// aapt resource value: 0x7f0c0024
			public const int parallax = 2131492900;
			
			// aapt resource value: 0x7f0c0064
			public const int parentPanel = 2131492964;
			
			// aapt resource value: 0x7f0c0197
			public const int patient_birth_city = 2131493271;
			
			// aapt resource value: 0x7f0c013a
			public const int patient_birth_date = 2131493178;
			
			// aapt resource value: 0x7f0c01ce
			public const int patient_first_name = 2131493326;
			
			// aapt resource value: 0x7f0c0153
			public const int patient_info_layout = 2131493203;
			
			// aapt resource value: 0x7f0c01cd
			public const int patient_last_name = 2131493325;
			
			// aapt resource value: 0x7f0c0139
			public const int patient_name = 2131493177;
			
			// aapt resource value: 0x7f0c0191
			public const int patient_register = 2131493265;
			
			// aapt resource value: 0x7f0c01c9
			public const int patient_search = 2131493321;
			
			// aapt resource value: 0x7f0c01ca
			public const int patient_search_layout = 2131493322;
			
			// aapt resource value: 0x7f0c01d2
			public const int patient_search_scan_barcode = 2131493330;
			
			// aapt resource value: 0x7f0c0196
			public const int patient_sex = 2131493270;
			
			// aapt resource value: 0x7f0c01d1
			public const int patient_taxcode = 2131493329;
			
			// aapt resource value: 0x7f0c0025
			public const int pin = 2131492901;
			
			// aapt resource value: 0x7f0c01a8
			public const int preferences_abpm = 2131493288;
			
			// aapt resource value: 0x7f0c01aa
			public const int preferences_abpm_a = 2131493290;
			
			// aapt resource value: 0x7f0c01ab
			public const int preferences_abpm_b = 2131493291;
			
			// aapt resource value: 0x7f0c01a9
			public const int preferences_abpm_types = 2131493289;
			
			// aapt resource value: 0x7f0c01be
			public const int preferences_active_measurements = 2131493310;
			
			// aapt resource value: 0x7f0c019a
			public const int preferences_ecg = 2131493274;
			
			// aapt resource value: 0x7f0c019f
			public const int preferences_ecg_show_real_time = 2131493279;
			
			// aapt resource value: 0x7f0c01a2
			public const int preferences_ecg_show_real_time_no = 2131493282;
			
			// aapt resource value: 0x7f0c01a1
			public const int preferences_ecg_show_real_time_yes = 2131493281;
			
			// aapt resource value: 0x7f0c01a0
			public const int preferences_ecg_show_real_time_yes_no = 2131493280;
			
			// aapt resource value: 0x7f0c019b
			public const int preferences_ecg_tpye = 2131493275;
			
			// aapt resource value: 0x7f0c019e
			public const int preferences_ecg_tpye_bluetooth = 2131493278;
			
			// aapt resource value: 0x7f0c0199
			public const int preferences_ecg_tpye_layout = 2131493273;
			
			// aapt resource value: 0x7f0c019d
			public const int preferences_ecg_tpye_usb = 2131493277;
			
			// aapt resource value: 0x7f0c019c
			public const int preferences_ecg_types = 2131493276;
			
			// aapt resource value: 0x7f0c01a3
			public const int preferences_ecg_warning = 2131493283;
			
			// aapt resource value: 0x7f0c01a6
			public const int preferences_ecg_warning_no = 2131493286;
			
			// aapt resource value: 0x7f0c01a5
			public const int preferences_ecg_warning_yes = 2131493285;
			
			// aapt resource value: 0x7f0c01a4
			public const int preferences_ecg_warnings = 2131493284;
			
			// aapt resource value: 0x7f0c01b5
			public const int preferences_glucose_and_cholesterol = 2131493301;
			
			// aapt resource value: 0x7f0c01b7
			public const int preferences_glucose_and_cholesterol_mg_dl = 2131493303;
			
			// aapt resource value: 0x7f0c01b8
			public const int preferences_glucose_and_cholesterol_mmol_l = 2131493304;
			
			// aapt resource value: 0x7f0c01b6
			public const int preferences_glucose_and_cholesterol_units = 2131493302;
			
			// aapt resource value: 0x7f0c01ac
			public const int preferences_language = 2131493292;
			
			// aapt resource value: 0x7f0c01ae
			public const int preferences_language_english = 2131493294;
			
			// aapt resource value: 0x7f0c01af
			public const int preferences_language_italian = 2131493295;
			
			// aapt resource value: 0x7f0c01ad
			public const int preferences_languages = 2131493293;
			
			// aapt resource value: 0x7f0c01a7
			public const int preferences_live_capture = 2131493287;
			
			// aapt resource value: 0x7f0c01bf
			public const int preferences_recyclerView = 2131493311;
			
			// aapt resource value: 0x7f0c0198
			public const int preferences_save = 2131493272;
			
			// aapt resource value: 0x7f0c01b1
			public const int preferences_temperature = 2131493297;
			
			// aapt resource value: 0x7f0c01b4
			public const int preferences_temperature_c = 2131493300;
			
			// aapt resource value: 0x7f0c01b3
			public const int preferences_temperature_f = 2131493299;
			
			// aapt resource value: 0x7f0c01b2
			public const int preferences_temperature_units = 2131493298;
			
			// aapt resource value: 0x7f0c01b0
			public const int preferences_units = 2131493296;
			
			// aapt resource value: 0x7f0c01b9
			public const int preferences_weight = 2131493305;
			
			// aapt resource value: 0x7f0c01bb
			public const int preferences_weight_kg = 2131493307;
			
			// aapt resource value: 0x7f0c01bc
			public const int preferences_weight_lb = 2131493308;
			
			// aapt resource value: 0x7f0c01bd
			public const int preferences_weight_st = 2131493309;
			
			// aapt resource value: 0x7f0c01ba
			public const int preferences_weight_units = 2131493306;
			
			// aapt resource value: 0x7f0c01c0
			public const int profile_appbar = 2131493312;
			
			// aapt resource value: 0x7f0c0177
			public const int profile_birthdate = 2131493239;
			
			// aapt resource value: 0x7f0c01c1
			public const int profile_collapsing = 2131493313;
			
			// aapt resource value: 0x7f0c017c
			public const int profile_confirm = 2131493244;
			
			// aapt resource value: 0x7f0c01c7
			public const int profile_edit = 2131493319;
			
			// aapt resource value: 0x7f0c01c6
			public const int profile_edit_image = 2131493318;
			
			// aapt resource value: 0x7f0c01c4
			public const int profile_email = 2131493316;
			
			// aapt resource value: 0x7f0c0175
			public const int profile_firstname = 2131493237;
			
			// aapt resource value: 0x7f0c01c5
			public const int profile_gender = 2131493317;
			
			// aapt resource value: 0x7f0c0179
			public const int profile_gender_female = 2131493241;
			
			// aapt resource value: 0x7f0c0178
			public const int profile_gender_male = 2131493240;
			
			// aapt resource value: 0x7f0c017a
			public const int profile_height = 2131493242;
			
			// aapt resource value: 0x7f0c01c2
			public const int profile_image = 2131493314;
			
			// aapt resource value: 0x7f0c0173
			public const int profile_intro_text = 2131493235;
			
			// aapt resource value: 0x7f0c0176
			public const int profile_lastname = 2131493238;
			
			// aapt resource value: 0x7f0c0174
			public const int profile_table = 2131493236;
			
			// aapt resource value: 0x7f0c01c3
			public const int profile_username = 2131493315;
			
			// aapt resource value: 0x7f0c017b
			public const int profile_weight = 2131493243;
			
			// aapt resource value: 0x7f0c00d9
			public const int progressBar = 2131493081;
			
			// aapt resource value: 0x7f0c01c8
			public const int progressTextView = 2131493320;
			
			// aapt resource value: 0x7f0c0009
			public const int progress_circular = 2131492873;
			
			// aapt resource value: 0x7f0c000a
			public const int progress_horizontal = 2131492874;
			
			// aapt resource value: 0x7f0c0074
			public const int radio = 2131492980;
			
			// aapt resource value: 0x7f0c0193
			public const int recyclerView = 2131493267;
			
			// aapt resource value: 0x7f0c0140
			public const int recyclerView_categories = 2131493184;
			
			// aapt resource value: 0x7f0c0195
			public const int relativeLayout1 = 2131493269;
			
			// aapt resource value: 0x7f0c0020
			public const int right = 2131492896;
			
			// aapt resource value: 0x7f0c016e
			public const int right_icon = 2131493230;
			
			// aapt resource value: 0x7f0c016a
			public const int right_side = 2131493226;
			
			// aapt resource value: 0x7f0c0116
			public const int save_button = 2131493142;
			
			// aapt resource value: 0x7f0c0030
			public const int screen = 2131492912;
			
			// aapt resource value: 0x7f0c0016
			public const int scroll = 2131492886;
			
			// aapt resource value: 0x7f0c006a
			public const int scrollIndicatorDown = 2131492970;
			
			// aapt resource value: 0x7f0c0066
			public const int scrollIndicatorUp = 2131492966;
			
			// aapt resource value: 0x7f0c0067
			public const int scrollView = 2131492967;
			
			// aapt resource value: 0x7f0c002e
			public const int scrollable = 2131492910;
			
			// aapt resource value: 0x7f0c007f
			public const int search_badge = 2131492991;
			
			// aapt resource value: 0x7f0c007e
			public const int search_bar = 2131492990;
			
			// aapt resource value: 0x7f0c0080
			public const int search_button = 2131492992;
			
			// aapt resource value: 0x7f0c01cb
			public const int search_by_name_checkBox = 2131493323;
			
			// aapt resource value: 0x7f0c01cc
			public const int search_by_name_layout = 2131493324;
			
			// aapt resource value: 0x7f0c01cf
			public const int search_by_tax_code_checkBox = 2131493327;
			
			// aapt resource value: 0x7f0c01d0
			public const int search_by_tax_code_layout = 2131493328;
			
			// aapt resource value: 0x7f0c0085
			public const int search_close_btn = 2131492997;
			
			// aapt resource value: 0x7f0c013d
			public const int search_dates_layout = 2131493181;
			
			// aapt resource value: 0x7f0c0081
			public const int search_edit_frame = 2131492993;
			
			// aapt resource value: 0x7f0c0087
			public const int search_go_btn = 2131492999;
			
			// aapt resource value: 0x7f0c0082
			public const int search_mag_icon = 2131492994;
			
			// aapt resource value: 0x7f0c0083
			public const int search_plate = 2131492995;
			
			// aapt resource value: 0x7f0c0084
			public const int search_src_text = 2131492996;
			
			// aapt resource value: 0x7f0c0088
			public const int search_voice_btn = 2131493000;
			
			// aapt resource value: 0x7f0c0089
			public const int select_dialog_listview = 2131493001;
			
			// aapt resource value: 0x7f0c0159
			public const int self_made_measurement_icon = 2131493209;
			
			// aapt resource value: 0x7f0c0073
			public const int shortcut = 2131492979;
			
			// aapt resource value: 0x7f0c0038
			public const int showCustom = 2131492920;
			
			// aapt resource value: 0x7f0c0039
			public const int showHome = 2131492921;
			
			// aapt resource value: 0x7f0c003a
			public const int showTitle = 2131492922;
			
			// aapt resource value: 0x7f0c009d
			public const int silence_mode_check_box = 2131493021;
			
			// aapt resource value: 0x7f0c00ca
			public const int smallLabel = 2131493066;
			
			// aapt resource value: 0x7f0c00d1
			public const int snackbar_action = 2131493073;
			
			// aapt resource value: 0x7f0c00d0
			public const int snackbar_text = 2131493072;
			
			// aapt resource value: 0x7f0c0017
			public const int snap = 2131492887;
			
			// aapt resource value: 0x7f0c0063
			public const int spacer = 2131492963;
			
			// aapt resource value: 0x7f0c000b
			public const int split_action_bar = 2131492875;
			
			// aapt resource value: 0x7f0c0031
			public const int src_atop = 2131492913;
			
			// aapt resource value: 0x7f0c0032
			public const int src_in = 2131492914;
			
			// aapt resource value: 0x7f0c0033
			public const int src_over = 2131492915;
			
			// aapt resource value: 0x7f0c0021
			public const int start = 2131492897;
			
			// aapt resource value: 0x7f0c00b8
			public const int startMeasurement_bluetooth = 2131493048;
			
			// aapt resource value: 0x7f0c00b9
			public const int startMeasurement_bluetooth_progress = 2131493049;
			
			// aapt resource value: 0x7f0c00c1
			public const int startMeasurement_center = 2131493057;
			
			// aapt resource value: 0x7f0c00be
			public const int startMeasurement_date = 2131493054;
			
			// aapt resource value: 0x7f0c00b5
			public const int startMeasurement_icon_big = 2131493045;
			
			// aapt resource value: 0x7f0c00bc
			public const int startMeasurement_icon_small = 2131493052;
			
			// aapt resource value: 0x7f0c00b3
			public const int startMeasurement_layout = 2131493043;
			
			// aapt resource value: 0x7f0c00b4
			public const int startMeasurement_layout_bluetooth = 2131493044;
			
			// aapt resource value: 0x7f0c00bb
			public const int startMeasurement_layout_header = 2131493051;
			
			// aapt resource value: 0x7f0c00ba
			public const int startMeasurement_layout_measurement = 2131493050;
			
			// aapt resource value: 0x7f0c00bf
			public const int startMeasurement_layout_progress = 2131493055;
			
			// aapt resource value: 0x7f0c00bd
			public const int startMeasurement_measurementCategory = 2131493053;
			
			// aapt resource value: 0x7f0c00b6
			public const int startMeasurement_measurementCategory_bluetooth = 2131493046;
			
			// aapt resource value: 0x7f0c00b7
			public const int startMeasurement_progress_bluetooth = 2131493047;
			
			// aapt resource value: 0x7f0c00c0
			public const int startMeasurement_progress_measurement = 2131493056;
			
			// aapt resource value: 0x7f0c00c5
			public const int startMeasurement_recyclerView = 2131493061;
			
			// aapt resource value: 0x7f0c00c4
			public const int startMeasurement_save = 2131493060;
			
			// aapt resource value: 0x7f0c00c2
			public const int startMeasurement_value_1 = 2131493058;
			
			// aapt resource value: 0x7f0c00c3
			public const int startMeasurement_value_2 = 2131493059;
			
			// aapt resource value: 0x7f0c008c
			public const int start_button = 2131493004;
			
			// aapt resource value: 0x7f0c00e9
			public const int start_new_ecg = 2131493097;
			
			// aapt resource value: 0x7f0c00dc
			public const int start_record_button = 2131493084;
			
			// aapt resource value: 0x7f0c0165
			public const int status_bar_latest_event_content = 2131493221;
			
			// aapt resource value: 0x7f0c0109
			public const int stop_button = 2131493129;
			
			// aapt resource value: 0x7f0c00dd
			public const int stop_record_button = 2131493085;
			
			// aapt resource value: 0x7f0c0075
			public const int submenuarrow = 2131492981;
			
			// aapt resource value: 0x7f0c0086
			public const int submit_area = 2131492998;
			
			// aapt resource value: 0x7f0c0035
			public const int tabMode = 2131492917;
			
			// aapt resource value: 0x7f0c00f3
			public const int tab_dots = 2131493107;
			
			// aapt resource value: 0x7f0c010a
			public const int tablelayout = 2131493130;
			
			// aapt resource value: 0x7f0c000f
			public const int tag_transition_group = 2131492879;
			
			// aapt resource value: 0x7f0c0010
			public const int text = 2131492880;
			
			// aapt resource value: 0x7f0c0011
			public const int text2 = 2131492881;
			
			// aapt resource value: 0x7f0c0069
			public const int textSpacerNoButtons = 2131492969;
			
			// aapt resource value: 0x7f0c0068
			public const int textSpacerNoTitle = 2131492968;
			
			// aapt resource value: 0x7f0c00d8
			public const int textView = 2131493080;
			
			// aapt resource value: 0x7f0c01d3
			public const int textView1 = 2131493331;
			
			// aapt resource value: 0x7f0c00d7
			public const int text_input_password_toggle = 2131493079;
			
			// aapt resource value: 0x7f0c0000
			public const int textinput_counter = 2131492864;
			
			// aapt resource value: 0x7f0c0001
			public const int textinput_error = 2131492865;
			
			// aapt resource value: 0x7f0c016b
			public const int time = 2131493227;
			
			// aapt resource value: 0x7f0c0012
			public const int title = 2131492882;
			
			// aapt resource value: 0x7f0c0070
			public const int titleDividerNoCustom = 2131492976;
			
			// aapt resource value: 0x7f0c006e
			public const int title_template = 2131492974;
			
			// aapt resource value: 0x7f0c013f
			public const int to_date_editText = 2131493183;
			
			// aapt resource value: 0x7f0c008a
			public const int toolbar = 2131493002;
			
			// aapt resource value: 0x7f0c01d4
			public const int toolbar_icon = 2131493332;
			
			// aapt resource value: 0x7f0c01d5
			public const int toolbar_title = 2131493333;
			
			// aapt resource value: 0x7f0c0022
			public const int top = 2131492898;
			
			// aapt resource value: 0x7f0c006d
			public const int topPanel = 2131492973;
			
			// aapt resource value: 0x7f0c00ce
			public const int touch_outside = 2131493070;
			
			// aapt resource value: 0x7f0c003d
			public const int uniform = 2131492925;
			
			// aapt resource value: 0x7f0c000c
			public const int up = 2131492876;
			
			// aapt resource value: 0x7f0c003b
			public const int useLogo = 2131492923;
			
			// aapt resource value: 0x7f0c0100
			public const int viewPager = 2131493120;
			
			// aapt resource value: 0x7f0c0002
			public const int view_offset_helper = 2131492866;
			
			// aapt resource value: 0x7f0c01d7
			public const int visible = 2131493335;
			
			// aapt resource value: 0x7f0c004b
			public const int withText = 2131492939;
			
			// aapt resource value: 0x7f0c003e
			public const int wrap_content = 2131492926;
			
			// aapt resource value: 0x7f0c00e6
			public const int zoom_in = 2131493094;
			
			// aapt resource value: 0x7f0c00e5
			public const int zoom_out = 2131493093;
			
			// aapt resource value: 0x7f0c00e7
			public const int zoom_percentage_textview = 2131493095;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public class Integer {
			
			// aapt resource value: 0x7f0b0005
			public const int abc_config_activityDefaultDur = 2131427333;
			
			// aapt resource value: 0x7f0b0006
			public const int abc_config_activityShortDur = 2131427334;
			
			// aapt resource value: 0x7f0b0001
			public const int app_bar_elevation_anim_duration = 2131427329;
			
			// aapt resource value: 0x7f0b0002
			public const int bottom_sheet_slide_duration = 2131427330;
			
			// aapt resource value: 0x7f0b0007
			public const int cancel_button_image_alpha = 2131427335;
			
			// aapt resource value: 0x7f0b0008
			public const int config_tooltipAnimTime = 2131427336;
			
			// aapt resource value: 0x7f0b0000
			public const int design_snackbar_text_max_lines = 2131427328;
			
			// aapt resource value: 0x7f0b0003
			public const int hide_password_duration = 2131427331;
			
			// aapt resource value: 0x7f0b000a
			public const int measurement_categories_columns = 2131427338;
			
			// aapt resource value: 0x7f0b000d
			public const int patient_check_in_address_limit = 2131427341;
			
			// aapt resource value: 0x7f0b000f
			public const int patient_check_in_email_limit = 2131427343;
			
			// aapt resource value: 0x7f0b000b
			public const int patient_check_in_first_name_limit = 2131427339;
			
			// aapt resource value: 0x7f0b000c
			public const int patient_check_in_last_name_limit = 2131427340;
			
			// aapt resource value: 0x7f0b000e
			public const int patient_check_in_phone_limit = 2131427342;
			
			// aapt resource value: 0x7f0b0010
			public const int patient_check_username_limit = 2131427344;
			
			// aapt resource value: 0x7f0b0011
			public const int patient_tax_code_limit = 2131427345;
			
			// aapt resource value: 0x7f0b0004
			public const int show_password_duration = 2131427332;
			
			// aapt resource value: 0x7f0b0009
			public const int status_bar_notification_info_maxnum = 2131427337;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public class Layout {
			
			// aapt resource value: 0x7f030000
			public const int _MeasurementCategoryFragment = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int abc_action_bar_title_item = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int abc_action_bar_up_container = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int abc_action_menu_item_layout = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int abc_action_menu_layout = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int abc_action_mode_bar = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int abc_action_mode_close_item_material = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int abc_activity_chooser_view = 2130903047;
			
			// aapt resource value: 0x7f030008
			public const int abc_activity_chooser_view_list_item = 2130903048;
			
			// aapt resource value: 0x7f030009
			public const int abc_alert_dialog_button_bar_material = 2130903049;
			
			// aapt resource value: 0x7f03000a
			public const int abc_alert_dialog_material = 2130903050;
			
			// aapt resource value: 0x7f03000b
			public const int abc_alert_dialog_title_material = 2130903051;
			
			// aapt resource value: 0x7f03000c
			public const int abc_dialog_title_material = 2130903052;
			
			// aapt resource value: 0x7f03000d
			public const int abc_expanded_menu_layout = 2130903053;
			
			// aapt resource value: 0x7f03000e
			public const int abc_list_menu_item_checkbox = 2130903054;
			
			// aapt resource value: 0x7f03000f
			public const int abc_list_menu_item_icon = 2130903055;
			
			// aapt resource value: 0x7f030010
			public const int abc_list_menu_item_layout = 2130903056;
			
			// aapt resource value: 0x7f030011
			public const int abc_list_menu_item_radio = 2130903057;
			
			// aapt resource value: 0x7f030012
			public const int abc_popup_menu_header_item_layout = 2130903058;
			
			// aapt resource value: 0x7f030013
			public const int abc_popup_menu_item_layout = 2130903059;
			
			// aapt resource value: 0x7f030014
			public const int abc_screen_content_include = 2130903060;
			
			// aapt resource value: 0x7f030015
			public const int abc_screen_simple = 2130903061;
			
			// aapt resource value: 0x7f030016
			public const int abc_screen_simple_overlay_action_mode = 2130903062;
			
			// aapt resource value: 0x7f030017
			public const int abc_screen_toolbar = 2130903063;
			
			// aapt resource value: 0x7f030018
			public const int abc_search_dropdown_item_icons_2line = 2130903064;
			
			// aapt resource value: 0x7f030019
			public const int abc_search_view = 2130903065;
			
			// aapt resource value: 0x7f03001a
			public const int abc_select_dialog_material = 2130903066;
			
			// aapt resource value: 0x7f03001b
			public const int AbpmLanvaRenDownloadActivity = 2130903067;
			
			// aapt resource value: 0x7f03001c
			public const int AbpmLanvaRenInitializeActivity = 2130903068;
			
			// aapt resource value: 0x7f03001d
			public const int AbpmBorsamDownloadActivity = 2130903069;
			
			// aapt resource value: 0x7f03001e
			public const int AbpmBorsamInitializeActivity = 2130903070;
			
			// aapt resource value: 0x7f03001f
			public const int AbpmHomeActivity = 2130903071;
			
			// aapt resource value: 0x7f030020
			public const int BluetoothMeasurementActivity = 2130903072;
			
			// aapt resource value: 0x7f030021
			public const int CheckableMeasurementCategoryView = 2130903073;
			
			// aapt resource value: 0x7f030022
			public const int Configuration = 2130903074;
			
			// aapt resource value: 0x7f030023
			public const int design_bottom_navigation_item = 2130903075;
			
			// aapt resource value: 0x7f030024
			public const int design_bottom_sheet_dialog = 2130903076;
			
			// aapt resource value: 0x7f030025
			public const int design_layout_snackbar = 2130903077;
			
			// aapt resource value: 0x7f030026
			public const int design_layout_snackbar_include = 2130903078;
			
			// aapt resource value: 0x7f030027
			public const int design_layout_tab_icon = 2130903079;
			
			// aapt resource value: 0x7f030028
			public const int design_layout_tab_text = 2130903080;
			
			// aapt resource value: 0x7f030029
			public const int design_menu_item_action_area = 2130903081;
			
			// aapt resource value: 0x7f03002a
			public const int design_navigation_item = 2130903082;
			
			// aapt resource value: 0x7f03002b
			public const int design_navigation_item_header = 2130903083;
			
			// aapt resource value: 0x7f03002c
			public const int design_navigation_item_separator = 2130903084;
			
			// aapt resource value: 0x7f03002d
			public const int design_navigation_item_subheader = 2130903085;
			
			// aapt resource value: 0x7f03002e
			public const int design_navigation_menu = 2130903086;
			
			// aapt resource value: 0x7f03002f
			public const int design_navigation_menu_item = 2130903087;
			
			// aapt resource value: 0x7f030030
			public const int design_text_input_password_icon = 2130903088;
			
			// aapt resource value: 0x7f030031
			public const int DownloadMedicalReportActivity = 2130903089;
			
			// aapt resource value: 0x7f030032
			public const int EcgBaseActivity = 2130903090;
			
			// aapt resource value: 0x7f030033
			public const int EcgHomeActivity = 2130903091;
			
			// aapt resource value: 0x7f030034
			public const int EcgInstructionsActivity = 2130903092;
			
			// aapt resource value: 0x7f030035
			public const int EcgInstructionsFragment = 2130903093;
			
			// aapt resource value: 0x7f030036
			public const int EcgMainActivity = 2130903094;
			
			// aapt resource value: 0x7f030037
			public const int ECGMeasurementFragment = 2130903095;
			
			// aapt resource value: 0x7f030038
			public const int ECGMeasurementsFragment = 2130903096;
			
			// aapt resource value: 0x7f030039
			public const int EcgProgressLayout = 2130903097;
			
			// aapt resource value: 0x7f03003a
			public const int EcgSettingsPopupWindow = 2130903098;
			
			// aapt resource value: 0x7f03003b
			public const int EcgViewerFragment = 2130903099;
			
			// aapt resource value: 0x7f03003c
			public const int HomeActivity = 2130903100;
			
			// aapt resource value: 0x7f03003d
			public const int HomeFragment = 2130903101;
			
			// aapt resource value: 0x7f03003e
			public const int InformationActivity = 2130903102;
			
			// aapt resource value: 0x7f03003f
			public const int LoginActivity = 2130903103;
			
			// aapt resource value: 0x7f030040
			public const int MainActivity = 2130903104;
			
			// aapt resource value: 0x7f030041
			public const int ManualMeasurementActivity = 2130903105;
			
			// aapt resource value: 0x7f030042
			public const int MeasurementCategoriesFragment = 2130903106;
			
			// aapt resource value: 0x7f030043
			public const int MeasurementCategoryFragment = 2130903107;
			
			// aapt resource value: 0x7f030044
			public const int MeasurementCategoryView = 2130903108;
			
			// aapt resource value: 0x7f030045
			public const int MeasurementsFragment = 2130903109;
			
			// aapt resource value: 0x7f030046
			public const int MeasurementSubview = 2130903110;
			
			// aapt resource value: 0x7f030047
			public const int MeasurementValueEditView = 2130903111;
			
			// aapt resource value: 0x7f030048
			public const int MeasurementValueView = 2130903112;
			
			// aapt resource value: 0x7f030049
			public const int MeasurementView = 2130903113;
			
			// aapt resource value: 0x7f03004a
			public const int NavHeader = 2130903114;
			
			// aapt resource value: 0x7f03004b
			public const int notification_action = 2130903115;
			
			// aapt resource value: 0x7f03004c
			public const int notification_action_tombstone = 2130903116;
			
			// aapt resource value: 0x7f03004d
			public const int notification_media_action = 2130903117;
			
			// aapt resource value: 0x7f03004e
			public const int notification_media_cancel_action = 2130903118;
			
			// aapt resource value: 0x7f03004f
			public const int notification_template_big_media = 2130903119;
			
			// aapt resource value: 0x7f030050
			public const int notification_template_big_media_custom = 2130903120;
			
			// aapt resource value: 0x7f030051
			public const int notification_template_big_media_narrow = 2130903121;
			
			// aapt resource value: 0x7f030052
			public const int notification_template_big_media_narrow_custom = 2130903122;
			
			// aapt resource value: 0x7f030053
			public const int notification_template_custom_big = 2130903123;
			
			// aapt resource value: 0x7f030054
			public const int notification_template_icon_group = 2130903124;
			
			// aapt resource value: 0x7f030055
			public const int notification_template_lines_media = 2130903125;
			
			// aapt resource value: 0x7f030056
			public const int notification_template_media = 2130903126;
			
			// aapt resource value: 0x7f030057
			public const int notification_template_media_custom = 2130903127;
			
			// aapt resource value: 0x7f030058
			public const int notification_template_part_chronometer = 2130903128;
			
			// aapt resource value: 0x7f030059
			public const int notification_template_part_time = 2130903129;
			
			// aapt resource value: 0x7f03005a
			public const int PatientHomeFragment = 2130903130;
			
			// aapt resource value: 0x7f03005b
			public const int PatientProfileActivity = 2130903131;
			
			// aapt resource value: 0x7f03005c
			public const int PatientProfileBaseActivity = 2130903132;
			
			// aapt resource value: 0x7f03005d
			public const int PatientSelectionActivity = 2130903133;
			
			// aapt resource value: 0x7f03005e
			public const int PatientView = 2130903134;
			
			// aapt resource value: 0x7f03005f
			public const int PreferencesActivity = 2130903135;
			
			// aapt resource value: 0x7f030060
			public const int ProfileActivity = 2130903136;
			
			// aapt resource value: 0x7f030061
			public const int ProgressBar = 2130903137;
			
			// aapt resource value: 0x7f030062
			public const int SearchPatientFragment = 2130903138;
			
			// aapt resource value: 0x7f030063
			public const int select_dialog_item_material = 2130903139;
			
			// aapt resource value: 0x7f030064
			public const int select_dialog_multichoice_material = 2130903140;
			
			// aapt resource value: 0x7f030065
			public const int select_dialog_singlechoice_material = 2130903141;
			
			// aapt resource value: 0x7f030066
			public const int SettingsFragment = 2130903142;
			
			// aapt resource value: 0x7f030067
			public const int support_simple_spinner_dropdown_item = 2130903143;
			
			// aapt resource value: 0x7f030068
			public const int Toolbar = 2130903144;
			
			// aapt resource value: 0x7f030069
			public const int tooltip = 2130903145;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public class Menu {
			
			// aapt resource value: 0x7f0e0000
			public const int EcgHomeMenu = 2131623936;
			
			// aapt resource value: 0x7f0e0001
			public const int EcgMeasurementMenu = 2131623937;
			
			// aapt resource value: 0x7f0e0002
			public const int HomeNavMenu = 2131623938;
			
			// aapt resource value: 0x7f0e0003
			public const int MeasurementCategoryMenu = 2131623939;
			
			// aapt resource value: 0x7f0e0004
			public const int NavMenu = 2131623940;
			
			// aapt resource value: 0x7f0e0005
			public const int PatientHomeMenu = 2131623941;
			
			static Menu() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
	}
}
#pragma warning restore 1591
