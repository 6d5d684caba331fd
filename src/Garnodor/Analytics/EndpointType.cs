using Il2CppDummyDll;

namespace Garnodor.Analytics
{
	/// <summary>
	/// The value an Endpoint returns from GetLoggerType. BIGQUERY and DELTADNA line up with
	/// GarnodorEnvironment by position; GARNODOR means both endpoints, ADJUST the Adjust SDK.
	/// </summary>
	[Token(Token = "0x2000015")]
	public enum EndpointType
	{
		[Token(Token = "0x40000BC")]
		BIGQUERY,
		[Token(Token = "0x40000BD")]
		DELTADNA,
		GARNODOR,
		ADJUST
	}
}
