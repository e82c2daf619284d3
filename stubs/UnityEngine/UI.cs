// Stand-in for Unity's UI: Graphic, Text, Image, Slider and layout groups hold their values;
// nothing is drawn or laid out. UnityEngine.Events holds the UnityAction delegates.
namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);
}

namespace UnityEngine.UI
{
	using UnityEngine.EventSystems;

	public class Graphic : UIBehaviour
	{
		static Material defaultMaterial;

		public Color color = Color.white;
		public bool raycastTarget = true;
		[SerializeField]
		Material m_Material;

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public Material material
		{
			get { return m_Material ?? defaultMaterial ?? (defaultMaterial = new Material("Default UI Material")); }
			set { m_Material = value; }
		}
	}

	public class Text : Graphic
	{
		public string text = string.Empty;
		public Font font;
		public int fontSize = 14;
		public TextAnchor alignment;
		public HorizontalWrapMode horizontalOverflow;
		public VerticalWrapMode verticalOverflow;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class Slider : UIBehaviour
	{
		/// <summary>
		/// A plain field with no clamping and no change event, unlike Unity's Slider, whose setter
		/// clamps between minValue and maxValue and invokes onValueChanged.
		/// </summary>
		public float value;
	}

	public class HorizontalOrVerticalLayoutGroup : UIBehaviour
	{
		public bool childForceExpandWidth = true;
		public bool childForceExpandHeight = true;
		public TextAnchor childAlignment;
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
