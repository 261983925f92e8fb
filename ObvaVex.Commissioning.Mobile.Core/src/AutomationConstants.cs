/*
 * Defines the string IDs that views and automated UI tests share to find controls. Each value
 * comes from nameof, so the ID text is exactly the field name and the compiler checks its
 * spelling. Renaming a field therefore changes the ID string too, and any test matching the old
 * text must change with it. The fields are public static and not readonly, so any code can
 * reassign an ID, and readers get whatever value is current.
 */
namespace ObvaVex.Commissioning.Mobile
{
    public static class AutomationConstants
    {
        /// <summary>
        /// The ID text keeps each name's casing exactly, so ID_ChooseConnection and
        /// ID_CREATE_CONFIG differ in style as strings too.
        /// </summary>
        public static string ID_ChooseConnection = nameof(ID_ChooseConnection);
        public static string ID_CREATE_CONFIG = nameof(ID_CREATE_CONFIG);

        /// <summary>
        /// IDs for the ALM dialog fields; each text equals its name, for example ID_ALM_DIALOG_CODE
        /// holds "ID_ALM_DIALOG_CODE".
        /// </summary>
        public static string ID_ALM_DIALOG_CODE = nameof(ID_ALM_DIALOG_CODE);
        public static string ID_ALM_DIALOG_DESC = nameof(ID_ALM_DIALOG_DESC);
        public static string ID_ALM_DIALOG_START_VAL = nameof(ID_ALM_DIALOG_START_VAL);
        public static string ID_ALM_DIALOG_STOP_VAL = nameof(ID_ALM_DIALOG_STOP_VAL);

        /// <summary>
        /// General dialog and menu control IDs that are not tied to a single page.
        /// </summary>
        public static string ID_DIALOG = nameof(ID_DIALOG);
        public static string ID_DIALOG_BUTTON_POSITIVE = nameof(ID_DIALOG_BUTTON_POSITIVE);
        public static string ID_DIALOG_BUTTON_NEGATIVE = nameof(ID_DIALOG_BUTTON_NEGATIVE);
        public static string ID_DIALOG_ENTRY = nameof(ID_DIALOG_ENTRY);
        public static string ID_DIALOG_PROGRESS_BAR = nameof(ID_DIALOG_PROGRESS_BAR);
        public static string ID_MASTER_PAGE_ITEM = nameof(ID_MASTER_PAGE_ITEM);
        public static string ID_CUSTOM_INPUT_DIALOG_SWITCH = nameof(ID_CUSTOM_INPUT_DIALOG_SWITCH);

        /// <summary>
        /// Separate IDs for active and history rows let tests tell the two ALM lists apart.
        /// </summary>
        public static string ID_ALM_ACTIVE_LIST_ELEMENT = nameof(ID_ALM_ACTIVE_LIST_ELEMENT);
        public static string ID_ALM_HISTORY_LIST_ELEMENT = nameof(ID_ALM_HISTORY_LIST_ELEMENT);

        /// <summary>
        /// A single ID shared by every row of the connection list.
        /// </summary>
        public static string ID_CONN_LIST_ELEMENT = nameof(ID_CONN_LIST_ELEMENT);

        /// <summary>
        /// IDs for the variable list, its search entry, value field and categories button.
        /// </summary>
        public static string ID_LIST_VARIABLES = nameof(ID_LIST_VARIABLES);
        public static string ID_ENTRY_SEARCH = nameof(ID_ENTRY_SEARCH);
        public static string ID_VARIABLE_VALUE = nameof(ID_VARIABLE_VALUE);
        public static string ID_BUTTON_CATEGORIES = nameof(ID_BUTTON_CATEGORIES);

        public static string ID_CONFIGURATION_MENU = nameof(ID_CONFIGURATION_MENU);

        /// <summary>
        /// One ID per bottom bar tab, grouped by page prefix (ALM, CONF, CONN, DATA, INFO, SET);
        /// the active ALM tab also has its own ID for its label.
        /// </summary>
        public static string ID_BOTTOMBAR_TAB_ALM_ACTIVE = nameof(ID_BOTTOMBAR_TAB_ALM_ACTIVE);
        public static string ID_BOTTOMBAR_TAB_ALM_ACTIVE_LABEL = nameof(ID_BOTTOMBAR_TAB_ALM_ACTIVE_LABEL);
        public static string ID_BOTTOMBAR_TAB_ALM_HISTORY = nameof(ID_BOTTOMBAR_TAB_ALM_HISTORY);
        public static string ID_BOTTOMBAR_TAB_CONF_CLONE = nameof(ID_BOTTOMBAR_TAB_CONF_CLONE);
        public static string ID_BOTTOMBAR_TAB_CONF_PERSONAL = nameof(ID_BOTTOMBAR_TAB_CONF_PERSONAL);
        public static string ID_BOTTOMBAR_TAB_CONF_FACTORY = nameof(ID_BOTTOMBAR_TAB_CONF_FACTORY);
        public static string ID_BOTTOMBAR_TAB_CONN_NFC = nameof(ID_BOTTOMBAR_TAB_CONN_NFC);
        public static string ID_BOTTOMBAR_TAB_CONN_BLE = nameof(ID_BOTTOMBAR_TAB_CONN_BLE);
        public static string ID_BOTTOMBAR_TAB_CONN_REMOTE = nameof(ID_BOTTOMBAR_TAB_CONN_REMOTE);
        public static string ID_BOTTOMBAR_TAB_CONN_WIFI = nameof(ID_BOTTOMBAR_TAB_CONN_WIFI);
        public static string ID_BOTTOMBAR_TAB_DATA_LIVE = nameof(ID_BOTTOMBAR_TAB_DATA_LIVE);
        public static string ID_BOTTOMBAR_TAB_DATA_LOGS = nameof(ID_BOTTOMBAR_TAB_DATA_LOGS);
        public static string ID_BOTTOMBAR_TAB_DATA_EVENTS = nameof(ID_BOTTOMBAR_TAB_DATA_EVENTS);
        public static string ID_BOTTOMBAR_TAB_INFO_APP = nameof(ID_BOTTOMBAR_TAB_INFO_APP);
        public static string ID_BOTTOMBAR_TAB_INFO_DEV = nameof(ID_BOTTOMBAR_TAB_INFO_DEV);
        public static string ID_BOTTOMBAR_TAB_SET_APP = nameof(ID_BOTTOMBAR_TAB_SET_APP);
        public static string ID_BOTTOMBAR_TAB_SET_DEV = nameof(ID_BOTTOMBAR_TAB_SET_DEV);

