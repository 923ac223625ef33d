#pragma warning disable 1591

namespace Diarium {
	public partial class Resource {

		public partial class Attribute {
			
			// aapt resource value: 0x7f040000
			public const int colorOnPrimaryContainer = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int colorOnSecondaryContainer = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int colorPrimary = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int colorPrimaryContainer = 2130968579;
			
			// aapt resource value: 0x7f040004
			public const int colorTertiary = 2130968580;
			
			// aapt resource value: 0x7f040005
			public const int startIconTint = 2130968581;
			
			static Attribute() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Attribute() {
			}
		}

		public partial class Boolean {
			
			// aapt resource value: 0x7f050000
			public const int abc_action_bar_embed_tabs = 2131034112;
			
			// aapt resource value: 0x7f050001
			public const int abc_config_actionMenuItemAllCaps = 2131034113;
			
			// aapt resource value: 0x7f050002
			public const int config_materialPreferenceIconSpaceReserved = 2131034114;
			
			// aapt resource value: 0x7f050003
			public const int mtrl_btn_textappearance_all_caps = 2131034115;
			
			static Boolean() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Boolean() {
			}
		}
		
		public partial class Array {
			
			// aapt resource value: 0x7f030000
			public const int pref_autoSync_entries = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int pref_autoSync_values = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int pref_login_method_entries = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int pref_login_method_values = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int pref_sync_mode_entries = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int pref_sync_mode_values = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int pref_theme_entries = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int pref_theme_values = 2130903047;
			
			// aapt resource value: 0x7f030008
			public const int pref_toastFrequency_entries = 2130903048;
			
			// aapt resource value: 0x7f030009
			public const int pref_toastFrequency_values = 2130903049;
			
			// aapt resource value: 0x7f03000a
			public const int weatherUnits_entries = 2130903050;
			
			// aapt resource value: 0x7f03000b
			public const int weatherUnits_values = 2130903051;
			
			static Array() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Array() {
			}
		}

		public partial class Drawable {
			
			// aapt resource value: 0x7f080000
			public const int about_120 = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int account_120 = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int addTagIcon = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int calendar = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int calendar_day_background = 2131230724;
			
			// aapt resource value: 0x7f080005
			public const int calendar_filter = 2131230725;
			
			// aapt resource value: 0x7f080006
			public const int diarium = 2131230726;
			
			// aapt resource value: 0x7f080007
			public const int dotys = 2131230727;
			
			// aapt resource value: 0x7f080008
			public const int drive_120 = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int entry_pin = 2131230729;
			
			// aapt resource value: 0x7f08000a
			public const int facebook = 2131230730;
			
			// aapt resource value: 0x7f08000b
			public const int file = 2131230731;
			
			// aapt resource value: 0x7f08000c
			public const int fitbit = 2131230732;
			
			// aapt resource value: 0x7f08000d
			public const int github = 2131230733;
			
			// aapt resource value: 0x7f08000e
			public const int googleFit = 2131230734;
			
			// aapt resource value: 0x7f08000f
			public const int highlight_off = 2131230735;
			
			// aapt resource value: 0x7f080010
			public const int ic_cancel = 2131230736;
			
			// aapt resource value: 0x7f080011
			public const int ic_circle = 2131230737;
			
			// aapt resource value: 0x7f080012
			public const int ic_dotted_list = 2131230738;
			
			// aapt resource value: 0x7f080013
			public const int ic_marker = 2131230739;
			
			// aapt resource value: 0x7f080014
			public const int ic_menu_diary = 2131230740;
			
			// aapt resource value: 0x7f080015
			public const int ic_menu_on_this_day = 2131230741;
			
			// aapt resource value: 0x7f080016
			public const int ic_nearby_marker = 2131230742;
			
			// aapt resource value: 0x7f080017
			public const int ic_notification = 2131230743;
			
			// aapt resource value: 0x7f080018
			public const int ic_notification_date = 2131230744;
			
			// aapt resource value: 0x7f080019
			public const int ic_numbered_list = 2131230745;
			
			// aapt resource value: 0x7f08001a
			public const int ic_pause = 2131230746;
			
			// aapt resource value: 0x7f08001b
			public const int ic_play = 2131230747;
			
			// aapt resource value: 0x7f08001c
			public const int ic_star_accent = 2131230748;
			
			// aapt resource value: 0x7f08001d
			public const int ic_star_grey = 2131230749;
			
			// aapt resource value: 0x7f08001e
			public const int ic_sync = 2131230750;
			
			// aapt resource value: 0x7f08001f
			public const int ic_sync_synced = 2131230751;
			
			// aapt resource value: 0x7f080020
			public const int ic_sync_unsynced = 2131230752;
			
			// aapt resource value: 0x7f080021
			public const int icon_new_small = 2131230753;
			
			// aapt resource value: 0x7f080022
			public const int icon_small = 2131230754;
			
			// aapt resource value: 0x7f080023
			public const int icon_small_conflict = 2131230755;
			
			// aapt resource value: 0x7f080024
			public const int icon_white_add = 2131230756;
			
			// aapt resource value: 0x7f080025
			public const int image_120 = 2131230757;
			
			// aapt resource value: 0x7f080026
			public const int insertEntryIcon6 = 2131230758;
			
			// aapt resource value: 0x7f080027
			public const int lock_120 = 2131230759;
			
			// aapt resource value: 0x7f080028
			public const int marker_48 = 2131230760;
			
			// aapt resource value: 0x7f080029
			public const int mic = 2131230761;
			
			// aapt resource value: 0x7f08002a
			public const int Moodgraph = 2131230762;
			
			// aapt resource value: 0x7f08002b
			public const int mr_audio = 2131230763;
			
			// aapt resource value: 0x7f08002c
			public const int mr_file = 2131230764;
			
			// aapt resource value: 0x7f08002d
			public const int music_120 = 2131230765;
			
