using UnityEngine;
using UnityEngine.UI;

public class HUDFPS : MonoBehaviour
{
    /// <summary>
    /// Seconds between text refreshes; each refresh averages all frames counted since the last one.
    /// </summary>
    public float updateInterval = 0.5f;
    float accum = 0;
    int frames = 0;
    float timeleft;
    private Text guiText;

    // Use this for initialization
    void Start()
    {
        if (UserConfig.ShowFPS)
        {
            // Start disables the object itself when the counter is off, so Update never runs in
            // that case.
            this.gameObject.SetActive(true);
        }
        else
        {
            this.gameObject.SetActive(false);
        }

        // Get Text Component
        guiText = this.GetComponent<Text>();

        // check gameobject is valid
        if (!guiText)
        {
            Debug.Log("UtilityFramesPerSecond needs to be attached to a UI Text component!");
            enabled = false;
            return;
        }

        // Init seconds.
        timeleft = updateInterval;
    }

    // Update is called every frame.
    void Update()
    {
        // Count down left time.
        timeleft -= Time.unscaledDeltaTime;
        // The real frame time, so a time scale of 0 (a pause) neither stops the count nor gives 0/0.
        accum += 1.0f / Time.unscaledDeltaTime;
        ++frames;

        // time to display info.
        if (timeleft <= 0.0)
        {
            // Mean of the per-frame samples over the interval; frames is at least 1 here because
            // it was incremented above.
            var fps = accum / frames;
            guiText.text = System.String.Format("{0:F2} FPS", fps);

            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;
        }
    }
}
