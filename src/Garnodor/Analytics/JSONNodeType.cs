/*
 * Tags a node's kind. Numbering starts at 1, so a default zero matches no named member, and Custom
 * is fixed at 255.
 */
using System;
using Il2CppDummyDll;

namespace Garnodor.Analytics
{
	[Token(Token = "0x2000019")]
	public enum JSONNodeType
	{
		[Token(Token = "0x40000CD")]
		Array = 1,
		[Token(Token = "0x40000CE")]
		Object,
		[Token(Token = "0x40000CF")]
		String,
		[Token(Token = "0x40000D0")]
		Number,
		[Token(Token = "0x40000D1")]
		NullValue,
		[Token(Token = "0x40000D2")]
		Boolean,
		[Token(Token = "0x40000D3")]
		None,
		[Token(Token = "0x40000D4")]
		Custom = 255
	}
}
