/*
 * Starts loading the scene named in sceneName asynchronously when Start runs. Each frame until the
 * load finishes, it shows the load progress on a slider and as a percentage text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneLoader : MonoBehaviour {

    [SerializeField]
    private string sceneName;

    [SerializeField] private Slider slider;
    [SerializeField] private Text loadingCompletedText;

	// Use this for initialization
	void Start () {
        StartCoroutine(LoadNewScene());
	}

    IEnumerator LoadNewScene() {
        var async = SceneManager.LoadSceneAsync(sceneName);
        while(!async.isDone) {
            float progress = async.progress;
            // progress runs from 0 to 1 and is rounded to a whole percent, so 0.456 shows "46%".
            loadingCompletedText.text = Mathf.Round(progress * 100).ToString() + "%";
            slider.value = progress;
            // Yields for one frame so the UI can redraw between progress updates.
            yield return null;
        }
    }
}
