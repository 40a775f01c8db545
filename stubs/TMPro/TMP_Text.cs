// Stand-in for TMPro (TextMesh Pro): text components as holders of their text and settings (no mesh).
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected float m_fontSize = 36f;

		public virtual string text
		{
			get { return m_text; }
			set
			{
				if (m_text == value)
					return;
				m_text = value;
				SetVerticesDirty();
			}
		}

		public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }

		// "{0}" takes the number; "{0:2}" takes it with two decimals.
		public void SetText(string text, float arg0)
		{
			this.text = Regex.Replace(text ?? string.Empty, @"\{0(?::(\d))?\}", m =>
				m.Groups[1].Success ? arg0.ToString("F" + m.Groups[1].Value, CultureInfo.InvariantCulture) : arg0.ToString(CultureInfo.InvariantCulture));
		}

		// The mesh is not built here; there is nothing to update.
		public void ForceMeshUpdate() {}
	}

	public class TextMeshProUGUI : TMP_Text {}
}
