/*
 * Extends the UNet NetworkManager so it can host game servers and local sessions, or join a remote
 * game as a client. It keeps one instance, records the client connection id, and passes
 * server-side disconnects to GameRoom. It exposes the connect and disconnect calls used by the
 * other controllers and by UI buttons. Training and test runs start a local host, load a level
 * scene and spawn a configured round manager. Every disconnect path destroys objects tagged
 * Player, GUI and RoundManager before stopping the client or host.
 */
using Barebones.Logging;
using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.Networking;

public class UnetNetworkManager : NetworkManager {
    /// <summary>
    /// Singleton instance of the UnetNetworkManager.
    /// </summary>
    public static UnetNetworkManager sSingleton;
    /// <summary>
    /// Set true whenever a connection reaches the server side and reset to false by ClientConnect;
    /// OnClientConnect skips its work while it is true.
    /// </summary>
    public bool isServer;


    public int ConnectionID { get; private set; }

    public UnetGameRoom GameRoom;

    [Space]
    public GameObject roundManagerPrefab;
    public LogLevel LogLevel = LogLevel.Info;
    public BmLogger Logger = Msf.Create.Logger(nameof(UnetNetworkManager));
    void Awake() {
        // Checking if there are more instances, if yes, destroying object
        if (sSingleton != null) {
            // If the duplicate has a parent, the whole parent is destroyed, so sibling components
            // that came with the loaded scene are removed too.
            if (transform.parent != null) {
                Debug.LogWarning("Singleton uz existuje " + gameObject.name+". Destroy parent: "+transform.parent.name+" (pri clientovi normalne, lebo sa napoji do sceny GameServerSceny, kde treba znicit komponenty, ktore nie su prenho)");
                Destroy(transform.parent.gameObject);
            } else {
                Debug.LogWarning("Singleton uz existuje " + gameObject.name + ". Destroy(pri clientovi normalne, lebo sa napoji do sceny GameServerSceny, kde treba znicit komponenty, ktore nie su prenho - priapdne pri vracani z hry)");
                Destroy(gameObject);
            }
            return;
        }

        // Only the surviving instance is kept across scene loads, and only when dontDestroyOnLoad
        // is enabled.
        if (dontDestroyOnLoad)
            DontDestroyOnLoad(gameObject);

        sSingleton = this;
        Logger.LogLevel = LogLevel;
    }
    

    public override void ServerChangeScene(string newSceneName) {
        Debug.Log("Changing scene on server [" + newSceneName + "]");
        base.ServerChangeScene(newSceneName);
    }

    public override void OnClientConnect(NetworkConnection conn) {
        if(isServer) {
            return;
        }
        Logger.Info("NetworkManager OnClientConnect Add Player");
        ConnectionID = conn.connectionId;
    }

    public override void OnServerConnect(NetworkConnection conn) {
        isServer = true;
        Logger.Info("NetworkManager OnServerConnect, ID: "+ conn.connectionId);
    }

    public override void OnClientDisconnect(NetworkConnection conn) {
        Logger.Info("NetworkManager OnClientDisconnect");
    }

    public override void OnClientError(NetworkConnection conn, int errorCode) {
        Logger.Info("NetworkManager OnClientError " + errorCode);
    }

    public override void OnServerDisconnect(NetworkConnection conn) {
        Logger.Info("NetworkManager OnServerDisconnect");
        // The base handling runs before GameRoom is told, so the room learns of the disconnect
        // after UNet has cleaned up that connection's player objects.
        base.OnServerDisconnect(conn);
        //Discoonect room
        if (GameRoom != null) {
            GameRoom.ClientDisconnected(conn);
        }
    }

    /// <summary>
    /// Used in client start
    /// </summary>
    public void HostConnect(int port) {
        bool connected=false;
        // Retries until StartHost starts a host (it returns null when the port cannot be listened
        // on), moving up one port each time. For example, if 5000 fails once, hosting ends on 5001.
        while (connected==false) {
            try {
                networkPort = port;
                Logger.Info("NetworkManager HostConnect " + port);
                if (StartHost() == null) throw new UnityException("StartHost failed on port " + port);
                connected = true;
            } catch(UnityException e) {
                Logger.Error($"Error while connecting host, old port: {networkPort}, new port: {networkPort + 1} \n{e.StackTrace}");
                port = networkPort + 1;
                connected = false;
            }
        }
    }

    public void HostDisconnect() {
        Logger.Info("NetworkManager HostDisconnect");
        StopHost();
    }

