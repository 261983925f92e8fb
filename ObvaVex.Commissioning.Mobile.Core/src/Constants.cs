/*
 * Holds the values the mobile app shares across its code: file types, image file names, size and
 * count limits, notification ids and keys, folder and file names. Most members are compile-time
 * constants. The logo and toolbar icon properties differ: each one first looks in the current
 * application's resources for a key equal to its own name, and only if that is missing reads a
 * fixed fallback key. A build can therefore swap an icon by defining a resource named, say,
 * TOOLBAR_MENU_ICON. Those properties need Application.Current and its resources to be set before
 * they are read.
 */
using Xamarin.Forms;
using App = Xamarin.Forms.Application;

namespace ObvaVex.Commissioning.Mobile
{
	/// <summary>
	/// Define constant in project
	/// </summary>
	public class Constants
	{
		#region Integration Constants

		/// <summary>
		/// Mime content type of files or manuals
		/// </summary>
		public const string PDF_CONTENT_TYPE = "application/pdf";

		/// <summary>
		/// Carries its leading dot, unlike XLSX_EXTENSION and CSV_EXTENSION, so it can be appended
		/// to a base name directly.
		/// </summary>
		public const string MANUALS_EXTENSION = ".pdf";

		/// <summary>
		/// No leading dot here, so the '.' has to be added when one of these is joined to a file
		/// name.
		/// </summary>
		public const string XLSX_EXTENSION = "xlsx";
		public const string CSV_EXTENSION = "csv";

		#endregion Integration Constants

		#region iOS Constants

		/// <summary>
		/// Both lookups use the same dictionary, since App is an alias of
		/// Xamarin.Forms.Application. Example: with no "INFO_PAGE_LOGO" entry, the value comes from
		/// "InfoPageLogo". If neither key exists, the indexer throws. A value that is not a string
		/// fails the cast.
		/// </summary>
		public static string INFO_PAGE_LOGO
		{
			get { return Application.Current.Resources.TryGetValue(nameof(INFO_PAGE_LOGO), out object logo) ? (string)logo : (string)App.Current.Resources["InfoPageLogo"]; }
		}

		/// <summary>
		/// Typed object although both branches cast the value to string, so callers get a string
		/// boxed as object.
		/// </summary>
		public static object REMOTE_LOGO
		{
			get { return Application.Current.Resources.TryGetValue(nameof(REMOTE_LOGO), out object logo) ? (string)logo : (string)App.Current.Resources["RemoteLogo"]; }
		}

		/// <summary>
		/// The same override-then-fallback lookup holds for every toolbar icon below. The first key
		/// is built with nameof, so renaming a property also renames the resource key a build must
		/// define to override it.
		/// </summary>
		public static string TOOLBAR_MENU_ICON
		{
			get { return Application.Current.Resources.TryGetValue(nameof(TOOLBAR_MENU_ICON), out object icon) ? (string)icon : (string)App.Current.Resources["IcToolbarMenu"]; }
		}

		public static string TOOLBAR_ALARMS_ICON
		{
			get { return Application.Current.Resources.TryGetValue(nameof(TOOLBAR_ALARMS_ICON), out object icon) ? (string)icon : (string)App.Current.Resources["IcToolbarAlarms"]; }
		}

		public static string TOOLBAR_ALERT_ICON
		{
			get { return Application.Current.Resources.TryGetValue(nameof(TOOLBAR_ALERT_ICON), out object icon) ? (string)icon : (string)App.Current.Resources["IcToolbarAlert"]; }
		}

		public static string TOOLBAR_APPLY_ICON
		{
			get { return Application.Current.Resources.TryGetValue(nameof(TOOLBAR_APPLY_ICON), out object icon) ? (string)icon : (string)App.Current.Resources["IcToolbarApply"]; }
		}

		public static string TOOLBAR_APPLY_CHANGES_ICON
		{
			get { return Application.Current.Resources.TryGetValue(nameof(TOOLBAR_APPLY_CHANGES_ICON), out object icon) ? (string)icon : (string)App.Current.Resources["IcToolbarApplyChanges"]; }
		}

		public static string TOOLBAR_SAVE_ICON
		{
			get { return Application.Current.Resources.TryGetValue(nameof(TOOLBAR_SAVE_ICON), out object icon) ? (string)icon : (string)App.Current.Resources["IcToolbarSave"]; }
		}

