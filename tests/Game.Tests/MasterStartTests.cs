/*
 * Checks what a started master leaves behind, using the Master that xUnit hands to every test in
 * the "master" collection. The master server flag is set, the matchmaker holds two players per
 * match and the start button is hidden. A new Player's version check gets "1" back and its
 * players-per-match query gets 2.
 */
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;
using Xunit;

[Collection("master")]
public class MasterStartTests
{
    private readonly Master master;

    public MasterStartTests(Master master)
    {
        this.master = master;
    }

    [Fact]
    public void StartCopiesTheTypedFieldsIntoTheMatchmakerAndHidesTheButton()
    {
        Assert.True(MasterServerBehaviour.IsMasterRunning);
        Assert.Equal(2, master.Module<CustomMatchmaker>().PlayersPerMatch);
        Assert.False(Commands.Find("Canvas/ServerStarter/Start").activeSelf);
    }

    [Fact]
    public void VersionCheckAnswersTheInspectorVersion()
    {
        using (var player = new Player())
            Assert.Equal("1", player.Request(MessageHelper.Create(MsgOperationCode.VERSION_CHECK)).AsString());
    }

    [Fact]
    public void PlayersPerMatchQueryAnswersTheMatchmakersNumber()
    {
        using (var player = new Player())
            Assert.Equal(2, player.Request(MessageHelper.Create((short)MatchmakingMessages.RequestPlayersPerMatch)).AsInt());
    }
}
