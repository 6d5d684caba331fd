using Il2CppDummyDll;

namespace Garnodor.Analytics
{
	/// <summary>
	/// The value an Endpoint returns from GetLoggerType.
	/// </summary>
	[Token(Token = "0x2000015")]
	public enum EndpointType
	{
		[Token(Token = "0x40000BC")]
		Bigquery,
		[Token(Token = "0x40000BD")]
		DeltaDNA
	}
}