        /// <summary>
        /// A single ID for the NFC animation.
        /// </summary>
        public static string ID_NFC_ANIMATION = nameof(ID_NFC_ANIMATION);

        /// <summary>
        /// Row and control IDs for the list pages, including log settings, both log charts, the
        /// event list and manuals.
        /// </summary>
        public static string ID_INFO_LIST_ELEMENT = nameof(ID_INFO_LIST_ELEMENT);
        public static string ID_SET_LIST_ELEMENT = nameof(ID_SET_LIST_ELEMENT);
        public static string ID_VAR_LIST_ELEMENT = nameof(ID_VAR_LIST_ELEMENT);
        public static string ID_CONF_LIST_ELEMENT = nameof(ID_CONF_LIST_ELEMENT);
        public static string ID_LIST_BLE_DEVICES = nameof(ID_LIST_BLE_DEVICES);
        public static string ID_LOG_SETTINGS_LIST_ELEMENT = nameof(ID_LOG_SETTINGS_LIST_ELEMENT);
        public static string ID_LOG_SETTINGS_SWITCH = nameof(ID_LOG_SETTINGS_SWITCH);
        public static string ID_LOG_CHART_LIVE = nameof(ID_LOG_CHART_LIVE);
        public static string ID_LOG_CHART_LOG = nameof(ID_LOG_CHART_LOG);
        public static string ID_LOG_EVENT_LIST_ELEMENT = nameof(ID_LOG_EVENT_LIST_ELEMENT);
        public static string ID_MANUALS_LIST_ELEMENT = nameof(ID_MANUALS_LIST_ELEMENT);

        /// <summary>
        /// IDs for the WELSALIA button and its tenant, user and password inputs.
        /// </summary>
        public static string ID_WELSALIA_BUTTON = nameof(ID_WELSALIA_BUTTON);
        public static string ID_WELSALIA_TENANT = nameof(ID_WELSALIA_TENANT);
        public static string ID_WELSALIA_USER = nameof(ID_WELSALIA_USER);
        public static string ID_WELSALIA_PASSWORD = nameof(ID_WELSALIA_PASSWORD);

        /// <summary>
        /// Separate IDs for a category row and its switch, so tests can target either one.
        /// </summary>
        public static string ID_CATEGORY_LIST_ELEMENT = nameof(ID_CATEGORY_LIST_ELEMENT);
        public static string ID_CATEGORY_SWITCH = nameof(ID_CATEGORY_SWITCH);

        /// <summary>
        /// One ID per parameter dialog input kind: switch, entry, date, time and read-only.
        /// </summary>
        public static string ID_DIALOG_PARAMETER_SWITCH = nameof(ID_DIALOG_PARAMETER_SWITCH);
        public static string ID_DIALOG_PARAMETER_ENTRY = nameof(ID_DIALOG_PARAMETER_ENTRY);
        public static string ID_DIALOG_PARAMETER_DATE = nameof(ID_DIALOG_PARAMETER_DATE);
        public static string ID_DIALOG_PARAMETER_TIME = nameof(ID_DIALOG_PARAMETER_TIME);
        public static string ID_DIALOG_PARAMETER_READ_ONLY = nameof(ID_DIALOG_PARAMETER_READ_ONLY);

        /// <summary>
        /// A single ID for the toolbar overflow control.
        /// </summary>
        public static string ID_TOOLBAR_OVERFLOW = nameof(ID_TOOLBAR_OVERFLOW);

        /// <summary>
        /// IDs for the menu's title, subtitle and list.
        /// </summary>
        public static string ID_MENU_TITLE = nameof(ID_MENU_TITLE);
        public static string ID_MENU_SUBTITLE = nameof(ID_MENU_SUBTITLE);
        public static string ID_MENU_LIST = nameof(ID_MENU_LIST);
    }
}