			// aapt resource value: 0x7f08002e
			public const int onedrive = 2131230766;
			
			// aapt resource value: 0x7f08002f
			public const int outline_event = 2131230767;
			
			// aapt resource value: 0x7f080030
			public const int person = 2131230768;
			
			// aapt resource value: 0x7f080031
			public const int personFilled = 2131230769;
			
			// aapt resource value: 0x7f080032
			public const int relationships = 2131230770;
			
			// aapt resource value: 0x7f080033
			public const int round_add_24 = 2131230771;
			
			// aapt resource value: 0x7f080034
			public const int round_star_24 = 2131230772;
			
			// aapt resource value: 0x7f080035
			public const int round_star_border_24 = 2131230773;
			
			// aapt resource value: 0x7f080036
			public const int settings_120 = 2131230774;
			
			// aapt resource value: 0x7f080037
			public const int socials_instagram_sm = 2131230775;
			
			// aapt resource value: 0x7f080038
			public const int socials_strava_sm = 2131230776;
			
			// aapt resource value: 0x7f080039
			public const int socials_untappd_sm = 2131230777;
			
			// aapt resource value: 0x7f08003a
			public const int square_camera = 2131230778;
			
			// aapt resource value: 0x7f08003b
			public const int strava = 2131230779;
			
			// aapt resource value: 0x7f08003c
			public const int tag = 2131230780;
			
			// aapt resource value: 0x7f08003d
			public const int tag_new = 2131230781;
			
			// aapt resource value: 0x7f08003e
			public const int tagFilled = 2131230782;
			
			// aapt resource value: 0x7f08003f
			public const int tracker = 2131230783;
			
			// aapt resource value: 0x7f080040
			public const int twitter = 2131230784;
			
			// aapt resource value: 0x7f080041
			public const int untappd = 2131230785;
			
			// aapt resource value: 0x7f080042
			public const int weather_01 = 2131230786;
			
			// aapt resource value: 0x7f080043
			public const int weather_cloudy = 2131230787;
			
			// aapt resource value: 0x7f080044
			public const int weather_fog = 2131230788;
			
			// aapt resource value: 0x7f080045
			public const int weather_partlycloudy = 2131230789;
			
			// aapt resource value: 0x7f080046
			public const int weather_rain = 2131230790;
			
			// aapt resource value: 0x7f080047
			public const int weather_sleet = 2131230791;
			
			// aapt resource value: 0x7f080048
			public const int weather_snow = 2131230792;
			
			// aapt resource value: 0x7f080049
			public const int weather_wind = 2131230793;
			
			// aapt resource value: 0x7f08004a
			public const int workingHours = 2131230794;
			
			static Drawable() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Drawable() {
			}
		}

		public partial class Font {
			
			// aapt resource value: 0x7f090000
			public const int amarante = 2131296256;
			
			// aapt resource value: 0x7f090001
			public const int comicneue = 2131296257;
			
			// aapt resource value: 0x7f090002
			public const int comicneue_bold = 2131296258;
			
			// aapt resource value: 0x7f090003
			public const int comingsoon = 2131296259;
			
			// aapt resource value: 0x7f090004
			public const int courgette = 2131296260;
			
			// aapt resource value: 0x7f090005
			public const int dancingscript = 2131296261;
			
			// aapt resource value: 0x7f090006
			public const int delius = 2131296262;
			
			// aapt resource value: 0x7f090007
			public const int dosis = 2131296263;
			
			// aapt resource value: 0x7f090008
			public const int dosis_semibold = 2131296264;
			
			// aapt resource value: 0x7f090009
			public const int handlee = 2131296265;
			
			// aapt resource value: 0x7f09000a
			public const int lato_regular = 2131296266;
			
			// aapt resource value: 0x7f09000b
			public const int lobster = 2131296267;
			
			// aapt resource value: 0x7f09000c
			public const int lora = 2131296268;
			
			// aapt resource value: 0x7f09000d
			public const int merriweather = 2131296269;
			
			// aapt resource value: 0x7f09000e
			public const int montserrat = 2131296270;
			
			// aapt resource value: 0x7f09000f
			public const int montserrat_medium = 2131296271;
			
			// aapt resource value: 0x7f090010
			public const int opensans = 2131296272;
			
			// aapt resource value: 0x7f090011
			public const int opensans_semibold = 2131296273;
			
			// aapt resource value: 0x7f090012
			public const int oswald = 2131296274;
			
			// aapt resource value: 0x7f090013
			public const int oswald_medium = 2131296275;
			
			// aapt resource value: 0x7f090014
			public const int patrickhand = 2131296276;
			
			// aapt resource value: 0x7f090015
			public const int patrickhandsc = 2131296277;
			
			// aapt resource value: 0x7f090016
			public const int raleway = 2131296278;
			
			// aapt resource value: 0x7f090017
			public const int raleway_medium = 2131296279;
			
			// aapt resource value: 0x7f090018
			public const int roboto = 2131296280;
			
			// aapt resource value: 0x7f090019
			public const int roboto_medium = 2131296281;
			
			// aapt resource value: 0x7f09001a
			public const int robotoslab = 2131296282;
			
			// aapt resource value: 0x7f09001b
			public const int slabo13px = 2131296283;
			
			// aapt resource value: 0x7f09001c
			public const int tillana = 2131296284;
			
			// aapt resource value: 0x7f09001d
			public const int tillana_semibold = 2131296285;
			
			// aapt resource value: 0x7f09001e
			public const int ubuntu = 2131296286;
			
			// aapt resource value: 0x7f09001f
			public const int ubuntu_medium = 2131296287;
			
			// aapt resource value: 0x7f090020
			public const int walterturncoat = 2131296288;
			
			static Font() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Font() {
			}
		}

		public partial class Id {
			
