// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, RectTransform): only the members this project calls, behaving as Unity
// documents them. It is not Unity; FrameLoop runs the frames.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;
		string objectName;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		/** As in Unity, a destroyed object is false and compares equal to null. **/
		public static implicit operator bool(Object obj) {
			return !ReferenceEquals(obj, null) && !obj.destroyed;
		}

		public static bool operator ==(Object a, Object b) {
			if (!a || !b) {
				return !a && !b;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public override bool Equals(object other) {
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		/** Deep-copies a game object with its children and components, named "Name(Clone)". **/
		public static Object Instantiate(Object original) {
			var copy = ((GameObject)original).cloneTree();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		public static void Destroy(Object obj) {
			if (obj) {
				var go = (GameObject)obj;
				go.transform.SetParent(null);
				go.markDestroyed();
			}
		}

		public static T[] FindObjectsOfType<T>() where T : Object {
			return FrameLoop.sceneObjects().Where(go => go.activeInHierarchy)
				.SelectMany(go => go.components.OfType<T>()).ToArray();
		}

		/** There are no scene loads here, so every object already survives. **/
		public static void DontDestroyOnLoad(Object target) {
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool isAsset;
		bool active = true;
		public string tag = "Untagged";

		public GameObject(string name = "New Game Object") : this(name, new RectTransform()) {
		}

		GameObject(string name, Transform transform) {
			this.name = name;
			this.transform = attach(transform);
			FrameLoop.objects.Add(this);
		}

		public Transform transform { get; private set; }

		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy {
			get { return active && (!transform.parent || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			active = value;
		}

		T attach<T>(T component) where T : Component {
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T AddComponent<T>() where T : Component, new() {
			return attach(new T());
		}

		public T GetComponent<T>() {
			return components.OfType<T>().FirstOrDefault();
		}

		public T GetComponentInChildren<T>() {
			return GetComponentsInChildren<T>(false).FirstOrDefault();
		}

		/** This object's components and its children's, depth first. **/
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var found = new List<T>();
			collect(found, includeInactive);
			return found.ToArray();
		}

		void collect<T>(List<T> found, bool includeInactive) {
			if (includeInactive || activeInHierarchy) {
				found.AddRange(components.OfType<T>());
				foreach (var child in transform.children) {
					child.gameObject.collect(found, includeInactive);
				}
			}
		}

		/** The first active object with this name. **/
		public static GameObject Find(string name) {
			return FrameLoop.sceneObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
		}

		internal GameObject cloneTree() {
			var copy = new GameObject(name, (Transform)transform.clone()) { tag = tag, active = active };
			foreach (var component in components.Skip(1)) {
				copy.attach(component.clone());
			}
			foreach (var child in transform.children) {
				child.gameObject.cloneTree().transform.SetParent(copy.transform, false);
			}
			return copy;
		}

		internal void markDestroyed() {
			destroyed = true;
			foreach (var component in components) {
				component.destroyed = true;
			}
			foreach (var child in transform.children) {
				child.gameObject.markDestroyed();
			}
		}

		internal GameObject root() {
			return transform.parent ? transform.parent.gameObject.root() : this;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() {
			return gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>() {
			return gameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			return gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		/** The copy Instantiate gives to the new object; lists and events are copied, not shared. **/
		internal virtual Component clone() {
			return (Component)MemberwiseClone();
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
		public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;

		/** Calls the parameterless method of that name after the delay, private ones too. **/
		public void Invoke(string methodName, float time) {
			FrameLoop.invokes.Add(new FrameLoop.Call { owner = this, method = methodName, due = Time.time + time });
		}

		public Coroutine StartCoroutine(IEnumerator routine) {
			var started = new FrameLoop.Routine { owner = this, steps = routine };
			started.advance();
			return started;
		}

		public void StopCoroutine(Coroutine routine) {
			((FrameLoop.Routine)routine).stop();
		}

		internal override Component clone() {
			var copy = (MonoBehaviour)base.clone();
			copy.started = false;
			return copy;
		}
	}

	public class Transform : Component {
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get { return parentTransform; } set { SetParent(value); } }

		public Vector3 position {
			get { return parentTransform ? parentTransform.position + localPosition : localPosition; }
			set { localPosition = parentTransform ? value - parentTransform.position : value; }
		}

		public void SetParent(Transform newParent, bool worldPositionStays = true) {
			var world = position;
			if (parentTransform) {
				parentTransform.children.Remove(this);
			}
			parentTransform = newParent;
			if (newParent) {
				newParent.children.Add(this);
			}
			if (worldPositionStays) {
				position = world;
			}
		}

		/** The descendant at a path of child names such as "a/b", or null. **/
		public Transform Find(string path) {
			var found = this;
			foreach (var part in path.Split('/')) {
				found = found.children.FirstOrDefault(child => child.name == part);
				if (!found) {
					return null;
				}
			}
			return found;
		}

		public Transform FindChild(string name) {
			return Find(name);
		}

		public void SetAsFirstSibling() {
			parentTransform.children.Remove(this);
			parentTransform.children.Insert(0, this);
		}

		public void SetAsLastSibling() {
			parentTransform.children.Remove(this);
			parentTransform.children.Add(this);
		}

		internal override Component clone() {
			var copy = (Transform)base.clone();
			copy.parentTransform = null;
			copy.children = new List<Transform>();
			return copy;
		}
	}

	/** Every object here is a UI object, so each has a RectTransform; new ones fill their parent. **/
	public class RectTransform : Transform {
		public Vector2 anchorMin = Vector2.zero;
		public Vector2 anchorMax = new Vector2(1f, 1f);
		public Vector2 offsetMin;
		public Vector2 offsetMax;

		/** The pivot is the centre, so the anchored position lies midway between the offsets. **/
		public Vector2 anchoredPosition {
			get { return (offsetMin + offsetMax) * 0.5f; }
			set {
				var move = value - anchoredPosition;
				offsetMin += move;
				offsetMax += move;
			}
		}

		public Rect rect {
			get {
				var area = ScreenRect();
				return new Rect(-area.width / 2, -area.height / 2, area.width, area.height);
			}
		}

		/** The rectangle on the screen, from the anchors and offsets of this and each parent; a root
		 * object fills the screen. Scale is not applied. **/
		public Rect ScreenRect() {
			var up = parent as RectTransform;
			var outer = up ? up.ScreenRect() : new Rect(0, 0, Screen.width, Screen.height);
			float x0 = outer.x + outer.width * anchorMin.x + offsetMin.x;
			float y0 = outer.y + outer.height * anchorMin.y + offsetMin.y;
			float x1 = outer.x + outer.width * anchorMax.x + offsetMax.x;
			float y1 = outer.y + outer.height * anchorMax.y + offsetMax.y;
			return new Rect(x0, y0, x1 - x0, y1 - y0);
		}
	}
}
