/*
 * Serializable pair of a token string and an integer count, kept as plain public fields.
 */
using System;
using Il2CppDummyDll;

namespace Garnodor.Editor
{
	[Token(Token = "0x2000009")]
	[Serializable]
	public class AdjustTokenInfo
	{
		[Token(Token = "0x4000035")]
		[FieldOffset(Offset = "0x8")]
		public int count;

		[Token(Token = "0x4000036")]
		[FieldOffset(Offset = "0xC")]
		public string token;
	}
}