			// aapt resource value: 0x7f0a0000
			public const int action_delete = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public const int add_rating_slider = 2131361793;
			
			// aapt resource value: 0x7f0a0002
			public const int add_tracker_suggestions = 2131361794;
			
			// aapt resource value: 0x7f0a0003
			public const int add_tracker_value = 2131361795;
			
			// aapt resource value: 0x7f0a0004
			public const int add_tracker_value_layout = 2131361796;
			
			// aapt resource value: 0x7f0a0005
			public const int addAudio = 2131361797;
			
			// aapt resource value: 0x7f0a0006
			public const int addAudioButton = 2131361798;
			
			// aapt resource value: 0x7f0a0007
			public const int addBtn = 2131361799;
			
			// aapt resource value: 0x7f0a0008
			public const int addLocationButton = 2131361800;
			
			// aapt resource value: 0x7f0a0009
			public const int AddMediaButton = 2131361801;
			
			// aapt resource value: 0x7f0a000a
			public const int addOtherButton = 2131361802;
			
			// aapt resource value: 0x7f0a000b
			public const int addPhoto = 2131361803;
			
			// aapt resource value: 0x7f0a000c
			public const int addRatingButton = 2131361804;
			
			// aapt resource value: 0x7f0a000d
			public const int addTagButton = 2131361805;
			
			// aapt resource value: 0x7f0a000e
			public const int addTagsList = 2131361806;
			
			// aapt resource value: 0x7f0a000f
			public const int addVideo = 2131361807;
			
			// aapt resource value: 0x7f0a0010
			public const int autoComplete = 2131361808;
			
			// aapt resource value: 0x7f0a0011
			public const int background = 2131361809;
			
			// aapt resource value: 0x7f0a0012
			public const int bold = 2131361810;
			
			// aapt resource value: 0x7f0a0013
			public const int btn1d = 2131361811;
			
			// aapt resource value: 0x7f0a0014
			public const int btn2d = 2131361812;
			
			// aapt resource value: 0x7f0a0015
			public const int btn3d = 2131361813;
			
			// aapt resource value: 0x7f0a0016
			public const int btn4d = 2131361814;
			
			// aapt resource value: 0x7f0a0017
			public const int btn5d = 2131361815;
			
			// aapt resource value: 0x7f0a0018
			public const int btn6d = 2131361816;
			
			// aapt resource value: 0x7f0a0019
			public const int btn7d = 2131361817;
			
			// aapt resource value: 0x7f0a001a
			public const int btnCustom = 2131361818;
			
			// aapt resource value: 0x7f0a001b
			public const int buy_app_btn = 2131361819;
			
			// aapt resource value: 0x7f0a001c
			public const int buy_license_btn = 2131361820;
			
			// aapt resource value: 0x7f0a001d
			public const int calendar_header_layout = 2131361821;
			
			// aapt resource value: 0x7f0a001e
			public const int calendar_list = 2131361822;
			
			// aapt resource value: 0x7f0a001f
			public const int changeThumbnail = 2131361823;
			
			// aapt resource value: 0x7f0a0020
			public const int choose_cloud_dropbox = 2131361824;
			
			// aapt resource value: 0x7f0a0021
			public const int choose_cloud_google_drive = 2131361825;
			
			// aapt resource value: 0x7f0a0022
			public const int choose_cloud_icloud = 2131361826;
			
			// aapt resource value: 0x7f0a0023
			public const int choose_cloud_onedrive = 2131361827;
			
			// aapt resource value: 0x7f0a0024
			public const int choose_cloud_webdav = 2131361828;
			
			// aapt resource value: 0x7f0a0025
			public const int color_amoled = 2131361829;
			
			// aapt resource value: 0x7f0a0026
			public const int color_default = 2131361830;
			
			// aapt resource value: 0x7f0a0027
			public const int color_grid = 2131361831;
			
			// aapt resource value: 0x7f0a0028
			public const int color_image = 2131361832;
			
			// aapt resource value: 0x7f0a0029
			public const int contact = 2131361833;
			
			// aapt resource value: 0x7f0a002a
			public const int container = 2131361834;
			
			// aapt resource value: 0x7f0a002b
			public const int dataTextView = 2131361835;
			
			// aapt resource value: 0x7f0a002c
			public const int date1 = 2131361836;
			
			// aapt resource value: 0x7f0a002d
			public const int date2 = 2131361837;
			
			// aapt resource value: 0x7f0a002e
			public const int datetime = 2131361838;
			
			// aapt resource value: 0x7f0a002f
			public const int dateWrapper = 2131361839;
			
			// aapt resource value: 0x7f0a0030
			public const int Day1 = 2131361840;
			
			// aapt resource value: 0x7f0a0031
			public const int Day2 = 2131361841;
			
			// aapt resource value: 0x7f0a0032
			public const int Day3 = 2131361842;
			
			// aapt resource value: 0x7f0a0033
			public const int Day4 = 2131361843;
			
			// aapt resource value: 0x7f0a0034
			public const int Day5 = 2131361844;
			
			// aapt resource value: 0x7f0a0035
			public const int Day6 = 2131361845;
			
			// aapt resource value: 0x7f0a0036
			public const int Day7 = 2131361846;
			
			// aapt resource value: 0x7f0a0037
			public const int day_one_btn = 2131361847;
			
			// aapt resource value: 0x7f0a0038
			public const int dayHeader = 2131361848;
			
			// aapt resource value: 0x7f0a0039
			public const int dayLabel1 = 2131361849;
			
			// aapt resource value: 0x7f0a003a
			public const int dayLabel2 = 2131361850;
			
			// aapt resource value: 0x7f0a003b
			public const int dayLabel3 = 2131361851;
			
			// aapt resource value: 0x7f0a003c
			public const int daylio_btn = 2131361852;
			
			// aapt resource value: 0x7f0a003d
			public const int DayText = 2131361853;
			