    public void ClientConnect(string address, int port) {
        networkPort = port;
        networkAddress = address;
        Logger.Info("NetworkManager ClientConnect [" + address + "] " + port);
        // Clearing the flag lets OnClientConnect record this client's connection id.
        isServer = false;
        
        StartClient();
        
    }

    public void ClientDisconnect() {
        Logger.Info("NetworkManager ClientDisconnect");
        //We need destroy objects before, after this, server message event wount work
        DestroyAllObjectsFromOtherScenes();
        StopClient();
    }

    #region Public funcs

    public void StartTraining()
    {
        Logger.Info("Starting training");
        MSFClientController.singleton.StartLoadingPromise("Creating training...");
        // Port 5000 is tried first, and HostConnect moves upward if it is taken.
        HostConnect(5000);
        // The scene name comes from the map and start hole: map 2 starting at hole 3 loads
        // Level2_Hole3.
        ServerChangeScene($"Level{MapManager.singleton.currentlySelectedMap}_Hole{MapManager.singleton.startHole}");

        MenuPanelManager.singleton.HideMenu();
        // RoundManager.singleton is read right after Instantiate, which relies on the new instance
        // assigning it during instantiation.
        Instantiate(roundManagerPrefab);
        RoundManager.singleton.startHole = MapManager.singleton.startHole;
        RoundManager.singleton.level = MapManager.singleton.currentlySelectedMap;
        RoundManager.singleton.pocetJamiek = MapManager.singleton.pocetJamiek;
        RoundManager.singleton.isRandomObjects = RandomToggle.random;

        RoundManager.singleton.StartGame(MatchType.Training);
    }
    
    public void StartTest(string sceneName)
    {
        Logger.Info("Starting Test");
        MSFClientController.singleton.StartLoadingPromise("Creating Test...");
        HostConnect(5000);
        if (string.IsNullOrEmpty(sceneName))
        {
            // A null or empty name falls back to level0_Hole1, which matches the level 0 and start
            // hole 1 set below.
            sceneName = "level0_Hole1";
        }
        ServerChangeScene(sceneName);

        MenuPanelManager.singleton.HideMenu();
        Instantiate(roundManagerPrefab);
        RoundManager.singleton.startHole = 1;
        RoundManager.singleton.level = 0;
        RoundManager.singleton.pocetJamiek = 1;
        RoundManager.singleton.isRandomObjects = false;
        // Test rounds set the stroke limit and round time to 1000 each, while training keeps the
        // prefab's own values.
        RoundManager.singleton.maxStrokesPerRound = 1000;
        RoundManager.singleton.roundTime = 1000f;

        RoundManager.singleton.StartGame(MatchType.Training);
    }

    #endregion


    #region Button Click Handlers

    public void DisconnectedFromGameServer() {
        Logger.Debug("Disconnected from game server, probably gameserver is down");
        // Runs when the server link drops: the client is torn down and the controller moves to its
        // game-ended state, as on a user disconnect, but no host is stopped.
        MSFClientController.singleton.StartLoadingPromise("Disconnected from game server...");
        ClientDisconnect();
        MSFClientController.singleton.GoToStateGameEnded();

    }

    public void OnDisconnectClientClick() {
        Logger.Debug("Disconnect client click");
        MSFClientController.singleton.StartLoadingPromise("Disconnecting from game...");
        ClientDisconnect();
        MSFClientController.singleton.GoToStateGameEnded();
        // A host stops its server side only after its client has been stopped and the state
        // changed.
        if (isServer) {
            HostDisconnect();
        }


    }

    public void OnDisconnectHostClick() {
        Logger.Debug("Disconnect host click");
        MSFClientController.singleton.StartLoadingPromise("Disconnecting from game...");
       
        // Tagged objects are destroyed before StopHost, the same order ClientDisconnect uses
        // before StopClient.
        DestroyAllObjectsFromOtherScenes();
        HostDisconnect();
        MSFClientController.singleton.GoToStateGameEnded();
    }

    

    public void DestroyAllObjectsFromOtherScenes() {
        //Destroy all playeres after mid scene
        Logger.Info("Destroying objects from other scenes");
        
        // Only active objects with these three tags are found and removed; untagged or inactive
        // objects stay.
        foreach (var go in GameObject.FindGameObjectsWithTag("Player")) {
            Destroy(go);
        }
        foreach (var go in GameObject.FindGameObjectsWithTag("GUI")) {
            Destroy(go);
        }
        foreach (var go in GameObject.FindGameObjectsWithTag("RoundManager")) {
            Destroy(go);
        }
    }
    #endregion

}
