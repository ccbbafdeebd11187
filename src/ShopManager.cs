/*
 * Keeps one shop manager alive across scene loads and exposes the unlock panel statically so shop
 * tiles can open it. It dresses a Menu3DShopBall from the currently selected ball and trail tiles.
 * It can also restyle the preview ball from a child index under ballsParent or trailsParent, which
 * matches the sibling indexes the tiles report.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions.Examples;

public class ShopManager : MonoBehaviour 
{
    //for others
    public static ShopManager singleton;

    public GameObject ballsParent;
    public GameObject trailsParent;

    public UnlockPanel unlockPanel;
    public static UnlockPanel sUnlockPanel;

    // JUST FOR COMODITY BECOUSE THIS CLASS IS REFERENCED IN ALMOST EVERY CLASS :D
    void Awake()
    {
        // The object is kept across loads before the duplicate check, so a later manager destroys
        // itself and the first stays the singleton.
        DontDestroyOnLoad(gameObject);

        if(singleton != null)
        {
            Debug.LogWarning(GetType() + " | " + "Awake() instancia singletonu uz existuje -> destroy - " + gameObject.name);
            Destroy(gameObject);
            return;
        }
        
        singleton = this;
    }


    public void SetupBall(Menu3DShopBall menu3DShopBall)
    {
        // Each category is applied only once a tile has been selected, so a null current tile
        // leaves the preview's existing look.
        if(ShopElementsInit.currentBall != null)
        {
            menu3DShopBall.SetBallTexture(ShopElementsInit.GetCurrentBallTexture());
            menu3DShopBall.SetBallColor(ShopElementsInit.GetCurrentBallColor());
        }

        if(ShopElementsInit.currentTrail != null)
        {
            menu3DShopBall.SetTrailTexture(ShopElementsInit.GetCurrentTrailTexture());
            menu3DShopBall.SetTrailColor(ShopElementsInit.GetCurrentTrailColor());
        }        
    }

	void Start () 
    {
        // sUnlockPanel stays null until this Start runs or SetStaticVariables is called, and tile
        // clicks read it from then on.
        sUnlockPanel = unlockPanel;
    }

    public static void SetStaticVariables(GameObject ball, GameObject trail, UnlockPanel panel)
    {
        sUnlockPanel = panel;
    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    public void BallSelected(int index)
    {
        // index must be a valid child of ballsParent, and Menu3DShopBall.ball must be set; neither
        // is checked.
        InfoTextureColor infoTC = ballsParent.transform.GetChild(index).GetComponent<InfoTextureColor>();
        Menu3DShopBall.ball.SetBallTexture(infoTC.texture);
        Menu3DShopBall.ball.SetBallColor(infoTC.color);
    }

    public void TrailSelected(int index)
    {
        InfoTextureColor infoTC = trailsParent.transform.GetChild(index).GetComponent<InfoTextureColor>();
        Menu3DShopBall.ball.SetTrailTexture(infoTC.texture);
        Menu3DShopBall.ball.SetTrailColor(infoTC.color);
    }    
}