			// aapt resource value: 0x7f0a003e
			public const int defaultCheckbox = 2131361854;
			
			// aapt resource value: 0x7f0a003f
			public const int delete = 2131361855;
			
			// aapt resource value: 0x7f0a0040
			public const int detailsText = 2131361856;
			
			// aapt resource value: 0x7f0a0041
			public const int dialog_add_geotag_cb = 2131361857;
			
			// aapt resource value: 0x7f0a0042
			public const int dialog_add_rating_star1 = 2131361858;
			
			// aapt resource value: 0x7f0a0043
			public const int dialog_add_rating_star2 = 2131361859;
			
			// aapt resource value: 0x7f0a0044
			public const int dialog_add_rating_star3 = 2131361860;
			
			// aapt resource value: 0x7f0a0045
			public const int dialog_add_rating_star4 = 2131361861;
			
			// aapt resource value: 0x7f0a0046
			public const int dialog_add_rating_star5 = 2131361862;
			
			// aapt resource value: 0x7f0a0047
			public const int dialog_color_preview = 2131361863;
			
			// aapt resource value: 0x7f0a0048
			public const int dialog_color_seekbar = 2131361864;
			
			// aapt resource value: 0x7f0a0049
			public const int dialog_color_wheel = 2131361865;
			
			// aapt resource value: 0x7f0a004a
			public const int dialog_datetime_date_picker = 2131361866;
			
			// aapt resource value: 0x7f0a004b
			public const int dialog_datetime_time_picker = 2131361867;
			
			// aapt resource value: 0x7f0a004c
			public const int dialog_media_rename_new_name_et = 2131361868;
			
			// aapt resource value: 0x7f0a004d
			public const int dialog_onboarding_calendar_toggle = 2131361869;
			
			// aapt resource value: 0x7f0a004e
			public const int dialog_onboarding_camera_roll_toggle = 2131361870;
			
			// aapt resource value: 0x7f0a004f
			public const int dialog_onboarding_color_picker_et = 2131361871;
			
			// aapt resource value: 0x7f0a0050
			public const int dialog_onboarding_color_picker_til = 2131361872;
			
			// aapt resource value: 0x7f0a0051
			public const int dialog_onboarding_font_picker_et = 2131361873;
			
			// aapt resource value: 0x7f0a0052
			public const int dialog_onboarding_theme_picker_et = 2131361874;
			
			// aapt resource value: 0x7f0a0053
			public const int dialog_search_location_loc_cb = 2131361875;
			
			// aapt resource value: 0x7f0a0054
			public const int dialog_search_location_no_loc_cb = 2131361876;
			
			// aapt resource value: 0x7f0a0055
			public const int dialog_search_rating_0_cb = 2131361877;
			
			// aapt resource value: 0x7f0a0056
			public const int dialog_search_rating_1_cb = 2131361878;
			
			// aapt resource value: 0x7f0a0057
			public const int dialog_search_rating_2_cb = 2131361879;
			
			// aapt resource value: 0x7f0a0058
			public const int dialog_search_rating_3_cb = 2131361880;
			
			// aapt resource value: 0x7f0a0059
			public const int dialog_search_rating_4_cb = 2131361881;
			
			// aapt resource value: 0x7f0a005a
			public const int dialog_search_rating_5_cb = 2131361882;
			
			// aapt resource value: 0x7f0a005b
			public const int dialog_search_tags_and_cb = 2131361883;
			
			// aapt resource value: 0x7f0a005c
			public const int dialog_search_tags_lv = 2131361884;
			
			// aapt resource value: 0x7f0a005d
			public const int dialog_tag_value_tv = 2131361885;
			
			// aapt resource value: 0x7f0a005e
			public const int dialog_tag_value_type_et = 2131361886;
			
			// aapt resource value: 0x7f0a005f
			public const int dictate = 2131361887;
			
			// aapt resource value: 0x7f0a0060
			public const int displayRating1 = 2131361888;
			
			// aapt resource value: 0x7f0a0061
			public const int displayRating2 = 2131361889;
			
			// aapt resource value: 0x7f0a0062
			public const int displayRating3 = 2131361890;
			
			// aapt resource value: 0x7f0a0063
			public const int displayRating4 = 2131361891;
			
			// aapt resource value: 0x7f0a0064
			public const int displayRating5 = 2131361892;
			
			// aapt resource value: 0x7f0a0065
			public const int displayRatingButton = 2131361893;
			
			// aapt resource value: 0x7f0a0066
			public const int dottedlist = 2131361894;
			
			// aapt resource value: 0x7f0a0067
			public const int drawerlayout = 2131361895;
			
			// aapt resource value: 0x7f0a0068
			public const int duplicate = 2131361896;
			
			// aapt resource value: 0x7f0a0069
			public const int edit = 2131361897;
			
			// aapt resource value: 0x7f0a006a
			public const int edit_tag_color = 2131361898;
			
			// aapt resource value: 0x7f0a006b
			public const int edit_tag_color_wrapper = 2131361899;
			
			// aapt resource value: 0x7f0a006c
			public const int edit_tag_name = 2131361900;
			
			// aapt resource value: 0x7f0a006d
			public const int editor_container = 2131361901;
			
			// aapt resource value: 0x7f0a006e
			public const int eventMedia = 2131361902;
			
			// aapt resource value: 0x7f0a006f
			public const int eventMediaWrapper = 2131361903;
			
			// aapt resource value: 0x7f0a0070
			public const int eventsList = 2131361904;
			
			// aapt resource value: 0x7f0a0071
			public const int eventTagList = 2131361905;
			
			// aapt resource value: 0x7f0a0072
			public const int eventText = 2131361906;
			
			// aapt resource value: 0x7f0a0073
			public const int exportFab = 2131361907;
			
