// Stand-in of the Unity engine for running the game here: the UI components and the event system
// the scripts use. Nothing is drawn; the host reads their values.
using System;

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = "";
		public Color color = Color.white;
	}

	public class Image : Behaviour { }

	/// <summary>
	/// The value stays within minValue..maxValue; a change calls the handler the scene wires.
	/// </summary>
	public class Slider : Behaviour
	{
		public float minValue = 0f;
		public float maxValue = 1f;
		[SerializeField] private float m_Value;
		public Action<float> onValueChanged;

		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (v != m_Value)
				{
					m_Value = v;
					if (onValueChanged != null)
					{
						onValueChanged(v);
					}
				}
			}
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : Behaviour
	{
		/// <summary>
		/// Set by the host while its pointer is on the UI.
		/// </summary>
		public static bool PointerOnUI;

		public static EventSystem current { get { return (EventSystem)Object.FindObjectOfType(typeof(EventSystem)); } }

		public bool IsPointerOverGameObject() { return PointerOnUI; }
	}

	public class PointerEventData
	{
		public PointerEventData(EventSystem eventSystem) { }
	}

	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}

namespace AOT
{
	/// <summary>
	/// Marks a static method that native code calls back, for ahead-of-time compiling.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute(Type type) { }
	}
}
