/*
 * The master server's scene, built in code: the operator's start panel (players per match,
 * editions, port, Start) and the master with its modules and database accessors.
 */
using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the master server from a settings object. An inactive master object receives its database
/// setup and server modules and is switched on only after the spawn command is set. A start panel
/// is then filled with the matchmaker's defaults and the port.
/// </summary>
public static class MasterScene
{
    public static void Build(Settings settings)
    {
        var master = Ui.Object("Master", null, false);
        master.AddComponent<MasterDatabaseSetup>().connectionString = settings.Db;
        master.AddComponent<MasterServerBehaviour>();
        master.AddComponent<CustomAuthModule>();
        var matchmaker = master.AddComponent<CustomMatchmaker>();
        matchmaker.PlayersPerMatch = 2;
        matchmaker.pocetEdicii = 1;
        master.AddComponent<EloRatingModule>();
        master.AddComponent<FriendsModule>();
        master.AddComponent<VersionControll>();
        master.AddComponent<LobbiesModule>();
        master.AddComponent<LobbyFactoriesSetup>();
        master.AddComponent<RoomsModule>();
        master.AddComponent<SpawnersModule>();
        // The spawn setting splits at its first space into program and arguments: "game -a -b"
        // gives "game" and "-a -b"; with no setting the command is null and the arguments empty.
        var spawn = (settings.Spawn ?? "").Split(' ', 2);
        SpawnersModule.SpawnCommand = settings.Spawn == null ? null : spawn[0];
        SpawnersModule.SpawnCommandArgs = spawn.Length > 1 ? spawn[1] : "";
        master.SetActive(true);

        var canvas = Ui.Object("Canvas", null);
        var panel = Ui.Object("ServerStarter", canvas.transform, false);
        var starter = panel.AddComponent<ServerStarter>();
        starter.matchmaker = matchmaker;
        // The fields show 2 players and 1 edition, the values just set on the matchmaker.
        starter.hraci = Ui.Field("Players", panel.transform, matchmaker.PlayersPerMatch.ToString());
        starter.edicie = Ui.Field("Editions", panel.transform, matchmaker.pocetEdicii.ToString());
        starter.Port = Ui.Field("Port", panel.transform, settings.Port.ToString());
        starter.StartMasterButton = Ui.Button("Start", panel.transform, "Start");
        panel.SetActive(true);
    }
}
