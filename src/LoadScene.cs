/*
 * Shows loading progress while scene build index 1 loads asynchronously. Start begins the load,
 * and Update mirrors AsyncOperation.progress on a slider and a percent label, switching to 100%
 * once isDone is true.
 */
using UnityEngine;

public class LoadScene : MonoBehaviour
{
    private UISlider progressSlider;
    private UILabel progressLabel;
    private AsyncOperation asyncOp = null;

	// Use this for initialization
	void Start ()
    {
        this.progressSlider = GameObject.Find("StartLoadProgress").GetComponent<UISlider>();
        this.progressLabel = GameObject.Find("StartLoadLabel").GetComponent<UILabel>();

        this.asyncOp = Application.LoadLevelAsync(1);
	}

    void Update()
    {
        if (this.asyncOp != null)
        {
            if (!this.asyncOp.isDone)
            {
                // A progress of 0.456 becomes 45.6 and shows rounded as 46%.
                float perc = this.asyncOp.progress * 100.0f;
                this.progressLabel.text = Mathf.RoundToInt(perc) + "%";

                this.progressSlider.value = this.asyncOp.progress;
            }
            else
            {
                this.progressLabel.text = "100%";
                this.progressSlider.value = 1.0f;
            }
        }
    }
}