		public static string TOOLBAR_SEND_ICON
		{
			get { return Application.Current.Resources.TryGetValue(nameof(TOOLBAR_SEND_ICON), out object icon) ? (string)icon : (string)App.Current.Resources["IcToolbarSend"]; }
		}


		public static string TOOLBAR_FULLSCREEN_ICON
		{
			get { return Application.Current.Resources.TryGetValue(nameof(TOOLBAR_FULLSCREEN_ICON), out object icon) ? (string)icon : (string)App.Current.Resources["IcToolbarFullscreen"]; }
		}

		public static string TOOLBAR_NOTIFICATIONS_ICON
		{
			get { return Application.Current.Resources.TryGetValue(nameof(TOOLBAR_NOTIFICATIONS_ICON), out object icon) ? (string)icon : (string)App.Current.Resources["IcToolbarNotifications"]; }
		}

		/// <summary>
		/// A suffix rather than a file name, with no .png extension.
		/// </summary>
		public const string DISABLED = "_disabled";

		#endregion iOS Constants

		/// <summary>
		/// Plain file names of bundled images, used as written; unlike the toolbar icons above,
		/// these cannot be overridden through resources.
		/// </summary>
		public const string DROPBOX_ICON = "ic_dropbox.png";
		public const string GOOGLE_DRIVE_ICON = "ic_google_drive.png";
		public const string ONE_DRIVE_ICON = "ic_one_drive.png";
		public const string NAV_MENU_ICON = "ic_nav_menu.png";
		public const string NAV_DISCONNECT_ICON = "ic_nav_disconnect.png";
		public const string APPLY_CHANGES_NFC = "apply_changes_NFC.png";

		#region SAAS Icons

		public const string MENU_ALARMS_ICON = "ic_menu_bell.png";
		public const string MENU_CLONE_ICON = "ic_menu_clone.png";
		public const string MENU_CONFIGURATIONS_ICON = "ic_menu_configuration.png";
		public const string MENU_CONNECT_ICON = "ic_menu_connect.png";
		public const string MENU_DISCONNECT_ICON = "ic_menu_disconnect.png";
		public const string MENU_DOCUMENTS_ICON = "ic_menu_documents.png";
		public const string MENU_HOME_ICON = "ic_menu_home.png";
		public const string MENU_INFO_ICON = "ic_menu_info.png";
		public const string MENU_LIST_ICON = "ic_menu_list.png";
		public const string MENU_SETTINGS_ICON = "ic_menu_settings.png";
		public const string MENU_CONTENT_ICON = "ic_menu_content.png";
		public const string MENU_DATA_ICON = "ic_menu_data.png";
		public const string MENU_SHARE_ICON = "ic_menu_share.png";
		public const string MENU_NEWS_ICON = "ic_menu_news.png";
		public const string MENU_UNITS_ICON = "ic_menu_unit.png";
		/// <summary>
		/// A name prefix without an extension, not a full file name.
		/// </summary>
		public const string NAVIGATION_ICON_PREFIX = "navigation_icon";
		public const string ARROW_FORWARD_ICON = "ic_arrow_forward.png";
		public const string MIN_ICON = "ic_min.png";
		public const string MAX_ICON = "ic_max.png";
		public const string SEARCH_ICON = "ic_search.png";
		public const string ACTION_MENU_ICON = "ic_action_menu.png";
		public const string FILTER_ICON = "ic_filter.png";
		public const string FILTER_FILLED_ICON = "ic_filter_filled.png";
		public const string FILTER_CLEAR_ICON = "ic_filter_clear.png";
		public const string UNTAGGED = "ic_untagged.png";
		public const string TAB_ALARMS_ACTIVE_ICON = "ic_tab_alarms_live.png";
		public const string TAB_ALARMS_HISTORY_ICON = "ic_tab_alarms_history.png";
		public const string TROUBLESHOOTING_ALARMS_ICON = "ic_troubleshooting_alarms.png";
		public const string TAB_CONFIGURATION_USER_ICON = "ic_tab_conf_user.png";
		public const string TAB_CONFIGURATION_CLONE_ICON = "ic_tab_conf_clone.png";
		public const string TAB_CONFIGURATION_FACTORY_ICON = "ic_tab_conf_factory.png";
		/// <summary>
		/// Five levels, 0 to 4; level n maps to the file ic_signal_n.png.
		/// </summary>
		public const string SIGNAL_STRENGTH_0 = "ic_signal_0.png";
		public const string SIGNAL_STRENGTH_1 = "ic_signal_1.png";
		public const string SIGNAL_STRENGTH_2 = "ic_signal_2.png";
		public const string SIGNAL_STRENGTH_3 = "ic_signal_3.png";
		public const string SIGNAL_STRENGTH_4 = "ic_signal_4.png";
		public const string STATE_ERROR = "ic_state_error.png";
		public const string STATE_SUCCESS = "ic_state_success.png";
		public const string STATE_UPDATE = "ic_state_update.png";
		public const string STAR = "ic_star.png";
		public const string STAR_OUTLINE = "ic_star_outline.png";
		public const string BOTTOMBAR_NFC = "ic_bottombar_nfc.png";
		public const string BOTTOMBAR_BLE = "ic_bottombar_ble.png";
		public const string BOTTOMBAR_WIFI = "ic_bottombar_wifi.png";
		public const string BOTTOMBAR_REMOTE = "ic_bottombar_remote.png";
		public const string BOTTOMBAR_TERA = "ic_tab_tera.png";
		public const string BOTTOMBAR_RED = "ic_tab_red.png";
		public const string BOTTOMBAR_DEVICE = "ic_bottombar_device.png";
		public const string BOTTOMBAR_CONTROLLER = "ic_bottombar_controller.png";
		public const string CONFIGURTION_LIST_FOLDER_ICON = "ic_folder.png";
		public const string CONFIGURTION_LIST_FILE_ICON = "ic_configuration.png";
		public const string CONFIGURATION_LIST_BACK_FOLDER_ICON = "ic_parent_folder.png";
		public const string REMOTE_TENANT = "ic_remote_tenant_blue.png";
		public const string REMOTE_USERNAME = "ic_remote_username_blue.png";
		public const string REMOTE_PASSWORD = "ic_remote_password_blue.png";
		public const string ICON = "app_icon.png";
		public const string DEVICE_PLACEHOLDER = "ic_device_placeholder.png";
		public const string CALENDAR_ICON = "ic_calendar.png";
		public const string EXPAND_MORE_ICON = "ic_expand_more.png";
		public const string EXPAND_LESS_ICON = "ic_expand_less.png";
		public const string EDIT_ENABLED_ICON = "ic_edit.png";
		public const string PAUSE_ICON = "ic_pause.png";
		public const string PLAY_ICON = "ic_play.png";
		public const string INTERVAL_ICON = "ic_interval.png";
		public const string BOTTOMBAR_DATA_LIVE_ICON = "ic_tab_data_live.png";
		public const string BOTTOMBAR_DATA_LOG_ICON = "ic_tab_data_log.png";
		public const string BOTTOMBAR_DATA_EVENT_ICON = "ic_tab_data_event.png";
		public const string EDIT_PRESET_ICON = "ic_preset.png";

