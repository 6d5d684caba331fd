/*
 * Turns JSON text into a JSONNode tree by recursive descent over one string, with a position index
 * shared by ref. Helpers move pos past what they consume, and bad input throws a FormatException
 * that names the position. ParseValue branches on the first non-whitespace character and recurses
 * for object members and array items. Strings come back unescaped, and numbers come back as their
 * checked source text.
 */
using System;
using System.Globalization;
using System.Text;
using Il2CppDummyDll;

namespace Garnodor.Analytics
{
	[Token(Token = "0x2000023")]
	public static class JSON
	{
		/// <summary>
		/// true and false become JSONBool, every other value a JSONObject. Null, empty or
		/// whitespace-only text gives an empty object; malformed text throws FormatException.
		/// </summary>
		[Token(Token = "0x600017F")]
		[Address(RVA = "0x43349C", Offset = "0x43349C", VA = "0x43349C")]
		public static JSONNode Parse(string aJSON)
		{
			int pos = 0;
			// Null becomes "" here so the whitespace scan is harmless, and the null test below
			// runs before aJSON.Length is read.
			SkipWhitespace(aJSON ?? "", ref pos);
			if (aJSON == null || pos == aJSON.Length)
			{
				return new JSONObject();
			}
			JSONNode result = ParseValue(aJSON, ref pos);
			SkipWhitespace(aJSON, ref pos);
			// Leftover text is an error rather than being ignored: for "1 2", parsing stops at
			// position 2 and throws.
			if (pos != aJSON.Length)
			{
				throw Error("unexpected text after the value", pos);
			}
			return result;
		}

		private static JSONNode ParseValue(string s, ref int pos)
		{
			SkipWhitespace(s, ref pos);
			if (pos >= s.Length)
			{
				throw Error("unexpected end of text", pos);
			}
			char c = s[pos];
			if (c == '{')
			{
				JSONObject jsonObject = new JSONObject();
				pos++;
				// TryConsume skips whitespace, so "{ }" is also an empty object; in {"a":1,} the
				// key check after the comma fails.
				if (TryConsume(s, ref pos, '}'))
				{
					return jsonObject;
				}
				do
				{
					SkipWhitespace(s, ref pos);
					if (pos >= s.Length || s[pos] != '"')
					{
						throw Error("expected a string key", pos);
					}
					string key = ParseString(s, ref pos);
					if (!TryConsume(s, ref pos, ':'))
					{
						throw Error("expected ':'", pos);
					}
					jsonObject.AddNode(key, ParseValue(s, ref pos));
				}
				while (TryConsume(s, ref pos, ','));
				if (!TryConsume(s, ref pos, '}'))
				{
					throw Error("expected ',' or '}'", pos);
				}
				return jsonObject;
			}
			if (c == '[')
			{
				JSONObject jsonArray = new JSONObject(JSONNodeType.Array, null);
				pos++;
				if (TryConsume(s, ref pos, ']'))
				{
					return jsonArray;
				}
				do
				{
					// In [1,], the slot after the comma reaches ParseValue at ']' and fails as an
					// unexpected character.
					jsonArray.AddItem(ParseValue(s, ref pos));
				}
				while (TryConsume(s, ref pos, ','));
				if (!TryConsume(s, ref pos, ']'))
				{
					throw Error("expected ',' or ']'", pos);
				}
				return jsonArray;
			}
			if (c == '"')
			{
				return new JSONObject(JSONNodeType.String, ParseString(s, ref pos));
			}
			// A leading '+' or '.' falls through to the final error; ParseNumber checks the rest
			// of the number grammar.
			if (c == '-' || (c >= '0' && c <= '9'))
			{
				return new JSONObject(JSONNodeType.Number, ParseNumber(s, ref pos));
			}
			// Literals are case-sensitive and have no word-boundary check: "True" fails, and
			// "truex" yields true and then fails on the leftover x.
			if (TryLiteral(s, ref pos, "true"))
			{
				return new JSONBool(true);
			}
			if (TryLiteral(s, ref pos, "false"))
			{
				return new JSONBool(false);
			}
			if (TryLiteral(s, ref pos, "null"))
			{
				return new JSONObject(JSONNodeType.NullValue, null);
			}
			throw Error("unexpected character '" + c + "'", pos);
		}

