// Stand-in for Unity's UI (Unity is absent): UnityEngine.EventSystems.UIBehaviour, UnityEngine.Events (UnityEvent,
// UnityAction), Canvas, CanvasGroup, RectTransformUtility (real geometry), and UnityEngine.UI (Graphic,
// MaskableGraphic, Image, Text, Selectable, Button, ScrollRect). Nothing is drawn or laid out: each keeps the values
// set on it. UnityEvent calls its listeners.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent
	{
		readonly List<UnityAction> m_Listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { m_Listeners.Add(call); }
		public void RemoveListener(UnityAction call) { m_Listeners.Remove(call); }
		public void Invoke()
		{
			foreach (UnityAction call in m_Listeners.ToArray())
			{
				call();
			}
		}
	}
}

namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public float scaleFactor { get; set; } = 1f;
	}

	public class CanvasGroup : Behaviour
	{
	}

	public static class RectTransformUtility
	{
		// Whether the ray through the screen point (from the camera, or straight into an overlay canvas when there is
		// none) meets the rectangle's plane inside the rectangle.
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
			Vector3 normal = rect.rotation * Vector3.forward;
			float along = Dot(ray.direction, normal);
			if (Mathf.Abs(along) < 1e-6f)
			{
				return false;
			}
			float distance = Dot(rect.position - ray.origin, normal) / along;
			return rect.rect.Contains(rect.InverseTransformPoint(ray.origin + ray.direction * distance));
		}

		static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		static Material s_DefaultMaterial;
		Material m_Material;

		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public virtual Material material
		{
			get { return m_Material ?? (s_DefaultMaterial ?? (s_DefaultMaterial = new Material((Shader)null) { name = "Default UI Material" })); }
			set { m_Material = value; }
		}
	}

	public class MaskableGraphic : Graphic
	{
		public virtual void ParentMaskStateChanged() { }
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	public class Text : MaskableGraphic
	{
		public virtual string text { get; set; } = "";
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : Events.UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class ScrollRect : UIBehaviour
	{
		public bool horizontal { get; set; } = true;
		public bool inertia { get; set; } = true;
		public Vector2 velocity { get; set; }
		public float horizontalNormalizedPosition { get; set; }
		public float verticalNormalizedPosition { get; set; }
	}
}
