/*
 * Runs the UNet host side of a game server. When the game server registers with match details, it
 * starts hosting on the given port, and when the game ends it stops the host. Separately, once a
 * room is registered with the master server, it logs in as a guest and requests access to that
 * same room. Using the granted access is left to RoomConnector or another listener. Only one
 * instance is kept, and the room subscription is removed on destroy.
 */
using Barebones.Logging;
using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.Networking;

public class UnetGameServer : NetworkBehaviour
{
    public static UnetGameServer singleton;
    public LogLevel LogLevel;
    public BmLogger Logger = Msf.Create.Logger(nameof(UnetGameServer));

    public GameServer gameServer;
    public UnetNetworkManager unetNetworkManager;

    void Awake() {
        if (singleton != null) {
            Debug.LogError("Singleton uz existuje " + gameObject.name);
            Destroy(gameObject);
            return;
        }
        singleton = this;
    }

    private void Start() {
        Logger.LogLevel = LogLevel;
        Logger.Info("Start "+gameObject.name);
        gameServer.Registered += Registered;
        gameServer.GameStarted += GameStarted;
        gameServer.GameEnded += GameEnded;
        Msf.Server.Rooms.RoomRegistered += OnRoomRegistered;
    }

    void GameStarted()
    {
        Logger.Info("GameStarted");
    }
    void GameEnded()
    {
        Logger.Info("GameEnded");
        unetNetworkManager.HostDisconnect();
    }
    void Registered(GameServerMatchDetailsPacket details)
    {
        Logger.Info($"Registered {details.GamePort}");
        // HostConnect moves to the next port whenever starting fails, so the actual port can be
        // higher than details.GamePort.
        unetNetworkManager.HostConnect(details.GamePort);
    }

    protected virtual void OnRoomRegistered(RoomController controller) {
        Logger.Debug("Logging in as guest...");

        Msf.Client.Auth.LogInAsGuest((accInfo, loginError) => {
            // Each callback step stops with an error log on failure, and the access request is
            // made only after a successful guest login.
            if (accInfo == null) {
                Logger.Error("Failed to log in: " + loginError);
                return;
            }

            Logger.Debug("Logged in successfully");
            Logger.Debug("Retrieving room access ...");
            
            // Now let's request access to our own room
            Msf.Client.Rooms.GetAccess(controller.RoomId, (access, accessError) => {
                if (access == null) {
                    Logger.Error("Failed to get the access to server: " + accessError);
                    return;
                }
                Logger.Debug("Access received: " + access);

                // A missing RoomConnector only produces a warning; the granted access is still not
                // acted on here.
                if (RoomConnector.Instance == null) {
                    Logger.Warn(
                        "RoomConnector was not found in the scene. " +
                        "Hopefully, you handle the  'Msf.Client.Rooms.AccessReceived' event manually."
                    );
                }
            });
        });
    }

    private void OnDestroy() {
        // Removing the handler keeps the static RoomRegistered event from calling into a destroyed
        // instance.
        Msf.Server.Rooms.RoomRegistered -= OnRoomRegistered;
    }
}
