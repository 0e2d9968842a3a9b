// Stand-in for the engine's UnityEngine.UI graphics (Graphic, Text, Image, RawImage): their values as state; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color _Color = Color.white;
		[SerializeField] Material _Material;

		public Color color { get { return _Color; } set { _Color = value; } }
		public Material material { get { return _Material; } set { _Material = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		// Fades the drawn alpha and marks the graphic for redrawing: nothing is drawn here.
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
		public void SetAllDirty() { }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string _Text = "";
		[SerializeField] Font _Font;

		public string text { get { return _Text; } set { _Text = value; } }
		public Font font { get { return _Font; } set { _Font = value; } }
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite _Sprite;
		[SerializeField] float _FillAmount = 1f;

		public Sprite sprite { get { return _Sprite; } set { _Sprite = value; } }
		public float fillAmount { get { return _FillAmount; } set { _FillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture _Texture;

		public Texture texture { get { return _Texture; } set { _Texture = value; } }
	}
}
