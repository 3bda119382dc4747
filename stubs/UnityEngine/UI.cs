// Stand-in for the Unity engine's UI (UnityEngine.UI). Nothing is drawn; the components keep their values.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		Color m_Color = Color.white;
		Material m_Material;

		public Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual Material material { get { return m_Material ?? (m_Material = new Material()); } set { m_Material = value; } }
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		Sprite m_Sprite;
		float m_FillAmount = 1f;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		Texture m_Texture;

		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}

	public class Text : MaskableGraphic
	{
		string m_Text = "";

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	public class Selectable : UIBehaviour
	{
		bool m_Interactable = true;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
	}

	public class Button : Selectable
	{
	}

	public class InputField : Selectable
	{
		string m_Text = "";

		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	public class Slider : Selectable
	{
		float m_MinValue;
		float m_MaxValue = 1f;
		float m_Value;

		public float minValue { get { return m_MinValue; } set { m_MinValue = value; this.value = m_Value; } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }
		// A change of value calls the listeners the scene linked.
		public virtual float value {
			get { return m_Value; }
			set { float v = Mathf.Clamp(value, m_MinValue, m_MaxValue); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); }
		}
		public SliderEvent onValueChanged = new SliderEvent();

		public class SliderEvent
		{
			System.Action<float> m_Calls;
			public void AddListener(System.Action<float> call) { m_Calls += call; }
			public void Invoke(float v) { if (m_Calls != null) m_Calls(v); }
		}
	}

	public class Toggle : Selectable
	{
		bool m_IsOn = true;

		/// <summary>
		/// Setting isOn calls no listener; Unity's Toggle sends onValueChanged.
		/// </summary>
		public bool isOn { get { return m_IsOn; } set { m_IsOn = value; } }
	}

	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		bool m_Vertical = true;
		float m_Horizontal;
		float m_VerticalPosition = 1f;

		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public float horizontalNormalizedPosition { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public float verticalNormalizedPosition { get { return m_VerticalPosition; } set { m_VerticalPosition = value; } }

		/// <summary>
		/// Dragging does nothing here; Unity's ScrollRect moves its content.
		/// </summary>
		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData) { }
		public virtual void OnEndDrag(PointerEventData eventData) { }
	}
}
