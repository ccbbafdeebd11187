/*
 * Extends the Barebones base lobby, passing construction arguments straight through, and adds
 * broadcasting a kick packet to every lobby member; its game server waits for all its members.
 */
using System.Collections.Generic;
using Barebones.MasterServer;

/// <summary>
/// Created from BaseLobby.cs
/// </summary>
public class CustomBaseLobby : BaseLobby
{
    public CustomBaseLobby(int lobbyId, IEnumerable<LobbyTeam> teams, LobbiesModule module, LobbyConfig config) : base(lobbyId, teams, module, config)
    {
    }

    /// <summary>The spawned game server starts the game once this many players are in.</summary>
    public override bool StartGame()
    {
        Properties["UserCount"] = Members.Count.ToString();
        return base.StartGame();
    }

    public void OnMemberKick(LobbyKickMemberPacket packet)
    {
        Broadcast(Barebones.Networking.MessageHelper.Create(MsgOperationCode.LOBBY_KICK_MEMBER,packet));
    }
}
