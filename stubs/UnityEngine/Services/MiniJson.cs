// Stand-in for Unity IAP's MiniJson: a small real JSON decoder. Objects become Dictionary<string, object>,
// arrays List<object>, integers long, other numbers double; invalid JSON gives null.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine.Purchasing
{
	public static class MiniJson
	{
		public static object JsonDecode (string json)
		{
			if (json == null) return null;
			int i = 0;
			try
			{
				object value = Parse (json, ref i);
				SkipSpace (json, ref i);
				return i == json.Length ? value : null;
			}
			catch (System.FormatException) { return null; }
			catch (System.IndexOutOfRangeException) { return null; }
		}

		static void SkipSpace (string s, ref int i) { while (i < s.Length && char.IsWhiteSpace (s[i])) i++; }

		static object Parse (string s, ref int i)
		{
			SkipSpace (s, ref i);
			char c = s[i];
			if (c == '{')
			{
				var obj = new Dictionary<string, object> ();
				i++; SkipSpace (s, ref i);
				if (s[i] == '}') { i++; return obj; }
				while (true)
				{
					SkipSpace (s, ref i);
					if (s[i] != '"') throw new System.FormatException ();
					string key = ParseString (s, ref i);
					SkipSpace (s, ref i);
					if (s[i++] != ':') throw new System.FormatException ();
					obj[key] = Parse (s, ref i);
					SkipSpace (s, ref i);
					if (s[i] == ',') { i++; continue; }
					if (s[i++] == '}') return obj;
					throw new System.FormatException ();
				}
			}
			if (c == '[')
			{
				var list = new List<object> ();
				i++; SkipSpace (s, ref i);
				if (s[i] == ']') { i++; return list; }
				while (true)
				{
					list.Add (Parse (s, ref i));
					SkipSpace (s, ref i);
					if (s[i] == ',') { i++; continue; }
					if (s[i++] == ']') return list;
					throw new System.FormatException ();
				}
			}
			if (c == '"') return ParseString (s, ref i);
			if (Word (s, ref i, "true")) return true;
			if (Word (s, ref i, "false")) return false;
			if (Word (s, ref i, "null")) return null;
			int start = i;
			while (i < s.Length && "+-.eE0123456789".IndexOf (s[i]) >= 0) i++;
			string number = s.Substring (start, i - start);
			long integer;
			if (long.TryParse (number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out integer)) return integer;
			return double.Parse (number, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		static bool Word (string s, ref int i, string word)
		{
			if (string.CompareOrdinal (s, i, word, 0, word.Length) != 0) return false;
			i += word.Length;
			return true;
		}

		static string ParseString (string s, ref int i)
		{
			var sb = new StringBuilder ();
			i++;
			while (s[i] != '"')
			{
				char c = s[i++];
				if (c != '\\') { sb.Append (c); continue; }
				c = s[i++];
				switch (c)
				{
					case 'b': sb.Append ('\b'); break;
					case 'f': sb.Append ('\f'); break;
					case 'n': sb.Append ('\n'); break;
					case 'r': sb.Append ('\r'); break;
					case 't': sb.Append ('\t'); break;
					case 'u': sb.Append ((char)int.Parse (s.Substring (i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture)); i += 4; break;
					default: sb.Append (c); break;
				}
			}
			i++;
			return sb.ToString ();
		}
	}
}
