/*
 * Lists the kinds of standard event that an Endpoint's LogStandardEvent can receive. Members take
 * implicit values from 0 in declaration order, so inserting or reordering one shifts every later
 * number wherever those numbers are stored or compared.
 */
using Il2CppDummyDll;

namespace Garnodor.Analytics
{
	[Token(Token = "0x2000014")]
	public enum StandardEventType
	{
		[Token(Token = "0x40000AC")]
		Install,
		[Token(Token = "0x40000AD")]
		SessionStart,
		[Token(Token = "0x40000AE")]
		HardwareInfo,
		[Token(Token = "0x40000AF")]
		Screen,
		[Token(Token = "0x40000B0")]
		Button,
		[Token(Token = "0x40000B1")]
		Purchase,
		[Token(Token = "0x40000B2")]
		AdCompleted,
		[Token(Token = "0x40000B3")]
		LevelStarted,
		[Token(Token = "0x40000B4")]
		LevelSucceeded,
		[Token(Token = "0x40000B5")]
		Retention,
		[Token(Token = "0x40000B6")]
		LevelFailed,
		[Token(Token = "0x40000B7")]
		Attribution,
		[Token(Token = "0x40000B8")]
		Log,
		[Token(Token = "0x40000B9")]
		AdStarted,
		[Token(Token = "0x40000BA")]
		AdStarting,
		/// <summary>
		/// From here on, names are upper case; AD_STARTED is a separate member from AdStarted.
		/// </summary>
		APP_START,
		APP_STOP,
		UNKNOWN,
		LEVEL_STOP,
		GAME_STARTED,
		PURCHASE_REQUEST,
		PURCHASE_RESPONSE,
		ADVERTISING_REQUEST,
		ADVERTISING_RESPONSE,
		AD_VIDEO_STARTED,
		TUTORIAL_BEGIN,
		TUTORIAL_END,
		ALL_TUTORIAL_END,
		CUSTOM,
		AD_NETWORK_REQUEST,
		AD_NETWORK_RESPONSE,
		AD_DISPLAYED,
		AD_STARTED,
		AD_WILL_DISPLAY
	}
}