		/// <summary>
		/// Reads a quoted string starting at its opening quote and returns the unescaped text.
		/// </summary>
		private static string ParseString(string s, ref int pos)
		{
			StringBuilder stringBuilder = new StringBuilder();
			pos++;
			while (true)
			{
				if (pos >= s.Length)
				{
					throw Error("unterminated string", pos);
				}
				char c = s[pos++];
				if (c == '"')
				{
					return stringBuilder.ToString();
				}
				// Raw characters below space, such as a literal newline, must arrive escaped.
				if (c < ' ')
				{
					throw Error("control character in string", pos - 1);
				}
				if (c != '\\')
				{
					stringBuilder.Append(c);
					continue;
				}
				if (pos >= s.Length)
				{
					throw Error("unterminated string", pos);
				}
				char e = s[pos++];
				switch (e)
				{
				case '"':
				case '\\':
				case '/':
					stringBuilder.Append(e);
					break;
				case 'b':
					stringBuilder.Append('\b');
					break;
				case 'f':
					stringBuilder.Append('\f');
					break;
				case 'n':
					stringBuilder.Append('\n');
					break;
				case 'r':
					stringBuilder.Append('\r');
					break;
				case 't':
					stringBuilder.Append('\t');
					break;
				case 'u':
					int code;
					if (pos + 4 > s.Length || !int.TryParse(s.AsSpan(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
					{
						throw Error("bad \\u escape", pos - 2);
					}
					stringBuilder.Append((char)code);
					pos += 4;
					break;
				default:
					throw Error("bad escape '\\" + e + "'", pos - 2);
				}
			}
		}

		/// <summary>
		/// Checks the number grammar and returns its text unchanged.
		/// </summary>
		private static string ParseNumber(string s, ref int pos)
		{
			int start = pos;
			if (s[pos] == '-')
			{
				pos++;
			}
			// A leading zero stands alone: "012" reads "0", and the remaining "12" fails as
			// trailing text.
			if (pos < s.Length && s[pos] == '0')
			{
				pos++;
			}
			else if (SkipDigits(s, ref pos) == 0)
			{
				throw Error("bad number", start);
			}
			if (pos < s.Length && s[pos] == '.')
			{
				pos++;
				if (SkipDigits(s, ref pos) == 0)
				{
					throw Error("bad number", start);
				}
			}
			// An exponent needs at least one digit after its optional sign: "1e+5" passes, but
			// "1e" does not.
			if (pos < s.Length && (s[pos] == 'e' || s[pos] == 'E'))
			{
				pos++;
				if (pos < s.Length && (s[pos] == '+' || s[pos] == '-'))
				{
					pos++;
				}
				if (SkipDigits(s, ref pos) == 0)
				{
					throw Error("bad number", start);
				}
			}
			return s.Substring(start, pos - start);
		}

		private static int SkipDigits(string s, ref int pos)
		{
			int start = pos;
			while (pos < s.Length && s[pos] >= '0' && s[pos] <= '9')
			{
				pos++;
			}
			return pos - start;
		}

		private static bool TryLiteral(string s, ref int pos, string word)
		{
			// Fails early when fewer characters remain than the word has, e.g. "tru" at the end of
			// s when checking for "true".
			if (s.Length - pos < word.Length || string.CompareOrdinal(s, pos, word, 0, word.Length) != 0)
			{
				return false;
			}
			pos += word.Length;
			return true;
		}

		private static bool TryConsume(string s, ref int pos, char c)
		{
			SkipWhitespace(s, ref pos);
			if (pos < s.Length && s[pos] == c)
			{
				pos++;
				return true;
			}
			return false;
		}

		private static void SkipWhitespace(string s, ref int pos)
		{
			// Only the four JSON whitespace characters count; a non-breaking space ends up as an
			// unexpected-character error.
			while (pos < s.Length && (s[pos] == ' ' || s[pos] == '\t' || s[pos] == '\n' || s[pos] == '\r'))
			{
				pos++;
			}
		}

		/// <summary>
		/// Returns the exception so callers write throw Error(...), which lets the compiler see
		/// that those paths end.
		/// </summary>
		private static FormatException Error(string message, int pos)
		{
			return new FormatException("Invalid JSON at position " + pos + ": " + message);
		}
	}
}
