/*
 * Names the three ad formats: interstitial, rewarded and banner.
 */
using Il2CppDummyDll;

namespace Garnodor.Analytics
{
	[Token(Token = "0x2000017")]
	public enum AdType
	{
		[Token(Token = "0x40000C4")]
		INTERSTITIAL,
		[Token(Token = "0x40000C5")]
		REWARDED,
		[Token(Token = "0x40000C6")]
		BANNER
	}
}
