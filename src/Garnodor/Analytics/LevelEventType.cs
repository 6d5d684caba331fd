/*
 * Names the four stages a level event can report: started, failed, succeeded and resumed.
 */
using Il2CppDummyDll;

namespace Garnodor.Analytics
{
	[Token(Token = "0x2000018")]
	public enum LevelEventType
	{
		[Token(Token = "0x40000C8")]
		STARTED,
		[Token(Token = "0x40000C9")]
		FAILED,
		[Token(Token = "0x40000CA")]
		SUCCEEDED,
		[Token(Token = "0x40000CB")]
		RESUMED
	}
}
