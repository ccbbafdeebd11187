/*
 * Drives one shop tile for a ball skin or trail style. The tile's state is kept as a PlayerPrefs
 * int under stringName: 0 means locked, 1 unlocked and 2 selected. Start reads that state, or
 * seeds it on a fresh device, and then sets the selected and locked overlays. A click either opens
 * the shared unlock panel or makes the tile the selected one. The static currentBall and
 * currentTrail hold the selected tile of each category, and the static getters read its
 * InfoTextureColor to dress the menu preview ball. A tile's sibling index under its parent is the
 * index passed to LobbyInfo and the scroll view.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions.Examples;

public class ShopElementsInit : MonoBehaviour 
{
    /// <summary>
    /// Key into PlayerPrefs for this tile's state; the names defaultBall and defaultTrail are the
    /// ones that start as selected on a fresh device.
    /// </summary>
    public string stringName;
    /// <summary>
    /// Price shown on the tile and passed to the unlock panel.
    /// </summary>
    public int cost;
    /// <summary>
    /// Picks which static slot, LobbyInfo setter and preview setters this tile uses.
    /// </summary>
    [Tooltip("Na zaklade tohto sa rozhoduje pre lobbyInfo index ci bol selectnuty Ball alebo Trail")]
    public bool isBall = false;
    
    [Header("References")]
    public GameObject selected;
    public GameObject locked;
    public Text costText;

    /// <summary>
    /// Selected tile per category, shared by all tiles; the first tile that becomes selected claims
    /// the slot, and later tiles stored as 2 yield to it during Start.
    /// </summary>
    public static ShopElementsInit currentBall;
    public static ShopElementsInit currentTrail;

    void Start()
    {
        // A tile with an empty name gets no PlayerPrefs key, and its cost text and overlays are
        // not set.
        if(stringName == string.Empty)
        {
            Debug.LogError("Shop element name on " + gameObject.name + " is EMPTY");
            return;
        }

        costText.text = cost.ToString();

        //inicializacia pre PlayerPrefs treba pre prvotne spustenie kedy na tomto zariadeni nieje PlayerPrefs.. )
        if(!PlayerPrefs.HasKey(stringName))
        {
            //neexistujuco playerPrefa pre tento element -> zistuj sa aj ci to je defaultny element cize naozaj prva inicializacia
            if(stringName != "defaultBall" && stringName != "defaultTrail")
            {
                // First run for a non-default tile: it stores 0 so the tile starts locked.
                PlayerPrefs.SetInt(stringName,0);
                SetElementLocked();
            }
            else
            {
                // Default tiles start as 2; if another tile of the same category already holds the
                // static slot, the return leaves this tile's overlays as they are.
                PlayerPrefs.SetInt(stringName,2);
    
                //hraci si uz vybral ball/trail -> daj current trailu/ball trigger
                if(currentBall != null && isBall || currentTrail != null && !isBall)
                    return;

                SetElementSelected();
            }

            // The state was just written and applied, so the stored-state branches below are
            // skipped.
            return;
        }
        
        //zamknuty element
        if(PlayerPrefs.GetInt(stringName) == 0)
        {
            SetElementLocked();
        }
        else
        //odomknuty element
        if(PlayerPrefs.GetInt(stringName) == 1)
        {
            SetElementUnlocked();
        }//else je to vybrany element 
        else
        {
            //hraci si uz vybral ball/trail -> daj current trailu/ball trigger
            if(currentBall != null && isBall || currentTrail != null && !isBall)
                return;

            // Stored state 2 makes this the current tile unless one is already set.
            SetElementSelected();
        }
    }

    public void SetElementLocked()
    {
        this.selected.SetActive(false);
        this.locked.SetActive(true);
    }

    public void SetElementUnlocked()
    {
        this.selected.SetActive(false);
        this.locked.SetActive(false);
    }

    /// <summary>
    /// Shows the selected overlay, records the tile as current and sends its sibling index to
    /// LobbyInfo and to the parent's SideScrollView, so the third child reports 2. The parent must
    /// carry a SideScrollView. The preview is then restyled through the static getters, which read
    /// the tile just assigned. A missing preview ball is logged for balls but skipped silently for
    /// trails.
    /// </summary>
    public void SetElementSelected()
    {
        this.selected.SetActive(true);
        this.locked.SetActive(false);

        if(isBall)
        {
            currentBall = this;
            int siblingIndex = transform.GetSiblingIndex();
            LobbyInfo.SetBallIndex(siblingIndex);

            transform.parent.GetComponent<SideScrollView>().SelectItem(siblingIndex);

            if(Menu3DShopBall.ball == null)
            {
                Debug.LogError("No ball ref");
                return;
            }

            Menu3DShopBall.ball.SetBallTexture(GetCurrentBallTexture());
            Menu3DShopBall.ball.SetBallColor(GetCurrentBallColor());
        }
        else
        {
            currentTrail = this;
            int siblingIndex = transform.GetSiblingIndex();
            LobbyInfo.SetTrailIndex(siblingIndex);

            transform.parent.GetComponent<SideScrollView>().SelectItem(siblingIndex);

            if(Menu3DShopBall.ball == null)
            {
                return;
            }

            Menu3DShopBall.ball.SetTrailTexture(GetCurrentTrailTexture());
            Menu3DShopBall.ball.SetTrailColor(GetCurrentTrailColor());
        }
    }

    /// <summary>
    /// Link na button -> On click()
    /// </summary>
    public void OnClick()
    {
        // State 0 opens the unlock panel with this tile's name, price, sprite, color and locked
        // overlay; state 2, already selected, does nothing.
        if(PlayerPrefs.GetInt(stringName) == 0)
        {
            //ma iba showne query -> pri reopenoni ui bude view na zaklade lobby info 2-get selected.
            ShopManager.sUnlockPanel.Show(stringName,cost,gameObject.GetComponent<Image>().sprite, gameObject.GetComponent<Image>().color,locked);
        }
        else
        if(PlayerPrefs.GetInt(stringName) == 1)
        {
            SelectThisElement();
        }
    }

    /// <summary>
    /// Vyberie element na zaklade attr isBall 
    /// </summary>
    void SelectThisElement()
    {
        if(isBall)
        {
            // Demotes the previous ball to 1 and shows it as unlocked before this one is selected;
            // currentBall must be non-null here.
            ShopElementsInit ball = currentBall;
            ball.SetElementUnlocked();
            PlayerPrefs.SetInt(ball.stringName,1);

            // SetElementSelected already assigns currentBall and the LobbyInfo index; storing 2
            // keeps the choice across restarts.
            SetElementSelected();
            currentBall = this;
            PlayerPrefs.SetInt(stringName,2);

            //setup lobbyInfo for ball
            LobbyInfo.SetBallIndex(transform.GetSiblingIndex());
        }
        else
        {
            // Same demote-then-select order for trails, using currentTrail, which must be
            // non-null.
            ShopElementsInit trail = currentTrail;
            trail.SetElementUnlocked();
            PlayerPrefs.SetInt(trail.stringName,1);

            SetElementSelected();
            currentTrail = this;
            PlayerPrefs.SetInt(stringName,2);

            //setup lobbyInfo for trail
            LobbyInfo.SetTrailIndex(transform.GetSiblingIndex());
        }  
    }

    /// <summary>
    /// Guarded getters: a tile of the other category logs an error and returns white or null
    /// instead of its InfoTextureColor data.
    /// </summary>
    public Color GetTrailColor()
    {
        if(isBall)
        {
            Debug.LogError("This is not trail");
            return Color.white;
        }

        return this.GetComponent<InfoTextureColor>().color;
    }

    public Color GetBallColor()
    {
        if(!isBall)
        {
            Debug.LogError("This is not ball");
            return Color.white;
        }

        return this.GetComponent<InfoTextureColor>().color;
    }

    public Texture GetTrailTexture()
    {
        if(isBall)
        {
            Debug.LogError("This is not trail");
            return null;
        }

        return this.GetComponent<InfoTextureColor>().texture;
    }

    public Texture GetBallTexture()
    {
        if(!isBall)
        {
            Debug.LogError("This is not ball");
            return null;
        }

        // The texture is chosen by the GameObject name here, not by the stringName field.
        string objectName = this.name;
        Texture texture = null;

        //defaultBall, colorBallRed, colorBallBlue, colorBallGreen, colorBallPurple, colorBallYellow
        if(objectName == "defaultBall" || objectName == "colorBallRed" || objectName == "colorBallBlue"
            || objectName == "colorBallGreen" || objectName == "colorBallPurple" || objectName == "colorBallYellow")
        {
            // Plain-color balls get no texture, so only the color is applied.
            texture = null;
        }
        else
        {
            // Other balls load from Resources with a 0 suffix: a ball named X loads
            // playerTextures/X0, and a missing asset gives null.
            texture = (Texture)Resources.Load("playerTextures/" + objectName + "0", typeof(Texture));
        }
        
        return texture;
    }

    //statics for loads and saves

    public static Color GetCurrentTrailColor()
    {
        // These getters assume the matching current tile is set and has an InfoTextureColor;
        // SetupBall checks for null before calling them.
        return currentTrail.GetComponent<InfoTextureColor>().color;
    }

    public static Color GetCurrentBallColor()
    {
        return currentBall.GetComponent<InfoTextureColor>().color;
    }

    public static Texture GetCurrentTrailTexture()
    {
        return currentTrail.GetComponent<InfoTextureColor>().texture;
    }

    /// <summary>
    /// Same lookup as GetBallTexture but keyed by the current ball's stringName; trail textures
    /// come straight from InfoTextureColor instead.
    /// </summary>
    public static Texture GetCurrentBallTexture()
    {
        string stringName = currentBall.stringName;
        Texture texture = null;

        //defaultBall, colorBallRed, colorBallBlue, colorBallGreen, colorBallPurple, colorBallYellow
        if(stringName == "defaultBall" || stringName == "colorBallRed" || stringName == "colorBallBlue"
            || stringName == "colorBallGreen" || stringName == "colorBallPurple" || stringName == "colorBallYellow")
        {
            texture = null;
        }
        else
        {
            texture = (Texture)Resources.Load("playerTextures/" + stringName + "0", typeof(Texture));
        }
        
        return texture;
    }
}
