/*
 * An analytics sink reports its EndpointType, starts through Init, and accepts standard events by
 * enum or custom events by name, each with string-keyed parameters. It also has Save and a
 * time-step Update.
 */
using System.Collections.Generic;
using Il2CppDummyDll;

namespace Garnodor.Analytics
{
	[Token(Token = "0x2000013")]
	public interface Endpoint
	{
		[Token(Token = "0x60000D2")]
		EndpointType GetLoggerType();

		[Token(Token = "0x60000D3")]
		void Init();

		[Token(Token = "0x60000D4")]
		void Save();

		[Token(Token = "0x60000D5")]
		void LogStandardEvent(StandardEventType standardEventType, Dictionary<string, object> parameters);

		[Token(Token = "0x60000D6")]
		void LogCustomEvent(string eventName, Dictionary<string, object> parameters);

		[Token(Token = "0x60000D7")]
		void Update(float deltaTime);
	}
}
