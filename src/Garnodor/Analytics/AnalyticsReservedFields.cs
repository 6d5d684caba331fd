/*
 * Defines constant key strings for analytics event fields such as time, session, device, purchase,
 * ad and level data. Because they are const, each value is copied into calling code when that code
 * compiles, so a changed string reaches other assemblies only after they are rebuilt.
 */
using Il2CppDummyDll;

namespace Garnodor.Analytics
{
	[Token(Token = "0x2000010")]
	public static class AnalyticsReservedFields
	{
		[Token(Token = "0x4000074")]
		public const string TIME = "time";

		[Token(Token = "0x4000075")]
		public const string TYPE = "type";

		/// <summary>
		/// The key text is the short form "sid", not the constant's spelled-out name.
		/// </summary>
		[Token(Token = "0x4000076")]
		public const string SESSION_ID = "sid";

		[Token(Token = "0x4000077")]
		public const string APP_IDENTIFIER = "app_id";

		[Token(Token = "0x4000078")]
		public const string OPERATING_SYSTEM = "os";

		/// <summary>
		/// The key is the bare "version", distinct from "os_version" below.
		/// </summary>
		[Token(Token = "0x4000079")]
		public const string APP_VERSION = "version";

		[Token(Token = "0x400007A")]
		public const string OS_VERSION = "os_version";

		[Token(Token = "0x400007B")]
		public const string SCREEN_NAME = "screen_name";

		[Token(Token = "0x400007C")]
		public const string UDID = "udid";

		[Token(Token = "0x400007D")]
		public const string IDFA = "idfa";

		/// <summary>
		/// Stored under "button", without the "_name" that the constant's name carries.
		/// </summary>
		[Token(Token = "0x400007E")]
		public const string BUTTON_NAME = "button";

		[Token(Token = "0x400007F")]
		public const string PRICE = "price";

		[Token(Token = "0x4000080")]
		public const string RECEIPT = "receipt";

		[Token(Token = "0x4000081")]
		public const string CURRENCY = "currency";

		[Token(Token = "0x4000082")]
		public const string SKU = "sku";

		[Token(Token = "0x4000083")]
		public const string PURCHASE_SOURCE = "purchase_source";

		[Token(Token = "0x4000084")]
		public const string AD_TYPE = "ad_type";

		[Token(Token = "0x4000085")]
		public const string AD_SOURCE = "ad_source";

		[Token(Token = "0x4000086")]
		public const string AD_NETWORK = "ad_network";

		[Token(Token = "0x4000087")]
		public const string LEVEL_ID = "level_id";

		[Token(Token = "0x4000088")]
		public const string REPLAY = "replay";

		[Token(Token = "0x4000089")]
		public const string RETENTION_DAY = "retention_day";

		[Token(Token = "0x400008A")]
		public const string LEVEL_DURATION = "level_duration";

		[Token(Token = "0x400008B")]
		public const string GENUINE_CHECK = "genuine_check";

		/// <summary>
		/// GENUINE_CHECK and GENUINE are separate keys, "genuine_check" and "genuine".
		/// </summary>
		[Token(Token = "0x400008C")]
		public const string GENUINE = "genuine";

		[Token(Token = "0x400008D")]
		public const string INSTALLER = "installer";

		[Token(Token = "0x400008E")]
		public const string DEVICE_MODEL = "device_model";

		/// <summary>
		/// The string here is "operating_system", which differs from both OPERATING_SYSTEM ("os")
		/// and OS_VERSION ("os_version"), so these are three separate keys.
		/// </summary>
		[Token(Token = "0x400008F")]
		public const string OPERATING_SYSTEM_VERSION = "operating_system";

		[Token(Token = "0x4000090")]
		public const string GRAPHICS_MEMORY = "graphics_memory";

		[Token(Token = "0x4000091")]
		public const string CPU_FREQUENCY = "cpu_frequency";

		[Token(Token = "0x4000092")]
		public const string BATTERY_LEVEL = "battery_level";
	}
}