			// aapt resource value: 0x7f0a0074
			public const int exportSeparateFilesCheckBox = 2131361908;
			
			// aapt resource value: 0x7f0a0075
			public const int exportSeparateMediaFilesCheckBox = 2131361909;
			
			// aapt resource value: 0x7f0a0076
			public const int fab = 2131361910;
			
			// aapt resource value: 0x7f0a0077
			public const int filter = 2131361911;
			
			// aapt resource value: 0x7f0a0078
			public const int filterByTagsBox = 2131361912;
			
			// aapt resource value: 0x7f0a0079
			public const int five_minute_journal_btn = 2131361913;
			
			// aapt resource value: 0x7f0a007a
			public const int format_toolbar = 2131361914;
			
			// aapt resource value: 0x7f0a007b
			public const int formatTextView = 2131361915;
			
			// aapt resource value: 0x7f0a007c
			public const int grid_diary_btn = 2131361916;
			
			// aapt resource value: 0x7f0a007d
			public const int header = 2131361917;
			
			// aapt resource value: 0x7f0a007e
			public const int HeaderImage = 2131361918;
			
			// aapt resource value: 0x7f0a007f
			public const int heading = 2131361919;
			
			// aapt resource value: 0x7f0a0080
			public const int headingBox = 2131361920;
			
			// aapt resource value: 0x7f0a0081
			public const int image = 2131361921;
			
			// aapt resource value: 0x7f0a0082
			public const int imageView = 2131361922;
			
			// aapt resource value: 0x7f0a0083
			public const int input = 2131361923;
			
			// aapt resource value: 0x7f0a0084
			public const int insertTime = 2131361924;
			
			// aapt resource value: 0x7f0a0085
			public const int italic = 2131361925;
			
			// aapt resource value: 0x7f0a0086
			public const int LayoutDiaryEntry = 2131361926;
			
			// aapt resource value: 0x7f0a0087
			public const int license_field = 2131361927;
			
			// aapt resource value: 0x7f0a0088
			public const int licenseKeyText = 2131361928;
			
			// aapt resource value: 0x7f0a0089
			public const int link = 2131361929;
			
			// aapt resource value: 0x7f0a008a
			public const int linkAnchor = 2131361930;
			
			// aapt resource value: 0x7f0a008b
			public const int linkUrl = 2131361931;
			
			// aapt resource value: 0x7f0a008c
			public const int list = 2131361932;
			
			// aapt resource value: 0x7f0a008d
			public const int list_item_tag_filterable_cb = 2131361933;
			
			// aapt resource value: 0x7f0a008e
			public const int loadingPanel = 2131361934;
			
			// aapt resource value: 0x7f0a008f
			public const int location = 2131361935;
			
			// aapt resource value: 0x7f0a0090
			public const int locationText = 2131361936;
			
			// aapt resource value: 0x7f0a0091
			public const int map = 2131361937;
			
			// aapt resource value: 0x7f0a0092
			public const int mapOverlay = 2131361938;
			
			// aapt resource value: 0x7f0a0093
			public const int mediaList = 2131361939;
			
			// aapt resource value: 0x7f0a0094
			public const int menu_calendar_date_picker = 2131361940;
			
			// aapt resource value: 0x7f0a0095
			public const int menu_new_entry = 2131361941;
			
			// aapt resource value: 0x7f0a0096
			public const int menu_search = 2131361942;
			
			// aapt resource value: 0x7f0a0097
			public const int menu_search_show_filter = 2131361943;
			
			// aapt resource value: 0x7f0a0098
			public const int menu_sync = 2131361944;
			
			// aapt resource value: 0x7f0a0099
			public const int menu_tags_sort = 2131361945;
			
			// aapt resource value: 0x7f0a009a
			public const int menu_toggle_calendar = 2131361946;
			
			// aapt resource value: 0x7f0a009b
			public const int monthAdapter = 2131361947;
			
			// aapt resource value: 0x7f0a009c
			public const int monthCalendarWrapper = 2131361948;
			
			// aapt resource value: 0x7f0a009d
			public const int msg_3 = 2131361949;
			
			// aapt resource value: 0x7f0a009e
			public const int MultipleEntriesText = 2131361950;
			
			// aapt resource value: 0x7f0a009f
			public const int name = 2131361951;
			
			// aapt resource value: 0x7f0a00a0
			public const int nameBox = 2131361952;
			
			// aapt resource value: 0x7f0a00a1
			public const int nav_about = 2131361953;
			
			// aapt resource value: 0x7f0a00a2
			public const int nav_attachments = 2131361954;
			
			// aapt resource value: 0x7f0a00a3
			public const int nav_calendar = 2131361955;
			
			// aapt resource value: 0x7f0a00a4
			public const int nav_deshare = 2131361956;
			
			// aapt resource value: 0x7f0a00a5
			public const int nav_export = 2131361957;
			
			// aapt resource value: 0x7f0a00a6
			public const int nav_map = 2131361958;
			
			// aapt resource value: 0x7f0a00a7
			public const int nav_on_this_day = 2131361959;
			
			// aapt resource value: 0x7f0a00a8
			public const int nav_search = 2131361960;
			
			// aapt resource value: 0x7f0a00a9
			public const int nav_settings = 2131361961;
			
			// aapt resource value: 0x7f0a00aa
			public const int nav_tags = 2131361962;
			
			// aapt resource value: 0x7f0a00ab
			public const int nav_timeline = 2131361963;
			
			// aapt resource value: 0x7f0a00ac
			public const int nav_upgrade = 2131361964;
			
			// aapt resource value: 0x7f0a00ad
			public const int nav_view = 2131361965;
			
			// aapt resource value: 0x7f0a00ae
			public const int next = 2131361966;
			
			// aapt resource value: 0x7f0a00af
			public const int noEntries = 2131361967;
			
			// aapt resource value: 0x7f0a00b0
			public const int noEntriesHint = 2131361968;
			
