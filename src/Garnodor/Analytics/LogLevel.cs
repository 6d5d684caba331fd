/*
 * Severity steps in rising order, from DEBUG through WARNING and ERROR to FATAL.
 */
using Il2CppDummyDll;

namespace Garnodor.Analytics
{
	[Token(Token = "0x2000016")]
	public enum LogLevel
	{
		[Token(Token = "0x40000BF")]
		DEBUG,
		[Token(Token = "0x40000C0")]
		WARNING,
		[Token(Token = "0x40000C1")]
		ERROR,
		[Token(Token = "0x40000C2")]
		FATAL
	}
}
