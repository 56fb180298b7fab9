using UnityEngine;

/** One live T for the whole run: the one in the scene, or a new object kept across scene loads. **/
public class UnitySingletonPersistent<T> : MonoBehaviour where T : MonoBehaviour, new() {
	public static T Instance {
		get {
			T[] found = FindObjectsOfType<T>();
			if (found.Length > 0) {
				return found[0];
			}
			var obj = new GameObject(typeof(T).Name);
			DontDestroyOnLoad(obj);
			return obj.AddComponent<T>();
		}
	}
}