			// aapt resource value: 0x7f0a00b1
			public const int nolist = 2131361969;
			
			// aapt resource value: 0x7f0a00b2
			public const int noResults = 2131361970;
			
			// aapt resource value: 0x7f0a00b3
			public const int noTagsInfo = 2131361971;
			
			// aapt resource value: 0x7f0a00b4
			public const int numberedlist = 2131361972;
			
			// aapt resource value: 0x7f0a00b5
			public const int occurrences = 2131361973;
			
			// aapt resource value: 0x7f0a00b6
			public const int onThisDay = 2131361974;
			
			// aapt resource value: 0x7f0a00b7
			public const int overlayMsg = 2131361975;
			
			// aapt resource value: 0x7f0a00b8
			public const int pager = 2131361976;
			
			// aapt resource value: 0x7f0a00b9
			public const int passwordBox1 = 2131361977;
			
			// aapt resource value: 0x7f0a00ba
			public const int passwordBox2 = 2131361978;
			
			// aapt resource value: 0x7f0a00bb
			public const int people = 2131361979;
			
			// aapt resource value: 0x7f0a00bc
			public const int PreviewImg = 2131361980;
			
			// aapt resource value: 0x7f0a00bd
			public const int previous = 2131361981;
			
			// aapt resource value: 0x7f0a00be
			public const int rangeLayout = 2131361982;
			
			// aapt resource value: 0x7f0a00bf
			public const int rangeTextView = 2131361983;
			
			// aapt resource value: 0x7f0a00c0
			public const int ratingButton = 2131361984;
			
			// aapt resource value: 0x7f0a00c1
			public const int record_audio_duration = 2131361985;
			
			// aapt resource value: 0x7f0a00c2
			public const int record_audio_pauseBtn = 2131361986;
			
			// aapt resource value: 0x7f0a00c3
			public const int record_audio_playBtn = 2131361987;
			
			// aapt resource value: 0x7f0a00c4
			public const int record_audio_progress = 2131361988;
			
			// aapt resource value: 0x7f0a00c5
			public const int record_audio_recordBtn = 2131361989;
			
			// aapt resource value: 0x7f0a00c6
			public const int record_audio_resetBtn = 2131361990;
			
			// aapt resource value: 0x7f0a00c7
			public const int record_audio_status = 2131361991;
			
			// aapt resource value: 0x7f0a00c8
			public const int record_audio_stopBtn = 2131361992;
			
			// aapt resource value: 0x7f0a00c9
			public const int recordAudio = 2131361993;
			
			// aapt resource value: 0x7f0a00ca
			public const int recordVideo = 2131361994;
			
			// aapt resource value: 0x7f0a00cb
			public const int recyclerView = 2131361995;
			
			// aapt resource value: 0x7f0a00cc
			public const int redo = 2131361996;
			
			// aapt resource value: 0x7f0a00cd
			public const int reflectly_btn = 2131361997;
			
			// aapt resource value: 0x7f0a00ce
			public const int reset_password = 2131361998;
			
			// aapt resource value: 0x7f0a00cf
			public const int resultList = 2131361999;
			
			// aapt resource value: 0x7f0a00d0
			public const int richTextView = 2131362000;
			
			// aapt resource value: 0x7f0a00d1
			public const int riverMap = 2131362001;
			
			// aapt resource value: 0x7f0a00d2
			public const int save = 2131362002;
			
			// aapt resource value: 0x7f0a00d3
			public const int save_btn = 2131362003;
			
			// aapt resource value: 0x7f0a00d4
			public const int save_to_device = 2131362004;
			
			// aapt resource value: 0x7f0a00d5
			public const int select_calendar_item_list_text = 2131362005;
			
			// aapt resource value: 0x7f0a00d6
			public const int select_calendar_list = 2131362006;
			
			// aapt resource value: 0x7f0a00d7
			public const int select_image = 2131362007;
			
			// aapt resource value: 0x7f0a00d8
			public const int select_template_item_ImageView = 2131362008;
			
			// aapt resource value: 0x7f0a00d9
			public const int share = 2131362009;
			
			// aapt resource value: 0x7f0a00da
			public const int sortBtn = 2131362010;
			
			// aapt resource value: 0x7f0a00db
			public const int sortFreq = 2131362011;
			
			// aapt resource value: 0x7f0a00dc
			public const int sourceIcon = 2131362012;
			
			// aapt resource value: 0x7f0a00dd
			public const int strikethrough = 2131362013;
			
			// aapt resource value: 0x7f0a00de
			public const int tab_layout = 2131362014;
			
			// aapt resource value: 0x7f0a00df
			public const int tabs = 2131362015;
			
			// aapt resource value: 0x7f0a00e0
			public const int tag = 2131362016;
			
			// aapt resource value: 0x7f0a00e1
			public const int tagList = 2131362017;
			
			// aapt resource value: 0x7f0a00e2
			public const int tagListView = 2131362018;
			
			// aapt resource value: 0x7f0a00e3
			public const int tags = 2131362019;
			
			// aapt resource value: 0x7f0a00e4
			public const int tagsBox = 2131362020;
			
			// aapt resource value: 0x7f0a00e5
			public const int tagValue = 2131362021;
			
			// aapt resource value: 0x7f0a00e6
			public const int takePhoto = 2131362022;
			
			// aapt resource value: 0x7f0a00e7
			public const int tapp_btn = 2131362023;
			
			// aapt resource value: 0x7f0a00e8
			public const int templates = 2131362024;
			
			// aapt resource value: 0x7f0a00e9
			public const int templates_list = 2131362025;
			
			// aapt resource value: 0x7f0a00ea
			public const int text1 = 2131362026;
			
			// aapt resource value: 0x7f0a00eb
			public const int textInput = 2131362027;
			
