/*
 * The spawned game server's scene, built in code: its link to the master (GameServer), the UNET
 * host with the player and round-manager prefabs, and the game's levels. The match comes from the
 * spawn arguments (Msf.Args); no typed input is needed, the log shows each state.
 */
using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public static class GameServerScene
{
    public static void Build()
    {
        GameScene.Build();
        // The in-game GUI the round and player scripts write to comes with the first level, when
        // the round manager it reads exists.
        UnityAction<Scene, LoadSceneMode> firstLevel = null;
        firstLevel = (scene, mode) =>
        {
            SceneManager.sceneLoaded -= firstLevel;
            Object.Instantiate(GameScene.GuiPrefab);
        };
        SceneManager.sceneLoaded += firstLevel;
        var root = Ui.Object("GameServer", null, false);
        var network = root.AddComponent<UnetNetworkManager>();
        network.playerPrefab = GameScene.PlayerPrefab;
        network.roundManagerPrefab = GameScene.RoundManagerPrefab;
        // The server's own UNET client plays no part: only the remote players get a player.
        network.autoCreatePlayer = false;
        network.GameRoom = root.AddComponent<UnetGameRoom>();
        var gameServer = root.AddComponent<GameServer>();
        gameServer.unetNetworkManager = network;
        var unet = root.AddComponent<UnetGameServer>();
        unet.gameServer = gameServer;
        unet.unetNetworkManager = network;
        root.SetActive(true);
    }
}
