/*
 * Each time it is enabled, the object shrinks to startScale and then grows evenly to the x scale
 * recorded in Awake.
 */
using System.Collections;
using UnityEngine;

public class PopupButtonsOnEnable : MonoBehaviour {

    private Vector3 targetScale;
    private float currentScale;

    public float startScale = 0.1f;

	private void Awake()
	{
        targetScale = transform.localScale;
	}
    private void OnEnable()
    {
        transform.localScale = new Vector3(startScale, startScale, startScale);
        currentScale = startScale;
        StartCoroutine(ScaleUp());
    }

    IEnumerator ScaleUp()
    {
        // Grows 0.25 every 0.05 s and then snaps to the target; for example, 0.1 to 1 runs 0.35,
        // 0.6, 0.85, 1.1, then snaps to 1 after about 0.2 s.
        while (currentScale < targetScale.x)
        {
            yield return new WaitForSeconds(0.05f);
            currentScale += 0.25f;
            transform.localScale = new Vector3(currentScale, currentScale, currentScale);
        }
        currentScale = targetScale.x;
        transform.localScale = new Vector3(currentScale, currentScale, currentScale);
    }

}
