/*
 * Registers a lobby factory named "Classic" with the scene's LobbiesModule on start; it builds
 * lobbies with LobbyFactories.Classic unless the shared static factory has already been set. It
 * also handles the lobby-kick code: the member's lobby broadcasts the kick to its members.
 */
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;

public class LobbyFactoriesSetup : MonoBehaviour
{
    private static LobbyFactoryAnonymous.LobbyCreationFactory _lobbyFactory;

    // Use this for initialization
    void Start()
    {
        var lobbiesModule = FindObjectOfType<LobbiesModule>();
        if (_lobbyFactory == null)
            _lobbyFactory = LobbyFactories.Classic;
        lobbiesModule.AddFactory(new LobbyFactoryAnonymous(LobbyFactories.CLASSIC_LOBBY, lobbiesModule, _lobbyFactory));
        FindObjectOfType<MasterServerBehaviour>().SetHandler(MsgOperationCode.LOBBY_KICK_MEMBER, message =>
        {
            var packet = message.Deserialize(new LobbyKickMemberPacket());
            var lobby = lobbiesModule.GetLobby(packet.LobbyID) as CustomBaseLobby;
            if (lobby == null)
            {
                message.Respond("Lobby not found", ResponseStatus.Failed);
                return;
            }
            lobby.OnMemberKick(packet);
            message.Respond(ResponseStatus.Success);
        });
    }
}