			// aapt resource value: 0x7f0a00ec
			public const int textview = 2131362028;
			
			// aapt resource value: 0x7f0a00ed
			public const int this_day_btn = 2131362029;
			
			// aapt resource value: 0x7f0a00ee
			public const int title = 2131362030;
			
			// aapt resource value: 0x7f0a00ef
			public const int toolbar = 2131362031;
			
			// aapt resource value: 0x7f0a00f0
			public const int tracker = 2131362032;
			
			// aapt resource value: 0x7f0a00f1
			public const int tvTrialRemaining = 2131362033;
			
			// aapt resource value: 0x7f0a00f2
			public const int type_device_pos = 2131362034;
			
			// aapt resource value: 0x7f0a00f3
			public const int type_satellite = 2131362035;
			
			// aapt resource value: 0x7f0a00f4
			public const int underline = 2131362036;
			
			// aapt resource value: 0x7f0a00f5
			public const int undo = 2131362037;
			
			// aapt resource value: 0x7f0a00f6
			public const int unlock = 2131362038;
			
			// aapt resource value: 0x7f0a00f7
			public const int videoCircle = 2131362039;
			
			// aapt resource value: 0x7f0a00f8
			public const int viewPager = 2131362040;
			
			// aapt resource value: 0x7f0a00f9
			public const int webdav_password = 2131362041;
			
			// aapt resource value: 0x7f0a00fa
			public const int webdav_server = 2131362042;
			
			// aapt resource value: 0x7f0a00fb
			public const int webdav_user = 2131362043;
			
			static Id() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Id() {
			}
		}

		public partial class Layout {
			
			// aapt resource value: 0x7f0d0000
			public const int activity_details = 2131558400;
			
			// aapt resource value: 0x7f0d0001
			public const int activity_login = 2131558401;
			
			// aapt resource value: 0x7f0d0002
			public const int activity_login_biometric = 2131558402;
			
			// aapt resource value: 0x7f0d0003
			public const int activity_media = 2131558403;
			
			// aapt resource value: 0x7f0d0004
			public const int activity_settings = 2131558404;
			
			// aapt resource value: 0x7f0d0005
			public const int add_geotag_dialog = 2131558405;
			
			// aapt resource value: 0x7f0d0006
			public const int add_tags = 2131558406;
			
			// aapt resource value: 0x7f0d0007
			public const int calendar_fragment = 2131558407;
			
			// aapt resource value: 0x7f0d0008
			public const int card_calendar = 2131558408;
			
			// aapt resource value: 0x7f0d0009
			public const int card_month = 2131558409;
			
			// aapt resource value: 0x7f0d000a
			public const int color_layout = 2131558410;
			
			// aapt resource value: 0x7f0d000b
			public const int color_palette = 2131558411;
			
			// aapt resource value: 0x7f0d000c
			public const int day_item = 2131558412;
			
			// aapt resource value: 0x7f0d000d
			public const int dialog_add_rating = 2131558413;
			
			// aapt resource value: 0x7f0d000e
			public const int dialog_add_tracker = 2131558414;
			
			// aapt resource value: 0x7f0d000f
			public const int dialog_choose_cloud = 2131558415;
			
			// aapt resource value: 0x7f0d0010
			public const int dialog_colorwheel = 2131558416;
			
			// aapt resource value: 0x7f0d0011
			public const int dialog_datetime = 2131558417;
			
			// aapt resource value: 0x7f0d0012
			public const int dialog_edit_tag = 2131558418;
			
			// aapt resource value: 0x7f0d0013
			public const int dialog_link = 2131558419;
			
			// aapt resource value: 0x7f0d0014
			public const int dialog_media_rename = 2131558420;
			
			// aapt resource value: 0x7f0d0015
			public const int dialog_migration = 2131558421;
			
			// aapt resource value: 0x7f0d0016
			public const int dialog_new_tag = 2131558422;
			
			// aapt resource value: 0x7f0d0017
			public const int dialog_onboarding = 2131558423;
			
			// aapt resource value: 0x7f0d0018
			public const int dialog_record_audio = 2131558424;
			
			// aapt resource value: 0x7f0d0019
			public const int dialog_search_filter = 2131558425;
			
			// aapt resource value: 0x7f0d001a
			public const int dropdown_item = 2131558426;
			
			// aapt resource value: 0x7f0d001b
			public const int event_item = 2131558427;
			
			// aapt resource value: 0x7f0d001c
			public const int fontspinner_item = 2131558428;
			
			// aapt resource value: 0x7f0d001d
			public const int fragment_export = 2131558429;
			
			// aapt resource value: 0x7f0d001e
			public const int fragment_fileaudio = 2131558430;
			
			// aapt resource value: 0x7f0d001f
			public const int fragment_map = 2131558431;
			
			// aapt resource value: 0x7f0d0020
			public const int fragment_search = 2131558432;
			
			// aapt resource value: 0x7f0d0021
			public const int gallery_list_item = 2131558433;
			
			// aapt resource value: 0x7f0d0022
			public const int gallery_list_item_simple = 2131558434;
			
			// aapt resource value: 0x7f0d0023
			public const int iap = 2131558435;
			
			// aapt resource value: 0x7f0d0024
			public const int item_col_event = 2131558436;
			
			// aapt resource value: 0x7f0d0025
			public const int item_col_file_audio = 2131558437;
			
			// aapt resource value: 0x7f0d0026
			public const int item_col_image = 2131558438;
			
			// aapt resource value: 0x7f0d0027
			public const int item_select_value = 2131558439;
			
			// aapt resource value: 0x7f0d0028
			public const int item_tag_task = 2131558440;
			
			// aapt resource value: 0x7f0d0029
			public const int item_tracker_select_tag = 2131558441;
			
			// aapt resource value: 0x7f0d002a
			public const int item_two_line = 2131558442;
			
