/*
 * Shows the preview ball in the shop, and ShopManager sets the texture and colour of the ball and
 * of its LineRenderer trail. Only the newest instance is kept: Awake destroys any earlier one and
 * takes the static slot, and OnDestroy clears that slot while it still holds this ball.
 */
using UnityEngine;

public class Menu3DShopBall : MonoBehaviour
{
    public static Menu3DShopBall ball;

    LineRenderer lr;

    public void Awake()
    {
        if (ball != null) Destroy(ball.gameObject);
        ball = this;

        lr = gameObject.GetComponent<LineRenderer>();
    }

    void Start()
    {
        // This runs in Start, after all Awake calls, so lr is already set when ShopManager applies
        // the looks.
        ShopManager.singleton.SetupBall(this);
    }

    public void SetTrailTexture(Texture texture)
    {
        lr.material.mainTexture = texture;
    }

    public void SetBallTexture(Texture texture)
    {
        gameObject.GetComponent<Renderer>().material.mainTexture = texture;
    }

    internal void SetBallColor(Color c)
    {
        gameObject.GetComponent<Renderer>().material.color = c;
    }

    internal void SetTrailColor(Color c)
    {
        lr.material.color = c;
    }

    void OnDestroy()
    {
        if (ball == this) ball = null;
    }
}
