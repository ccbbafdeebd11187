using Barebones.MasterServer;
using UnityEngine;

/// <summary>
/// Controls the list of servers
/// </summary>
public class ServerListUI : MonoBehaviour
{
    /// <summary>
    /// Prefab for each server item
    /// </summary>
    public GameObject ItemPrefab;
    public GameObject NoServersText;
    public GameObject loading; // ukazuje loading stav u vyveske - calls
    public RectTransform serverList;
    public RectTransform createWindow;
    public static ServerListUI instance;

    protected void OnConnectedToMaster()
    {
        if (gameObject.activeSelf)
            RequestRooms();
    }

    public void Start()
    {
        instance = this;
        Msf.Client.Connection.Connected += OnConnectedToMaster;

        if (createWindow == null)
            createWindow = MSFClientController.singleton.createWindow;
    }

    public void OnEnable()
    {
        RequestRooms();   
    }

    public void OnRefreshClick()
    {
        RequestRooms();
    }

    /// <param name="packet"></param>
    /// <param name="errorMessage"></param>
    protected virtual void OnPassReceived(RoomAccessPacket packet, string errorMessage)
    {
        if (packet == null)
        {
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(errorMessage));
            Logs.Error(errorMessage);
        }

        return;
    }

    protected virtual void RequestRooms()
    {
        if (!Msf.Client.Connection.IsConnected)
        {
            Logs.Error("Tried to request rooms, but no Msf.Client.Connection was set");
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("No connection!"));
            return;
        }

        NoServersText.SetActive(false);
        loading.SetActive(true);

        Msf.Client.Matchmaker.FindGames((games) =>
        {
            loading.SetActive(false);

            // Clear the server list
            ClearServerList();

            NoServersText.SetActive(games.Count == 0);

            // Create new ones
            foreach (var gameInfoPacket in games)
            {
                CreateServerInstance(gameInfoPacket);
            }
        });
    }

    /// <param name="info"></param>
    private void CreateServerInstance(GameInfoPacket info)
    {
        GameObject server = Instantiate(ItemPrefab);

        var serverInstance = server.GetComponent<ServerListItemUI>();

        // Set data
        serverInstance.Setup(info);
        
        // Make this instantiated object a child of our content object
        // The content object is inside a scroll view, and it
        // has vertical layout component on it
        server.transform.SetParent(serverList, false);
    }

    /// <summary>
    /// Clears the server list
    /// </summary>
    private void ClearServerList()
    {
        foreach (Transform server in serverList)
        {
            Destroy(server.gameObject);
        }
    }

    public void OnCreateGameClick()
    {
        if (createWindow == null)
        {
            Logs.Warn("CreateRoomWindow was not set");
            createWindow = MSFClientController.singleton.createWindow;
        }

        MenuPanelManager.singleton.ShowWindow(createWindow);
    }

    private void OnDestroy()
    {
        Msf.Client.Connection.Connected -= OnConnectedToMaster;
    }
}
