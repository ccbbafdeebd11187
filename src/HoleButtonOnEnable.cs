/*
 * Keeps one instance reachable through a static field. When asked, it copies the label and sprite
 * of the chosen start-hole button onto itself, or of the all-holes button when 18 holes are
 * played.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class HoleButtonOnEnable : MonoBehaviour
{
    public static HoleButtonOnEnable HBOE;
    public Transform holesParent;
    public Image img;

    private void Awake()
    {
        // A later duplicate removes only this component and leaves its game object in place.
        if (HBOE != null)
        {
            Destroy(this);
            return;
        }
        HBOE = this;
    }

    private void Start()
    {
        if (img == null)
            img = GetComponent<Image>();
    }

    public void CustomOnEnable()
    {
        // startHole counts from 1 while child indices count from 0, hence the minus one.
        int curHole = MapManager.singleton.startHole - 1;
        int holesCount = MapManager.singleton.pocetJamiek;
        
        if(holesCount == 18)
        {
            GetComponentInChildren<Text>().text = "ALL";
            // Child index 18 supplies the sprite for the all-holes choice.
            GetComponent<Image>().sprite = holesParent.GetChild(18).GetComponent<Image>().sprite;
        }
        else
        {
            string holeText = holesParent.GetChild(curHole).GetComponentInChildren<Text>().text;
            // Keeps the label's last two characters, so "Hole 12" gives "12" and "Hole 7" gives "
            // 7". The check below reduces " 7" to "7".
            holeText = holeText[holeText.Length - 2].ToString() + holeText[holeText.Length - 1].ToString();
            //osetrenie cislo + medzera
            if (holeText[holeText.Length - 2].ToString() == " ")
                holeText = holeText[1].ToString();


            GetComponentInChildren<Text>().text = holeText;
            GetComponent<Image>().sprite = holesParent.GetChild(curHole).GetComponent<Image>().sprite;
        }
    }

    public void ChangeImg(Image sprite)
    {
        this.img.sprite = sprite.sprite;
    }
}
