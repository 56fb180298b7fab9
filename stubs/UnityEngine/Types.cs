// Stand-in for Unity's value types, statics, assets and small components that this project calls
// (Vector2/3, Color/Color32, Rect, Mathf, Random, Debug, Application, Screen, Resources, Animator...).
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public struct Vector2 {
		public float x;
		public float y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero { get { return new Vector2(0f, 0f); } }

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.x * f, a.y * f); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
	}

	public struct Vector3 {
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z = 0f) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
	}

	public struct Color {
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a = 1f) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }
		public static Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }

		public static Color operator +(Color p, Color q) { return new Color(p.r + q.r, p.g + q.g, p.b + q.b, p.a + q.a); }
		public static Color operator -(Color p, Color q) { return new Color(p.r - q.r, p.g - q.g, p.b - q.b, p.a - q.a); }
		public static Color operator *(Color p, float f) { return new Color(p.r * f, p.g * f, p.b * f, p.a * f); }
		public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
		public static implicit operator Color32(Color c) {
			return new Color32(byte255(c.r), byte255(c.g), byte255(c.b), byte255(c.a));
		}

		static byte byte255(float f) {
			return (byte)Math.Round(Mathf.Clamp(f, 0f, 1f) * 255f);
		}
	}

	public struct Color32 {
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public struct Rect {
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public Vector2 center { get { return new Vector2(x + width / 2, y + height / 2); } }

		public bool Contains(Vector2 point) {
			return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
		}
	}

	public static class Mathf {
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
		public static float Clamp(float value, float min, float max) { return Math.Max(min, Math.Min(max, value)); }
		public static int Clamp(int value, int min, int max) { return Math.Max(min, Math.Min(max, value)); }
	}

	public static class Random {
		static System.Random random = new System.Random();

		/** An int from min up to, not including, max. **/
		public static int Range(int min, int max) {
			return max > min ? random.Next(min, max) : min;
		}
	}

	/** Log lines go to standard error, apart from what the screen shows. **/
	public static class Debug {
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	public static class Application {
		public static int targetFrameRate;
		/** The folder the player file goes to; the host or a test sets it. **/
		public static string persistentDataPath { get; set; } = ".";
		/// <summary>
		/// Always true in this stub; in Unity it is false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }

		public static void Quit() {
			// Only sets a flag for FrameLoop to read and then returns; Unity's Quit closes the
			// running player.
			FrameLoop.QuitRequested = true;
		}

		public static void OpenURL(string url) {
			// Prints the address to standard output, where Unity's OpenURL opens it.
			Console.WriteLine("[open url] " + url);
		}
	}

	public static class Screen {
		/// <summary>
		/// Settable, with fixed defaults of 720 by 1280; Unity's Screen.width and height are
		/// read-only and report the real window.
		/// </summary>
		public static int width { get; set; } = 720;
		public static int height { get; set; } = 1280;
	}

	/** Reads the data files copied beside the program, in its Resources folder. **/
	public static class Resources {
		/** A TextAsset from "path.json", an AudioClip from another file of that name, else null. **/
		public static Object Load(string path) {
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			var name = Path.GetFileName(path);
			if (File.Exists(file + ".json")) {
				return new TextAsset { name = name, text = File.ReadAllText(file + ".json") };
			}
			var folder = Path.GetDirectoryName(file);
			if (Directory.Exists(folder) && Directory.GetFiles(folder, name + ".*").Length > 0) {
				return new AudioClip { name = name };
			}
			return null;
		}

		public static T Load<T>(string path) where T : Object {
			return Load(path) as T;
		}
	}

	public class Texture : Object { }

	public class Sprite : Object { }

	public class AudioClip : Object { }

	public class TextAsset : Object {
		public string text;
	}

	/** Keeps its parameters so the host and tests can read them; no clips play. **/
	public class Animator : Behaviour {
		Dictionary<string, bool> parameters = new Dictionary<string, bool>();

		/// <summary>
		/// A trigger stays true until ResetTrigger, since no state machine runs here; in Unity the
		/// transition that uses it clears it.
		/// </summary>
		public void SetTrigger(string name) { parameters[name] = true; }
		public void ResetTrigger(string name) { parameters[name] = false; }
		public void SetBool(string name, bool value) { parameters[name] = value; }

		public bool GetBool(string name) {
			bool value;
			parameters.TryGetValue(name, out value);
			return value;
		}

		internal override Component clone() {
			var copy = (Animator)base.clone();
			copy.parameters = new Dictionary<string, bool>(parameters);
			return copy;
		}
	}

	public class AnimationEvent { }

	public class Canvas : Behaviour { }

	/** The handle StartCoroutine gives back, for StopCoroutine. **/
	public class Coroutine { }

	public class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}
}
