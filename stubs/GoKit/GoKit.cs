// Stand-in for the GoKit tween library: a small working replacement written from this project's
// calls. Tweens move a named property or field of their target (Vector2, Vector3 or Color) frame by
// frame with an ease; one with no property is a timer. They run from a behaviour on an object named
// "GoKit", made on first use; destroying that object stops them all.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public enum GoEaseType { Linear, SineIn, SineInOut, BackIn, BackOut }

public class GoTweenConfig {
	internal class Property {
		public string name;
		public object value;
		public bool relative;
	}

	internal List<Property> properties = new List<Property>();
	internal GoEaseType easeType = GoEaseType.Linear;
	internal bool isFrom;

	GoTweenConfig add(string name, object value, bool relative = false) {
		properties.Add(new Property { name = name, value = value, relative = relative });
		return this;
	}

	public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false) {
		return add(propertyName, endValue, isRelative);
	}

	public GoTweenConfig colorProp(string propertyName, Color endValue) {
		return add(propertyName, endValue);
	}

	public GoTweenConfig position(Vector3 endValue) {
		return add("position", endValue);
	}

	public GoTweenConfig scale(float endValue) {
		return add("localScale", new Vector3(endValue, endValue, endValue));
	}

	public GoTweenConfig setEaseType(GoEaseType easeType) {
		this.easeType = easeType;
		return this;
	}

	/** The tween runs from the given value to the one the target has when it starts. **/
	public GoTweenConfig setIsFrom() {
		isFrom = true;
		return this;
	}
}

/** What Go runs: a tween, or a flow or chain of them. **/
public abstract class GoTweenBase {
	public bool autoRemoveOnComplete = true;
	internal float elapsed;

	internal abstract float duration { get; }

	/** Brings everything to its state at t seconds from the start, completing what ends on the way. **/
	internal abstract void seek(float t);

	public void play() {
		Go.add(this);
	}

	public void destroy() {
		Go.remove(this);
	}
}

public class GoTween : GoTweenBase {
	object target;
	float length;
	GoTweenConfig config;
	Action<GoTween> onComplete;
	object[] from;
	object[] to;
	bool started;
	bool completed;

	public GoTween(object target, float duration, GoTweenConfig config, Action<GoTween> onComplete = null) {
		this.target = target;
		this.length = duration;
		this.config = config;
		this.onComplete = onComplete;
	}

	internal override float duration { get { return length; } }

	internal override void seek(float t) {
		if (completed) {
			return;
		}
		var props = config.properties;
		if (!started) {
			started = true;
			var now = props.Select(p => get(p.name)).ToArray();
			var given = props.Select((p, i) => p.relative ? (object)((dynamic)now[i] + (dynamic)p.value) : p.value).ToArray();
			from = config.isFrom ? given : now;
			to = config.isFrom ? now : given;
		}
		float f = length > 0f && t < length ? ease(config.easeType, t / length) : 1f;
		for (int i = 0; i < props.Count; i++) {
			object value = f == 1f ? to[i] : (object)((dynamic)from[i] + ((dynamic)to[i] - (dynamic)from[i]) * f);
			set(props[i].name, value);
		}
		if (t >= length) {
			completed = true;
			if (onComplete != null) {
				onComplete(this);
			}
		}
	}

	object get(string name) {
		var property = target.GetType().GetProperty(name);
		return property != null ? property.GetValue(target) : target.GetType().GetField(name).GetValue(target);
	}

	void set(string name, object value) {
		var property = target.GetType().GetProperty(name);
		if (property != null) {
			property.SetValue(target, value);
		} else {
			target.GetType().GetField(name).SetValue(target, value);
		}
	}

	static float ease(GoEaseType type, float t) {
		const float back = 1.70158f;
		switch (type) {
			case GoEaseType.SineIn: return 1f - (float)Math.Cos(t * Math.PI / 2);
			case GoEaseType.SineInOut: return (1f - (float)Math.Cos(t * Math.PI)) / 2;
			case GoEaseType.BackIn: return t * t * ((back + 1) * t - back);
			case GoEaseType.BackOut: t -= 1; return t * t * ((back + 1) * t + back) + 1;
			default: return t;
		}
	}
}

public class GoTweenCollectionConfig {
	public int iterations = 1;
}

/** Tweens that each start at their own time from the start of the flow. Runs once: the project
 * asks for one iteration. **/
public class GoTweenFlow : GoTweenBase {
	List<KeyValuePair<float, GoTweenBase>> items = new List<KeyValuePair<float, GoTweenBase>>();

	public GoTweenFlow(GoTweenCollectionConfig config = null) {
	}

	public GoTweenFlow insert(float startTime, GoTweenBase tween) {
		items.Add(new KeyValuePair<float, GoTweenBase>(startTime, tween));
		return this;
	}

	internal override float duration {
		get { return items.Count == 0 ? 0f : items.Max(item => item.Key + item.Value.duration); }
	}

	internal override void seek(float t) {
		foreach (var item in items.Where(item => t >= item.Key)) {
			item.Value.seek(t - item.Key);
		}
	}
}

/** Tweens and delays one after another. **/
public class GoTweenChain : GoTweenFlow {
	float end;

	public GoTweenChain append(GoTweenBase tween) {
		insert(end, tween);
		end += tween.duration;
		return this;
	}

	public GoTweenChain appendDelay(float delay) {
		end += delay;
		return this;
	}

	internal override float duration { get { return end; } }
}

public class Go : MonoBehaviour {
	static Go runner;
	List<GoTweenBase> tweens = new List<GoTweenBase>();

	public static GoTween to(object target, float duration, GoTweenConfig config) {
		var tween = new GoTween(target, duration, config);
		tween.play();
		return tween;
	}

	internal static void add(GoTweenBase tween) {
		if (!runner) {
			runner = new GameObject("GoKit").AddComponent<Go>();
		}
		if (!runner.tweens.Contains(tween)) {
			runner.tweens.Add(tween);
		}
	}

	internal static void remove(GoTweenBase tween) {
		if (runner) {
			runner.tweens.Remove(tween);
		}
	}

	void Update() {
		foreach (var tween in tweens.ToList()) {
			tween.elapsed += Time.deltaTime;
			tween.seek(tween.elapsed);
			if (tween.elapsed >= tween.duration) {
				tweens.Remove(tween);
			}
		}
	}
}
