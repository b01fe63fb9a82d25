// Stand-in for TextMesh Pro (TMPro): text components that hold their text, colour and style; nothing
// is drawn.
using System;
using UnityEngine.UI;

namespace TMPro
{
	[Flags]
	public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

	public abstract class TMP_Text : Graphic
	{
		string _text = "";

		public virtual string text { get { return _text; } set { _text = value ?? ""; } }
		public FontStyles fontStyle { get; set; }
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TMP_InputField : Selectable
	{
		string _text = "";

		public string text { get { return _text; } set { _text = value ?? ""; } }
	}
}
