/*
 * Keeps one scene-wide instance that tracks the chosen map, first hole and hole count, and fills
 * hole-picker images from Resources. Choosing a different map sets the picker buttons' sprite
 * right away. It then loads hole sprites one at a time through a coroutine that restarts itself
 * for holes 1 to 18 and for a combined "levelAll" sprite at step 19, writing each into the
 * matching child of every picker parent. Clicking a map sprite copies it onto all map buttons and
 * hides the map panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapManager : MonoBehaviour
{
    public Image[] mapButtonImg;
    public Transform[] holePickersParent;
    public Image[] holePickersBtn;
    public GameObject mapPanel;
    public Transform mapParent; //parent pre vsetky levely, aktualny vyber = index
    public int startHole; //aktualny vyber = prva jamka na lodicku
    public int pocetJamiek; //aktualny vyber = pocet jamiek 
    public int currentlySelectedMap = 0;
    public static MapManager singleton;

    /// <summary>
    /// 1-based step of the sprite-loading chain; step 19 selects the combined levelAll sprite.
    /// </summary>
    private int hole;

    /// <summary>
    /// Vytvorenie reference
    /// </summary>
    void Awake()
    {
        // A duplicate destroys its own GameObject and returns before the defaults below are set,
        // so the first instance keeps its state.
        if (singleton != null)
        {
            Debug.LogWarning(GetType() + " | Awake() instancia singletonu uz existuje -> destroy novy singleton - " + gameObject.name);
            Destroy(gameObject);
            return;
        }
        else
            singleton = this;

        currentlySelectedMap = 0;
        startHole = 1;
        pocetJamiek = 18;
    }

    void Start()
    {
    }

    /// <summary>
    /// Pri kliku na ikonu levelu v panely sa namapuje cislo 0 - 2
    /// </summary>
    public void OnMapClickIndex(int index)
    {
        if (currentlySelectedMap != index)
        {
            currentlySelectedMap = index;
            LoadHolePickerImages();
        }
    }

    /// <summary>
    /// Pri kliku na ikonu levelu v chooseOptions sa po aktualizovani textury zavola funckia pre zatvorenie panela
    /// </summary>
    public void OnMapClickSprite(Image image)
    {
        ChangeImgOnAllButtons(image.sprite);
        ShowMapPanel(false);
    }

    /// <summary>
    /// Zobrazi alebo skryje panel s mapami
    /// </summary>
    public void ShowMapPanel(bool show)
    {
        if (show)
            MenuPanelManager.singleton.ShowWindow(mapPanel.transform.GetChild(0).GetComponent<RectTransform>());
        else
            MenuPanelManager.singleton.HideWindow(mapPanel.transform.GetChild(0).GetComponent<RectTransform>());
    }

    void ChangeImgOnAllButtons(Sprite sprite)
    {
        for (int i = 0; i < mapButtonImg.Length; i++)
            mapButtonImg[i].sprite = sprite;
    }

    void LoadHolePickerImages()
    {
        hole = 1;
        // Stops a chain still running for the previous map, so it can't overwrite sprites after
        // hole is reset to 1.
        StopCoroutine("LoadResource");

        LoadHoleButtonImg();
        LoadHoleSpriteAsync();
    }

    void LoadHoleButtonImg()
    {
        Sprite sprite;

        // Only the default range, starting at hole 1 with 18 holes, uses levelAll; for example,
        // map 2 starting at hole 10 loads Icons/holes/level2/level10.
        if (startHole == 1 && pocetJamiek == 18)
            sprite = Resources.Load<Sprite>("Icons/holes/level" + currentlySelectedMap + "/levelAll");
        else
            sprite = Resources.Load<Sprite>("Icons/holes/level" + currentlySelectedMap + "/level" + startHole);

        for (int i = 0; i < holePickersBtn.Length; i++)
            holePickersBtn[i].GetComponent<Image>().sprite = sprite;
    }

    void LoadHoleSpriteAsync()
    {
        if (hole <= 19)
            StartCoroutine("LoadResource");
    }

    System.Collections.IEnumerator LoadResource()
    {
        ResourceRequest request;

        if (hole != 19)
            request = Resources.LoadAsync<Sprite>("Icons/holes/level" + currentlySelectedMap + "/level" + hole);
        else
            request = Resources.LoadAsync<Sprite>("Icons/holes/level" + currentlySelectedMap + "/levelAll");

        yield return request;

        for (int i = 0; i < holePickersParent.Length; i++)
        {
            // The child index is hole - 1, so each picker parent needs at least 19 children for
            // the levelAll step.
            Transform child = holePickersParent[i].transform.GetChild(hole - 1);
            child.GetComponent<Image>().sprite = (Sprite)request.asset;

            Transform stars = child.Find("Stars");
            if (stars != null)
                stars.GetComponent<HoleElementInit>().CheckActualMapElement();
        }

        // Starting the next coroutine only after this load finishes keeps the loads sequential
        // rather than parallel.
        hole++;
        LoadHoleSpriteAsync();
    }

    public void SetPocetJamiek(int pocet)
    {
        pocetJamiek = pocet;
    }

    public void SetStartHole(int hole)
    {
        startHole = hole;
    }
}
