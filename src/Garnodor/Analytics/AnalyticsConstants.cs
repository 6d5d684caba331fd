namespace Garnodor.Analytics
{
    /// <summary>
    /// Event names, parameter keys and PlayerPrefs keys that Analytics uses. A key that
    /// AnalyticsReservedFields also has keeps its value here.
    /// </summary>
    public static class AnalyticsConstants
    {
        public const string EVENT_ATTRIBUTION_RECEIVED = "attribution_received";
        public const string SESSION_START = "session_start";
        public const string REVENUE = "revenue";

        public const string SOURCE = "source";
        public const string SCREEN_NAME = AnalyticsReservedFields.SCREEN_NAME;
        public const string BUTTON_NAME = AnalyticsReservedFields.BUTTON_NAME;
        public const string MAX_UNLOCKED_STAGE_ID = "max_unlocked_stage_id";
        public const string MAX_UNLOCKING_STAGE_ID = "max_unlocking_stage_id";
        public const string MAX_UNLOCKED_LEVEL_ID = "max_unlocked_level_id";
        public const string PRODUCT_ID = "product_id";
        public const string PURCHASE_CURRENCY = "purchase_currency";
        public const string PURCHASE_PRICE_REAL = "purchase_price_real";

        // Keys the backends fill themselves: a parameter with one of these names is sent as custom_KEY.
        public const string SESSION = "session";
        public const string APP_TYPE = "app_type";
        public const string APP_VERSION = AnalyticsReservedFields.APP_VERSION;
        public const string COUNTRY = "country";
        public const string LANGUAGE = "language";
        public const string USER_ID = "user_id";
        public const string EVENT = "event";
        public const string PAYLOAD_INDEX = "payload_index";
        public const string PAYLOAD_IS_LAST = "payload_is_last";
        public const string PAYLOAD_TOTAL_COUNT = "payload_total_count";
        public const string USER_UUID = "user_uuid";

        // PlayerPrefs keys that LogInstall writes.
        public const string InstallDate = "InstallDate";
        public const string InstallTime = "InstallTime";
    }
}