			// aapt resource value: 0x7f0d002b
			public const int list = 2131558443;
			
			// aapt resource value: 0x7f0d002c
			public const int list_item_menu = 2131558444;
			
			// aapt resource value: 0x7f0d002d
			public const int list_item_tag_filterable = 2131558445;
			
			// aapt resource value: 0x7f0d002e
			public const int listview = 2131558446;
			
			// aapt resource value: 0x7f0d002f
			public const int location = 2131558447;
			
			// aapt resource value: 0x7f0d0030
			public const int main = 2131558448;
			
			// aapt resource value: 0x7f0d0031
			public const int month_item = 2131558449;
			
			// aapt resource value: 0x7f0d0032
			public const int nav_header = 2131558450;
			
			// aapt resource value: 0x7f0d0033
			public const int search = 2131558451;
			
			// aapt resource value: 0x7f0d0034
			public const int select_calendars_dialog = 2131558452;
			
			// aapt resource value: 0x7f0d0035
			public const int select_item_calendar = 2131558453;
			
			// aapt resource value: 0x7f0d0036
			public const int select_item_template = 2131558454;
			
			// aapt resource value: 0x7f0d0037
			public const int setpassword = 2131558455;
			
			// aapt resource value: 0x7f0d0038
			public const int share_target = 2131558456;
			
			// aapt resource value: 0x7f0d0039
			public const int simple_spinner_item = 2131558457;
			
			// aapt resource value: 0x7f0d003a
			public const int tag_overview = 2131558458;
			
			public const int tag_overview_item = 2131558468;
			
			// aapt resource value: 0x7f0d003b
			public const int tag_suggestion = 2131558459;
			
			// aapt resource value: 0x7f0d003c
			public const int template = 2131558460;
			
			// aapt resource value: 0x7f0d003d
			public const int templates_dialog = 2131558461;
			
			// aapt resource value: 0x7f0d003e
			public const int timeline = 2131558462;
			
			// aapt resource value: 0x7f0d003f
			public const int timeline_month_item = 2131558463;
			
			// aapt resource value: 0x7f0d0040
			public const int webdav_dialog = 2131558464;
			
			// aapt resource value: 0x7f0d0041
			public const int widget_content = 2131558465;
			
			// aapt resource value: 0x7f0d0042
			public const int widget_on_this_day = 2131558466;
			
			// aapt resource value: 0x7f0d0043
			public const int widget_on_this_day_nologin = 2131558467;
			
			static Layout() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Layout() {
			}
		}

		public partial class Menu {
			
			// aapt resource value: 0x7f0e0000
			public const int audio_context = 2131623936;
			
			// aapt resource value: 0x7f0e0001
			public const int context_delete_edit = 2131623937;
			
			// aapt resource value: 0x7f0e0002
			public const int context_tag = 2131623938;
			
			// aapt resource value: 0x7f0e0003
			public const int list_context_camera_roll = 2131623939;
			
			// aapt resource value: 0x7f0e0004
			public const int list_context_media = 2131623940;
			
			// aapt resource value: 0x7f0e0005
			public const int media_context = 2131623941;
			
			// aapt resource value: 0x7f0e0006
			public const int menu_camera_roll = 2131623942;
			
			// aapt resource value: 0x7f0e0007
			public const int menu_details = 2131623943;
			
			// aapt resource value: 0x7f0e0008
			public const int menu_list = 2131623944;
			
			// aapt resource value: 0x7f0e0009
			public const int menu_location = 2131623945;
			
			// aapt resource value: 0x7f0e000a
			public const int menu_media = 2131623946;
			
			// aapt resource value: 0x7f0e000b
			public const int menu_template = 2131623947;
			
			// aapt resource value: 0x7f0e000c
			public const int nav_menu = 2131623948;
			
			// aapt resource value: 0x7f0e000d
			public const int search = 2131623949;
			
			// aapt resource value: 0x7f0e000e
			public const int tag_context = 2131623950;
			
			// aapt resource value: 0x7f0e000f
			public const int tag_context_2 = 2131623951;
			
			// aapt resource value: 0x7f0e0010
			public const int tags = 2131623952;
			
			// aapt resource value: 0x7f0e0011
			public const int tags_sort = 2131623953;
			
			// aapt resource value: 0x7f0e0012
			public const int toolbar_calendar = 2131623954;
			
			// aapt resource value: 0x7f0e0013
			public const int universal_menu = 2131623955;
			
			static Menu() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Menu() {
			}
		}

		public partial class Raw {
			
			// aapt resource value: 0x7f110000
			public const int map_style_dark = 2131820544;
			
			// aapt resource value: 0x7f110001
			public const int map_style_night = 2131820545;
			
			// aapt resource value: 0x7f110002
			public const int night_map = 2131820546;
			
			static Raw() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Raw() {
			}
		}

		public partial class Xml {
			
			// aapt resource value: 0x7f140000
			public const int diarium = 2132017152;
			
			// aapt resource value: 0x7f140001
			public const int feedsettings = 2132017153;
			
			// aapt resource value: 0x7f140002
			public const int generalsettings = 2132017154;
			
			// aapt resource value: 0x7f140003
			public const int notifPreferences = 2132017155;
			
			// aapt resource value: 0x7f140004
			public const int personalization = 2132017156;
			
			// aapt resource value: 0x7f140005
			public const int shortcuts = 2132017157;
			
			// aapt resource value: 0x7f140006
			public const int widget_info = 2132017158;
			
			static Xml() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml() {
			}
		}

		public partial class Styleable {
			
			// aapt resource value: { 0x7f040005 }
			public static int[] TextInputLayout = new int[] {
					2130968581};
			
			// aapt resource value: 0
			public const int TextInputLayout_startIconTint = 0;
			
			static Styleable() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Styleable() {
			}
		}
		
	}
}
#pragma warning restore 1591
