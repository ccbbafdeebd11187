/*
 * Registers a lobby factory named "Classic" with the scene's LobbiesModule on start; it builds
 * lobbies with LobbyFactories.Classic unless the shared static factory has already been set.
 */
using Barebones.MasterServer;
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
        lobbiesModule.AddFactory(new LobbyFactoryAnonymous("Classic", lobbiesModule, _lobbyFactory));
    }
}
