/*
 * Relays the master-server client controller's events to the UNet network manager. A game-server
 * or lobby notice starts a UNet client to the given address and port, and game end disconnects it.
 * Only the first instance survives. Handlers are attached in Start, so ClientController and
 * unetNetworkManager must be assigned before then.
 */
using Barebones.Logging;
using Barebones.MasterServer;
using UnityEngine;

public class UnetClientController : MonoBehaviour{


    public static UnetClientController singleton;
    public LogLevel LogLevel;
    public BmLogger Logger = Msf.Create.Logger(nameof(UnetClientController));

    public MSFClientController ClientController;
    public UnetNetworkManager unetNetworkManager;

    void Awake() {
        // A later copy destroys its whole GameObject and returns before it can overwrite singleton
        // or subscribe to events.
        if (singleton != null) {
            Debug.LogWarning("Singleton uz existuje " + gameObject.name);
            Destroy(gameObject);
            return;
        }
        singleton = this;
    }

    private void Start() {
        Logger.LogLevel = LogLevel;
        ClientController.ConnectToGameServer += ConnectToGameServer;
        ClientController.ConnectToGameServerLobby += ConnectToGameServerLobby;
        ClientController.GameStarted += GameStarted;
        ClientController.GameEnded += GameEnded;
    }

    void GameStarted() {
        Logger.Info("GameStarted");
    }
    void GameEnded() {
        Logger.Info("GameEnded");
        //Disconnect client from server
        unetNetworkManager.ClientDisconnect();
    }

    void ConnectToGameServer(GameServerMatchDetailsPacket details) {
       
        Logger.Info($"ConnectToGameServer {details.GamePort}");
        // The match details' MachineId serves as the address the client connects to.
        unetNetworkManager.ClientConnect(details.MachineId, details.GamePort);
    }
    void ConnectToGameServerLobby(RoomAccessPacket details) {
       
        Logger.Info($"ConnectToGameServerLobby {details.RoomPort}");
        unetNetworkManager.ClientConnect(details.RoomIp, details.RoomPort);
    }
}
