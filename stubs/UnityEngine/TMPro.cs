// Stand-in for TextMesh Pro (TMPro; Unity is absent): TMP_Text, TextMeshProUGUI, TextMeshPro, InlineGraphic,
// InlineGraphicManager and TMP_TextInfo as called. Nothing is drawn: the text keeps what is set; SetText fills {0},
// {1}, {2} with its numbers.
using System.Globalization;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_TextInfo
	{
		// No font is loaded, so no character can be found missing from one.
		public bool containsMissingCharacters { get { return false; } }
	}

	public class TMP_Text : MaskableGraphic
	{
		public virtual string text { get; set; } = "";
		public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();

		public void SetText(string text) { this.text = text; }
		public void SetText(string text, float arg0) { SetText(text, arg0, 0f, 0f); }
		public void SetText(string text, float arg0, float arg1) { SetText(text, arg0, arg1, 0f); }
		public void SetText(string text, float arg0, float arg1, float arg2)
		{
			this.text = string.Format(CultureInfo.InvariantCulture, text, arg0, arg1, arg2);
		}
		public void ForceMeshUpdate() { }
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TextMeshPro : TMP_Text
	{
	}

	public class InlineGraphic : MaskableGraphic
	{
	}

	public class InlineGraphicManager : UnityEngine.MonoBehaviour
	{
	}
}
