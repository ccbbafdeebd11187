/*
 * Moves a UI fruit from a start screen point toward an end point and destroys its parent once
 * close enough. Nothing moves until Initialize is called.
 */
using UnityEngine;

public class FruitController : MonoBehaviour {

    public float speed = 0.05f;
    public float closeEnought = 30f;

    private Vector2 startPos;
    private Vector2 endPos;

    private bool lerp;

	void Start () {
		
	}

	void Update () {
		if(lerp)
        {
            // Lerps a fixed fraction of the remaining distance each frame, so the motion eases out
            // and depends on frame rate. With speed 0.05, each frame covers 5% of what is left.
            transform.position = Vector2.Lerp(transform.position, endPos, speed);
            // The lerp never exactly reaches endPos, so this threshold ends the animation.
            if (Vector2.Distance(transform.position, endPos) <= closeEnought)
                Destroy(transform.parent.gameObject);
        }
	}

    public void Initialize(Vector2 startPos, Vector2 endPos, Camera cam)
    {
        this.startPos = startPos;
        this.endPos = endPos;

        Vector2 min = cam.ViewportToScreenPoint(new Vector3(0.3f, 0.2f, 0.0f));
        Vector2 max = cam.ViewportToScreenPoint(new Vector3(0.55f, 0.45f, 0.0f));
        float x = UnityEngine.Random.Range(min.x, max.x);
        float y = UnityEngine.Random.Range(min.y, max.y);

        // A zero vector means that endpoint was not given, and it is replaced by a random point in
        // viewport x 0.3–0.55 and y 0.2–0.45.
        if (startPos == Vector2.zero) this.startPos = new Vector2(x, y);
        if (endPos == Vector2.zero) this.endPos = new Vector2(x, y);

        transform.position = this.startPos;

        lerp = true;
    }
}
