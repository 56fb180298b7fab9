// Stand-in for the Unity player's frame loop, Time and Input. The host (the example, or a test)
// drives it: each Step is one frame of 1/60 s.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class FrameLoop {
		internal class Call {
			public MonoBehaviour owner;
			public string method;
			public float due;
		}

		internal class Routine : Coroutine {
			public MonoBehaviour owner;
			public IEnumerator steps;
			int frame;
			float resumeAt;

			/** Runs to the next yield: null waits a frame, WaitForSeconds its time. **/
			public void advance() {
				routines.Remove(this);
				if (owner && steps.MoveNext()) {
					var wait = steps.Current as WaitForSeconds;
					frame = FrameLoop.frame + 1;
					resumeAt = wait != null ? Time.time + wait.seconds : 0f;
					routines.Add(this);
				}
			}

			public void stop() {
				routines.Remove(this);
			}

			public bool due { get { return FrameLoop.frame >= frame && Time.time >= resumeAt; } }
		}

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Call> invokes = new List<Call>();
		static List<Routine> routines = new List<Routine>();
		static List<Action> later = new List<Action>();
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static int frame;

		/** Set by Application.Quit: the host stops. **/
		public static bool QuitRequested { get; internal set; }

		/** Raised by Reset, so stand-ins outside the engine drop their state too. **/
		internal static event Action Cleared;

		internal static IEnumerable<GameObject> sceneObjects() {
			return objects.Where(go => !go.destroyed && !go.root().isAsset).ToList();
		}

		/** Takes an object out of the scene, as a prefab asset that Instantiate copies from. **/
		public static void MakeAsset(GameObject prefab) {
			prefab.isAsset = true;
		}

		/** Runs an action on the next frame: the stand-ins answer there, never inside the call. **/
		internal static void Later(Action action) {
			later.Add(action);
		}

		/** One frame: answers due from the last one, Start before a behaviour's first Update, Update,
		 * due Invoke calls, coroutines, then the one-frame input is cleared. **/
		public static void Step() {
			frame++;
			Time.deltaTime = Time.timeScale / 60f;
			Time.time += Time.deltaTime;
			objects.RemoveAll(go => go.destroyed);
			var answers = later;
			later = new List<Action>();
			answers.ForEach(answer => answer());

			var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
			foreach (var behaviour in behaviours.Where(b => !b.started)) {
				if (behaviour && behaviour.isActiveAndEnabled) {
					behaviour.started = true;
					call(behaviour, "Start");
				}
			}
			foreach (var behaviour in behaviours.Where(b => b.started)) {
				if (behaviour && behaviour.isActiveAndEnabled) {
					call(behaviour, "Update");
				}
			}
			foreach (var due in invokes.Where(i => i.due <= Time.time).OrderBy(i => i.due).ToList()) {
				invokes.Remove(due);
				if (due.owner) {
					call(due.owner, due.method);
				}
			}
			foreach (var routine in routines.Where(r => r.due).ToList()) {
				routine.advance();
			}
			Input.clear();
		}

		/** Runs the frames of that many seconds. **/
		public static void Run(float seconds) {
			for (float t = 0f; t < seconds; t += 1f / 60f) {
				Step();
			}
		}

		/** Sends OnApplicationPause to the active behaviours, as the player does on a pause or resume. **/
		public static void Pause(bool paused) {
			foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>()) {
				call(behaviour, "OnApplicationPause", paused);
			}
		}

		/** Clears the whole world: objects, pending calls, time and input. **/
		public static void Reset() {
			foreach (var go in objects) {
				go.markDestroyed();
			}
			objects.Clear();
			invokes.Clear();
			routines.Clear();
			later.Clear();
			frame = 0;
			Time.time = 0f;
			Time.timeScale = 1f;
			Input.clear();
			QuitRequested = false;
			if (Cleared != null) {
				Cleared();
			}
		}

		/** Calls a message method such as Update by name, private ones too, as Unity does. **/
		static void call(MonoBehaviour behaviour, string name, params object[] args) {
			var key = behaviour.GetType() + "." + name + "/" + args.Length;
			MethodInfo method;
			if (!methods.TryGetValue(key, out method)) {
				var types = args.Select(arg => arg.GetType()).ToArray();
				for (var type = behaviour.GetType(); method == null && type != null; type = type.BaseType) {
					method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
						| BindingFlags.DeclaredOnly, null, types, null);
				}
				methods[key] = method;
			}
			if (method != null) {
				method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
		}
	}

	public static class Time {
		public static float deltaTime { get; internal set; } = 1f / 60f;
		public static float unscaledDeltaTime { get { return 1f / 60f; } }
		public static float time { get; internal set; }
		public static float timeScale { get; set; } = 1f;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { Escape = 27 }

	public struct Touch {
		public TouchPhase phase;
		public Vector2 position;
	}

	public static class Input {
		static Touch[] current = new Touch[0];
		static KeyCode? released;

		public static int touchCount { get { return current.Length; } }
		public static Touch[] touches { get { return current; } }
		public static Vector3 mousePosition { get; private set; }

		public static bool GetKeyUp(KeyCode key) {
			return released == key;
		}

		/** For the host: one touch for the coming frame; the mouse position follows it. **/
		public static void SetTouch(TouchPhase phase, Vector2 position) {
			current = new[] { new Touch { phase = phase, position = position } };
			mousePosition = position;
		}

		/** For the host: a key released in the coming frame. **/
		public static void SetKeyUp(KeyCode key) {
			released = key;
		}

		internal static void clear() {
			current = new Touch[0];
			released = null;
		}
	}
}
