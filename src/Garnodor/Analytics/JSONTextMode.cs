/*
 * Chooses compact or indented output when a node writes its text.
 */
using Il2CppDummyDll;

namespace Garnodor.Analytics
{
	[Token(Token = "0x200001A")]
	public enum JSONTextMode
	{
		[Token(Token = "0x40000D6")]
		Compact,
		[Token(Token = "0x40000D7")]
		Indent
	}
}
