/*
 * Wraps one bool as a JSON node that reads and writes as the lowercase words true and false.
 * JSON.Parse makes one for each true or false literal, and Equals accepts either a bool or another
 * JSONBool.
 */
using System.Text;
using Il2CppDummyDll;

namespace Garnodor.Analytics
{
	[Token(Token = "0x2000020")]
	public class JSONBool : JSONNode
	{
		[Token(Token = "0x6000153")]
		[Address(RVA = "0x43D224", Offset = "0x43D224", VA = "0x43D224")]
		public JSONBool(bool aData)
		{
			m_Data = aData;
		}

		[Token(Token = "0x6000154")]
		[Address(RVA = "0x4436E4", Offset = "0x4436E4", VA = "0x4436E4")]
		public JSONBool(string aData)
		{
			// Goes through the Value setter, so text that bool.TryParse rejects leaves m_Data at
			// its default false.
			Value = aData;
		}

		[Token(Token = "0x6000155")]
		[Address(RVA = "0x44377C", Offset = "0x44377C", VA = "0x44377C", Slot = "27")]
		internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
		{
			// Indent and mode are ignored; the output is just the word.
			aSB.Append(m_Data ? "true" : "false");
		}

		[Token(Token = "0x6000156")]
		[Address(RVA = "0x443808", Offset = "0x443808", VA = "0x443808", Slot = "0")]
		public override bool Equals(object obj)
		{
			// Equals(true) holds for a node holding true, but true.Equals(node) is false, because
			// bool.Equals only matches bools.
			if (obj is bool)
			{
				return m_Data == (bool)obj;
			}
			JSONBool other = obj as JSONBool;
			return other != null && other.m_Data == m_Data;
		}

		[Token(Token = "0x6000157")]
		[Address(RVA = "0x443898", Offset = "0x443898", VA = "0x443898", Slot = "2")]
		public override int GetHashCode()
		{
			// Hashes the bool itself, so nodes that Equals matches share a hash.
			return m_Data.GetHashCode();
		}

		[Token(Token = "0x17000038")]
		public override JSONNodeType Tag
		{
			[Token(Token = "0x600014C")]
			[Address(RVA = "0x4435FC", Offset = "0x4435FC", VA = "0x4435FC", Slot = "4")]
			get
			{
				return JSONNodeType.Boolean;
			}
		}

		[Token(Token = "0x17000039")]
		public override bool IsBoolean
		{
			[Token(Token = "0x600014D")]
			[Address(RVA = "0x443604", Offset = "0x443604", VA = "0x443604", Slot = "14")]
			get
			{
				return true;
			}
		}

		[Token(Token = "0x600014E")]
		[Address(RVA = "0x44360C", Offset = "0x44360C", VA = "0x44360C", Slot = "28")]
		public override JSONNode.Enumerator GetEnumerator()
		{
			// Returns the default Enumerator instead of walking any children.
			return default(JSONNode.Enumerator);
		}

		[Token(Token = "0x1700003A")]
		public override string Value
		{
			[Token(Token = "0x600014F")]
			[Address(RVA = "0x443628", Offset = "0x443628", VA = "0x443628", Slot = "9")]
			get
			{
				return m_Data ? "true" : "false";
			}
			[Token(Token = "0x6000150")]
			[Address(RVA = "0x443634", Offset = "0x443634", VA = "0x443634", Slot = "10")]
			set
			{
				bool result;
				// bool.TryParse ignores case and outer whitespace, so " TRUE " sets true; text
				// that fails to parse keeps the current value.
				if (bool.TryParse(value, out result))
				{
					m_Data = result;
				}
			}
		}

		[Token(Token = "0x1700003B")]
		public override bool AsBool
		{
			[Token(Token = "0x6000151")]
			[Address(RVA = "0x4436D4", Offset = "0x4436D4", VA = "0x4436D4", Slot = "35")]
			get
			{
				return m_Data;
			}
			[Token(Token = "0x6000152")]
			[Address(RVA = "0x4436DC", Offset = "0x4436DC", VA = "0x4436DC", Slot = "36")]
			set
			{
				m_Data = value;
			}
		}

		[Token(Token = "0x40000E0")]
		[FieldOffset(Offset = "0x8")]
		private bool m_Data;
	}
}
