/*
 * Fills one row of the server list from a GameInfoPacket: name, player count, lock icon,
 * random-mode tint and map thumbnail. It also wires the row's join button to hand the game id and
 * password flag to MSFClientController.
 */
using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// View server list item with this component
/// </summary>
public class ServerListItemUI : MonoBehaviour
{
    public GameObject LockImage;
    public Image MapImg;
    public Image RandomImg;
    public GameInfoPacket RawData { get; protected set; }
    public int GameId { get; private set;}
    public bool IsSelected {get; private set;}
    /// <summary>
    /// RawData is null until Setup runs, so reading this property earlier throws.
    /// </summary>
    public bool IsPasswordProtected { get { return RawData.IsPasswordProtected; } }
    public bool IsLobby { get; private set; }

    /// <summary>
    /// Other values on Server info
    /// </summary>
    public Text Name;
    public Text Players;
    public Button JoinButton;
    public Sprite UnknownMapSprite;

    /// <summary>
    /// Set up view based
    /// </summary>
    /// <param name="data"></param>
    public void Setup(GameInfoPacket data)
    {
        RawData = data;

        IsLobby = data.Type == GameInfoType.Lobby;

        // Set name
        Name.text = data.Name;

        // Game id
        GameId = data.Id;

        // Show locker, if room is locked
        LockImage.SetActive(data.IsPasswordProtected);

        JoinButton.onClick.AddListener(() =>
        {    
            JoinLobby(data.Id, data.IsPasswordProtected);
        });


        // Set players online
        if (data.MaxPlayers > 0)
        {
            // A positive cap shows "online/max", so 3 online with a cap of 6 gives "3/6"; a cap of
            // zero or less shows just "3".
            Players.text = string.Format("{0}/{1}", data.OnlinePlayers, data.MaxPlayers);
        }
        else
        {
            Players.text = data.OnlinePlayers.ToString();
        }

        if (data.Properties.ContainsKey(CustomSpawner.IS_RANDOM))
        {
            bool randomValue = bool.Parse(data.Properties[CustomSpawner.IS_RANDOM]);
            // True gives opaque black; false reuses the lobby screen's disabledAlpha of 100, so
            // the icon is dimmed.
            RandomImg.color = randomValue ? new Color32(0, 0, 0, byte.MaxValue) : new Color32(0, 0, 0, LobbyPlayerList.disabledAlpha);
           
        }

        if (data.Properties.ContainsKey(CustomSpawner.LEVEL))
        {
            int mapIndex = int.Parse(data.Properties[CustomSpawner.LEVEL]);
            // The level index picks a child of MapManager's mapParent, so that singleton must
            // exist; MapImg is optional.
            Image img = MapManager.singleton.mapParent.GetChild(mapIndex).GetComponent<Image>();
            if (MapImg != null)
                MapImg.sprite = img.sprite;
        }

    }

    private void JoinLobby(int gameID, bool passwordNeeded)
    {
        MSFClientController.singleton.JoinLobby(gameID, passwordNeeded);
    }
}
