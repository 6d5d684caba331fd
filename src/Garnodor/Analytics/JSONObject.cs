using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Garnodor.Analytics
{
	/// <summary>
	/// Every non-boolean JSON node: object, array, string, number or null, told apart by Tag.
	/// new JSONObject() is an empty object that turns into an array on its first Add.
	/// </summary>
	public class JSONObject : JSONNode
	{
		private JSONNodeType type;

		/// <summary>
		/// Text of a string node, or the literal text of a number node.
		/// </summary>
		private string text;

		/// <summary>
		/// Children in order; for an object these are the values, matched by index with keys.
		/// </summary>
		public List<JSONNode> list = new List<JSONNode>();

		public List<string> keys = new List<string>();

		public JSONObject()
		{
			type = JSONNodeType.Object;
		}

		/// <summary>
		/// Parses the text with JSON.Parse and takes over the result; empty text gives an empty
		/// object, and a bare true or false fails the cast because it is a JSONBool.
		/// </summary>
		public JSONObject(string text)
		{
			JSONObject parsed = (JSONObject)JSON.Parse(text);
			type = parsed.type;
			this.text = parsed.text;
			list = parsed.list;
			keys = parsed.keys;
		}

		internal JSONObject(JSONNodeType aType, string aText)
		{
			type = aType;
			text = aText;
		}

		public override JSONNodeType Tag => type;

		public int Count => list.Count;

		public string str => type == JSONNodeType.String ? text : null;

		public override string Value
		{
			get
			{
				switch (type)
				{
				case JSONNodeType.String:
				case JSONNodeType.Number:
					return text;
				case JSONNodeType.NullValue:
					return "null";
				default:
					return "";
				}
			}
		}

		/// <summary>
		/// The value under key as a JSONObject, or null when the key is absent or holds a JSONBool.
		/// </summary>
		public JSONObject this[string key]
		{
			get
			{
				int index = keys.IndexOf(key);
				return (index < 0) ? null : (list[index] as JSONObject);
			}
		}

		public JSONObject this[int index] => list[index] as JSONObject;

		/// <summary>
		/// A null string is stored as a JSON null.
		/// </summary>
		public void AddField(string key, string value)
		{
			AddNode(key, (value == null) ? new JSONObject(JSONNodeType.NullValue, null) : new JSONObject(JSONNodeType.String, value));
		}

		public void AddField(string key, int value)
		{
			AddNode(key, new JSONObject(JSONNodeType.Number, value.ToString(CultureInfo.InvariantCulture)));
		}

		public void AddField(string key, bool value)
		{
			AddNode(key, new JSONBool(value));
		}

		public void AddField(string key, JSONObject value)
		{
			AddNode(key, value);
		}

		/// <summary>
		/// Appends an array item; an object with no fields yet becomes an array first.
		/// </summary>
		public void Add(JSONObject item)
		{
			AddItem(item);
		}

		internal void AddNode(string key, JSONNode node)
		{
			keys.Add(key);
			list.Add(node ?? new JSONObject(JSONNodeType.NullValue, null));
		}

		internal void AddItem(JSONNode node)
		{
			if (type == JSONNodeType.Object && keys.Count == 0)
			{
				type = JSONNodeType.Array;
			}
			list.Add(node ?? new JSONObject(JSONNodeType.NullValue, null));
		}

		public override JSONNode.Enumerator GetEnumerator()
		{
			switch (type)
			{
			case JSONNodeType.Object:
				return new JSONNode.Enumerator(keys, list);
			case JSONNodeType.Array:
				return new JSONNode.Enumerator(null, list);
			default:
				return default(JSONNode.Enumerator);
			}
		}

		internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
		{
			switch (type)
			{
			case JSONNodeType.String:
				WriteString(aSB, text);
				return;
			case JSONNodeType.Number:
				aSB.Append(text);
				return;
			case JSONNodeType.NullValue:
				aSB.Append("null");
				return;
			}
			bool isObject = type == JSONNodeType.Object;
			bool indent = aMode == JSONTextMode.Indent;
			aSB.Append(isObject ? '{' : '[');
			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0)
				{
					aSB.Append(',');
				}
				if (indent)
				{
					aSB.Append('\n').Append(' ', aIndent + aIndentInc);
				}
				if (isObject)
				{
					WriteString(aSB, keys[i]);
					aSB.Append(indent ? ": " : ":");
				}
				list[i].WriteToStringBuilder(aSB, aIndent + aIndentInc, aIndentInc, aMode);
			}
			if (indent && list.Count > 0)
			{
				aSB.Append('\n').Append(' ', aIndent);
			}
			aSB.Append(isObject ? '}' : ']');
		}

		private static void WriteString(StringBuilder aSB, string aText)
		{
			aSB.Append('"');
			foreach (char c in aText)
			{
				switch (c)
				{
				case '"':
					aSB.Append("\\\"");
					break;
				case '\\':
					aSB.Append("\\\\");
					break;
				case '\n':
					aSB.Append("\\n");
					break;
				case '\r':
					aSB.Append("\\r");
					break;
				case '\t':
					aSB.Append("\\t");
					break;
				case '\b':
					aSB.Append("\\b");
					break;
				case '\f':
					aSB.Append("\\f");
					break;
				default:
					if (c < ' ')
					{
						aSB.Append("\\u").Append(((int)c).ToString("X4", CultureInfo.InvariantCulture));
					}
					else
					{
						aSB.Append(c);
					}
					break;
				}
			}
			aSB.Append('"');
		}
	}
}
