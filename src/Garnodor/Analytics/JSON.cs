using Il2CppDummyDll;

namespace Garnodor.Analytics
{
	/// <summary>
	/// Entry point that turns JSON text into a JSONNode tree.
	/// </summary>
	[Token(Token = "0x2000023")]
	public static class JSON
	{
		[Token(Token = "0x600017F")]
		[Address(RVA = "0x43349C", Offset = "0x43349C", VA = "0x43349C")]
		public static JSONNode Parse(string aJSON)
		{
			return null;
		}
	}
}
