using UnityEngine;

public class AnimationFinished : MonoBehaviour {

	// Use this for initialization
	void Start () { }
	// Update is called once per frame
	void Update () { }

	/// <summary>
	/// Called from an animation event. It needs an Animator on this GameObject.
	/// </summary>
	public void SetAnimationFinishedTrigger(AnimationEvent ae){
		GetComponent<Animator>().SetTrigger("AnimationFinished");
	}

}