		public const string COLOR_A_ICON = "ic_color_fill_a.png";
		public const string COLOR_B_ICON = "ic_color_fill_b.png";
		public const string FULLSCREEN_OUT_ICON = "ic_fullscreen_out.png";
		public const string CLOSE_ICON = "ic_close.png";

		#endregion SAAS Icons

		/// <summary>
		/// Constants for file manager
		/// </summary>

		public const string BACKUP_EXTENSION = "bkp";
		/// <summary>
		/// Version number of the licence agreement.
		/// </summary>
		public const int CURRENT_EULA_VERSION = 1;
		/// <summary>
		/// Inclusive range of accepted backup versions; with both bounds at 1, version 1 is the
		/// only value inside it.
		/// </summary>
		public const int BACKUP_MIN_VER = 1;
		public const int BACKUP_MAX_VER = 1;

		//Timeout del check della connessione a internet
		public const int TIMEOUT_INTERNET_CONNECTION_CHECK_IN_SEC = 1000;

		/// <summary>
		/// Upper bounds on counts in a preset: 7 graphs, 4 areas and 4 states.
		/// </summary>
		public const int PRESET_GRAPH_LIMIT = 7;
		public const int PRESET_AREA_LIMIT = 4;
		public const int PRESET_STATE_LIMIT = 4;

		/// <summary>
		/// File name of the archive used for the cloud cache.
		/// </summary>
		public const string CLOUD_CACHE_ZIP = "CloudCache.zip";

		//Welsalia
		public const double WELSALIA_LOGIN_BUTTON_HEIGHT = 50;
		/// <summary>
		/// 25 is half of the 50 button height, so the button's short ends are fully rounded.
		/// </summary>
		public const int WELSALIA_LOGIN_BUTTON_CORNER_RADIUS = 25;

