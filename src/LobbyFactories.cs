/*
 * Builds the "Classic" lobby: one team, a config where the game starts once all members are ready
 * with no manual start, team switching, replays, live joining or property edits by players, a name
 * taken from the creation properties, and a "random" true/false control preset to "false".
 */
using System.Collections.Generic;
using Barebones.MasterServer;
using Barebones.Networking;

public class LobbyFactories
{
    public const string CLASSIC_LOBBY = "Classic";
    public const string DUEL = "Duel";
    public const string CHALLENGE = "Challenge";
    public static string DefaultName = "Untitled Lobby";

    /// <summary>
    /// Creates a lobby with a single team of 2 to 6 players
    /// </summary>
    /// <param name="module"></param>
    /// <param name="properties"></param>
    /// <returns></returns>
    public static ILobby Classic(LobbiesModule module, Dictionary<string, string> properties, IPeer creator)
    {
        var team = new LobbyTeam("Team")
        {
            MaxPlayers = 6,
            MinPlayers = 2
        };

        var config = new LobbyConfig()
        {
            EnableTeamSwitching = false,
            PlayAgainEnabled = false,
            AllowJoiningWhenGameIsLive = false,
            StartGameWhenAllReady = true,
            EnableManualStart = false,
            AllowPlayersChangeLobbyProperties = false
        };

        // The module supplies the lobby id, and the team array holds only the one team built
        // above.
        var lobby = new CustomBaseLobby(module.GenerateLobbyId(), new[] { team }, module, config);
        lobby.Name = ExtractLobbyName(properties);
        lobby.SetLobbyProperties(properties);
        lobby.AddControl(new LobbyPropertyData
        {
            Label = "Random",
            Options = new List<string>() { "true", "false" },
            PropertyKey = "random"
            
        }, "false");

        return lobby;
    }

    /// <summary>
    /// Extracts a name from properties, or returns default
    /// </summary>
    /// <param name="properties"></param>
    /// <returns></returns>
    public static string ExtractLobbyName(Dictionary<string, string> properties)
    {
        // Without a lobby name key, the shared static DefaultName is returned, which is "Untitled
        // Lobby" unless that field has been changed.
        return properties.ContainsKey(MsfDictKeys.LobbyName) ? properties[MsfDictKeys.LobbyName] : DefaultName;
    }
}
