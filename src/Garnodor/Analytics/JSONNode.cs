using System.Collections.Generic;
using System.Text;

namespace Garnodor.Analytics
{
	/// <summary>
	/// Base of the JSON tree: JSONBool for booleans, JSONObject for every other kind.
	/// </summary>
	public abstract class JSONNode
	{
		public abstract JSONNodeType Tag { get; }

		public virtual bool IsBoolean => false;

		public abstract JSONNode.Enumerator GetEnumerator();

		/// <summary>
		/// The node as text; the base has none and ignores writes.
		/// </summary>
		public virtual string Value
		{
			get
			{
				return "";
			}
			set
			{
			}
		}

		/// <summary>
		/// Value read as a boolean (false when it does not parse); writing stores "true" or "false".
		/// </summary>
		public virtual bool AsBool
		{
			get
			{
				bool result;
				bool.TryParse(Value, out result);
				return result;
			}
			set
			{
				Value = value ? "true" : "false";
			}
		}

		internal abstract void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode);

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			WriteToStringBuilder(stringBuilder, 0, 0, JSONTextMode.Compact);
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Walks a node's children in order; the key is null for array items. default(Enumerator)
		/// yields nothing.
		/// </summary>
		public struct Enumerator
		{
			private readonly List<string> keys;

			private readonly List<JSONNode> items;

			private int index;

			internal Enumerator(List<string> aKeys, List<JSONNode> aItems)
			{
				keys = aKeys;
				items = aItems;
				index = -1;
			}

			public KeyValuePair<string, JSONNode> Current => new KeyValuePair<string, JSONNode>(keys?[index], items[index]);

			public bool MoveNext()
			{
				return items != null && ++index < items.Count;
			}
		}
	}
}
