using UnityEngine;

/** Pages the level menu sideways, one screen of content per page. **/
public class ScrollSnap : MonoBehaviour {
	public RectTransform content;
	public int screens = 1;
	public bool isDragging = false;
	public bool isClickValid = true;

	/** Moves the content so that the page, kept within the pages there are, fills the view. **/
	public void scrollTo(int screen) {
		int page = Mathf.Clamp(screen, 0, screens - 1);
		content.anchorMin = new Vector2(-page, 0f);
		content.anchorMax = new Vector2(screens - page, 1f);
	}
}
