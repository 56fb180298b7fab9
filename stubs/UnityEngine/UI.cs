// Stand-in for Unity's UI, event system and events (UnityEngine.UI, UnityEngine.EventSystems,
// UnityEngine.Events, UnityEngine.SocialPlatforms): only the members this project calls.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class Graphic : Behaviour {
		public Color color = Color.white;
		public bool raycastTarget = true;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public class Text : Graphic {
		public string text = "";
	}

	public class Image : Graphic {
		public Sprite sprite;
	}

	public class RawImage : Graphic {
		public Texture texture;
	}

	public class Button : Behaviour {
		public bool interactable = true;
		public UnityEvent onClick = new UnityEvent();

		/** A click reaches onClick only while the button is active and interactable. **/
		public void OnPointerClick(PointerEventData eventData) {
			if (isActiveAndEnabled && interactable) {
				onClick.Invoke();
			}
		}

		internal override Component clone() {
			var copy = (Button)base.clone();
			copy.onClick = onClick.copy();
			return copy;
		}
	}

	public class Slider : Behaviour {
		float current;
		public float minValue = 0f;
		public float maxValue = 1f;
		public UnityEvent<float> onValueChanged = new UnityEvent<float>();

		/** Kept within minValue..maxValue; a change calls onValueChanged. **/
		public float value {
			get { return current; }
			set {
				var next = Mathf.Clamp(value, minValue, maxValue);
				if (next != current) {
					current = next;
					onValueChanged.Invoke(next);
				}
			}
		}
	}

	public class HorizontalLayoutGroup : Behaviour {
		/** Lays the active children side by side, each an equal share of the width. **/
		public void SetLayoutHorizontal() {
			var row = transform.children.Where(child => child.gameObject.activeSelf).Cast<RectTransform>().ToList();
			for (int i = 0; i < row.Count; i++) {
				row[i].anchorMin = new Vector2((float)i / row.Count, 0f);
				row[i].anchorMax = new Vector2((float)(i + 1) / row.Count, 1f);
				row[i].offsetMin = Vector2.zero;
				row[i].offsetMax = Vector2.zero;
			}
		}
	}
}

namespace UnityEngine.EventSystems {
	public class EventSystem : Behaviour {
		public static EventSystem current { get { return FindObjectsOfType<EventSystem>().FirstOrDefault(); } }

		/** The active graphics that take raycasts and hold the point, topmost (drawn last) first. **/
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
			raycastResults.Clear();
			foreach (var root in FrameLoop.sceneObjects().Where(go => !go.transform.parent)) {
				foreach (var graphic in root.GetComponentsInChildren<UI.Graphic>()) {
					if (graphic.enabled && graphic.raycastTarget && graphic.rectTransform.ScreenRect().Contains(eventData.position)) {
						raycastResults.Insert(0, new RaycastResult { gameObject = graphic.gameObject });
					}
				}
			}
		}
	}

	public class BaseEventData {
		public BaseEventData(EventSystem eventSystem) {
		}
	}

	public class PointerEventData : BaseEventData {
		public Vector2 position;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) {
		}
	}

	public struct RaycastResult {
		public GameObject gameObject;
	}

	public enum EventTriggerType { PointerDown = 2, PointerUp = 3 }

	public class EventTrigger : MonoBehaviour {
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		public class Entry {
			public EventTriggerType eventID;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> delegates = new List<Entry>();

		public void OnPointerDown(PointerEventData eventData) {
			execute(EventTriggerType.PointerDown, eventData);
		}

		public void OnPointerUp(PointerEventData eventData) {
			execute(EventTriggerType.PointerUp, eventData);
		}

		/** As the event system sends nothing to a disabled behaviour, a disabled trigger receives nothing. **/
		void execute(EventTriggerType id, BaseEventData eventData) {
			if (isActiveAndEnabled) {
				foreach (var entry in delegates.Where(e => e.eventID == id).ToList()) {
					entry.callback.Invoke(eventData);
				}
			}
		}

		internal override Component clone() {
			var copy = (EventTrigger)base.clone();
			copy.delegates = new List<Entry>(delegates);
			return copy;
		}
	}
}

namespace UnityEngine.Events {
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent {
		List<UnityAction> calls = new List<UnityAction>();

		public void AddListener(UnityAction call) { calls.Add(call); }
		public void Invoke() { calls.ToList().ForEach(call => call()); }

		internal UnityEvent copy() {
			var events = new UnityEvent();
			events.calls.AddRange(calls);
			return events;
		}
	}

	public class UnityEvent<T0> {
		List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void Invoke(T0 arg0) { calls.ToList().ForEach(call => call(arg0)); }
	}
}

namespace UnityEngine.SocialPlatforms {
	/** Game.cs imports this namespace and uses nothing from it; this type keeps the import valid. **/
	public interface ILocalUser { }
}