		//Navigation bar
		public const double BOTTOM_NAVIGATION_IMG_SIZE = 18;
		public const double BOTTOM_NAVIGATION_TEXT_FONT_SIZE = 9.0;
		/// <summary>
		/// Height of the bottom navigation bar; it holds an 18-unit image and 9-point text.
		/// </summary>
		public const double BOTTOM_NAVIGATION_BAR_HEIGHT = 50;

		/// <summary>
		/// Row height of the iOS context menu.
		/// </summary>
		public const float IOS_CONTEXT_MENU_CELL_HEIGHT = 44f;
		public const float IOS_CONTEXT_MENU_CORNER_RADIUS = 15f;
		public const float IOS_CONTEXT_MENU_SHADOW_RADIUS = 4f;
		/// <summary>
		/// Opacity is on the 0 to 1 scale, so 0.23 draws a light shadow.
		/// </summary>
		public const float IOS_CONTEXT_MENU_SHADOW_OPACITY = 0.23f;
		/// <summary>
		/// Reuse identifier for the context menu's table cells; registration and dequeue must use
		/// the same text.
		/// </summary>
		public const string IOS_CONTEXT_MENU_CELL_IDENTIFIER = "TableCell";

		//Firebase
		public const string NotificationActionKey = "NotificationActionKey";
		/// <summary>
		/// Keys under which a notification's action, landing page and id are stored.
		/// </summary>
		public const string NotificationLandingPageKey = "NotificationLandingPageKey";
		public const string NotificationIDKey = "NotificationIDKey";

		/// <summary>
		/// Notification ids; each is distinct, and each pairs with the name listed in the same
		/// order below, e.g. 3001 with "News feed".
		/// </summary>
		public const int ContentUpdateAvailableNotificationID = 2001;
		public const int NewsFeedNotificationID = 3001;
		public const int FirebaseNotificationPushID = 4001;

		/// <summary>
		/// Display names for the three notification kinds above.
		/// </summary>
		public const string ContentUpdateAvailableNotificationName = "Content update available";
		public const string NewsFeedNotificationName = "News feed";
		public const string FirebaseNotificationPushName = "Firebase push notifications";

		/// <summary>
		/// Keys read from a news push payload: the news item's GUID and the page to open.
		/// </summary>
		public const string FIREBASE_NEWS_GUID_KEY = "news_guid";
		public const string FIREBASE_NEWS_REDIRECT_PAGE_KEY = "page_redirect";

		//Crash logs folder S3
		public const string S3_FOLDER_CRASH_LOGS = "crash-logs";
		/// <summary>
		/// Folders used for uploads to S3, next to the crash-log folder.
		/// </summary>
		public const string S3_FOLDER_DEV_SYS_ERRS = "device-system-errors";
		public const string S3_FOLDER_DIAGNOSTIC_LOGS = "diagnostic-logs";

		//Log infos
		public const string FOLDER_LOG_INFOS = "LogInfos";
		/// <summary>
		/// Local folder names for the log information and the queue of crash logs.
		/// </summary>
		public const string FOLDER_CRASH_LOGS = "CrashLogsQueue";

		public const string FOLDER_NAV_LOGS = "NavigationLogs";

		//Data Export
		public const string LOG_EXPORT_DEFAULT_FILE_PREFIX = "DataExport";

		/// <summary>
		/// Names of the log information file and the navigation history file.
		/// </summary>
		public const string LOGFILE_INFO = "logInfos.nfo";
		public const string LOGFILE_NAV_HISTORY = "nav-history.txt";

		//DB
		public const string LOG_DB_NAME = "logCache.db";

		/// <summary>
		/// Settable at run time, unlike the const members, so a new value reaches every later
		/// reader.
		/// </summary>
		public static int H { get; set; } = 1000;
		public static int W { get; set; } = 2000;

		/// <summary>
		/// Static fields, not const: assignable at run time, and read at each use rather than built
		/// into callers.
		/// </summary>
		public static string DATA_INI_FILE_NAME = "data.ini";
		public static string DESCR_INI_FILE_NAME = "descr.ini";

		//REGEX
		public const string REGEX_PATTERN_EMAIL = "^[a-zA-Z0-9_]+[_.-]?[a-zA-Z0-9_]+@[a-zA-Z0-9]+[a-zA-Z0-9-]*[a-zA-Z0-9](?:\\.[a-zA-Z0-9]+)*$";

		//Offline
		public const string OFFLINE_ICON = "ic_offline.png";
	}
}
