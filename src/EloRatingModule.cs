/*
 * Turns finished duels into rating changes and answers leaderboard requests. When a duel ends,
 * HandleEndOfDuel picks the rating column from the match's queue type. It then updates the
 * Elo-style ratings and game counts stored as string properties on both matchmaker players. Each
 * player is then written to the database and sent the new values. Leaderboard requests fetch the
 * one-, nine- and eighteen-hole boards one after another through the database accessor and reply
 * with all three in a single response.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Barebones.Logging;
using Barebones.MasterServer;
using MySql.Data.MySqlClient;
using Barebones.Networking;
using System.Linq;

public class EloRatingModule : ServerModuleBehaviour {
    [Header("Logging")]
    public LogLevel LogLevel = LogLevel.Info;
    public BmLogger Logger = Msf.Create.Logger(typeof(EloRatingModule).Name);

    public EloRatingModule() {
    }

    void Start() {

    }

    public override void Initialize(IServer server) {
        base.Initialize(server);
        
        // Message code 9 is routed to the leaderboard handler; the request body is the asking
        // player's username.
        server.SetHandler(MsgOperationCode.LEADERBOARD, HandleTopPlayersRequest);
    }

    /// <summary>
    /// Each board is fetched inside the previous one's callback, so the list always holds elo1,
    /// elo9 and elo18 in that order and the client can decode them by position. If any board comes
    /// back null the chain stops and the request gets no response.
    /// </summary>
    private void HandleTopPlayersRequest(IIncommingMessage message) {
        IEloDatabase db = Msf.Server.DbAccessors.GetAccessor<IEloDatabase>();
        List<LeaderboardPacket> leaderboard = new List<LeaderboardPacket>();

        string username = message.AsString();
        db.GetLeaderBoardElo1(username, delegate(LeaderboardPacket packet) {
            if(packet == null) {
                Logger.Error("Can't get leaderboard for elo1, response packet is NULL");
                return;
            }
            leaderboard.Add(packet);
            db.GetLeaderBoardElo9(username, delegate(LeaderboardPacket packet1) {
                if(packet1 == null) {
                    Logger.Error("Can't get leaderboard for elo9, response packet is NULL");
                    return;
                }
                leaderboard.Add(packet1);
                db.GetLeaderBoardElo18(username, (packet2) => {
                    if(packet2 == null) {
                        Logger.Error("Can't get leaderboard for elo18, response packet is NULL");
                        return;
                    }
                    leaderboard.Add(packet2);

                    if (leaderboard.Count != 3) {
                        Logger.Error("Can't get leaderboard, list count is not 3, but: " + leaderboard.Count);
                        return;
                    }
                    // The three packets are serialised together into one byte array in list order.
                    byte[] data = leaderboard.Select(l => l as ISerializablePacket).ToBytes();
                    message.Respond(data, ResponseStatus.Success);
                });
            });
        });
    }

    /// <summary>
    /// Only two-player matches are rated. The winner string is either a player's username or "-1",
    /// which is handled as a result with no winner. An unknown name is logged and nothing is
    /// changed.
    /// </summary>
    public void HandleEndOfDuel(Match match, string winner) {
        if(match.Players.Count != 2) {
            Logger.Error("Players in match: " + match.Players.Count + ". This is not duel");
            return;
        }
        if(string.IsNullOrEmpty(winner)) {
            Logger.Error("Can't decide who is winner, because winner is not provided [\"" + winner + "\"]");
            return;
        }
        bool foundWinner = false;

        if(winner == "-1") {
            string propertyKey = GetRatingPropertyKey(match.QueueType);
            if(propertyKey == null) {
                Logger.Error("Property key for update elo is NULL");
                return;
            }

            UpdateScoresNoWinner(match.Players, propertyKey);
            return;
        }

        for(int i = 0; i < match.Players.Count; i++) {
            if(match.Players[i].Username == winner) {
                foundWinner = true;
                string propertyKey = GetRatingPropertyKey(match.QueueType);
                if(propertyKey == null) {
                    Logger.Error("Property key for update elo is NULL");
                    return;
                }

                UpdateScores(i, match.Players, propertyKey);
                break;
            }
        }

        if(!foundWinner) {
            Logger.Error("Winner " + winner + " was not found");
        }
    }

    /// <summary>
    /// Rating update for a duel with no winner. Each player's total_games count goes up by one and
    /// won_games is unchanged.
    /// </summary>
    private void UpdateScoresNoWinner(List<MatchmakerPlayer> players, string propertyKey) {
        int k = 400;
        int delta = 30;

        //Get current scores
        Logger.Info("Getting properties of players, key: " + propertyKey);
        // Properties are stored as strings, so each must parse as an integer or Int32.Parse throws
        // and nothing is saved.
        Int32 score1 = Int32.Parse(players[0].GetProperty(propertyKey));
        Int32 score2 = Int32.Parse(players[1].GetProperty(propertyKey));

        //Calculate probabilities of winning for two players
        double p1 = 1 / (Convert.ToDouble(1 + Mathf.Pow(10, ((score2 - score1) / (float)k))));
        double p2 = 1 / (Convert.ToDouble(1 + Mathf.Pow(10, ((score1 - score2) / (float)k))));

        //Setting results of Match between the two players, neither of them won
        var r1 = 0;
        var r2 = 0;

        //Calculating New rating for two players according to results of match
        score1 = Convert.ToInt32(Math.Round(score1 + (delta * (r1 - p1))));
        score2 = Convert.ToInt32(Math.Round(score2 + (delta * (r2 - p2))));

        //Updating new Scores in Object MatchmakerPlayer
        players[0].SetProperty(propertyKey, score1.ToString());
        players[1].SetProperty(propertyKey, score2.ToString());

        int totalGames = Int32.Parse(players[0].GetProperty(EloDbMySQL.TOTAL_GAMES));
        totalGames++;
        players[0].SetProperty(EloDbMySQL.TOTAL_GAMES, totalGames.ToString());

        totalGames = Int32.Parse(players[1].GetProperty(EloDbMySQL.TOTAL_GAMES));
        totalGames++;
        players[1].SetProperty(EloDbMySQL.TOTAL_GAMES, totalGames.ToString());

        UpdatePlayersInDatabase(players);
    }

    /// <summary>
    /// Maps the queue type to its rating column. Any other queue type yields null, which the
    /// callers treat as an error.
    /// </summary>
    private string GetRatingPropertyKey(QueueType queueType) {
        switch (queueType) {
            case QueueType.OneHole:
                return EloDbMySQL.ELO1;
            case QueueType.NineHoles:
                return EloDbMySQL.ELO9;
            case QueueType.EighteenHoles:
                return EloDbMySQL.ELO18;
        }

        return null;
    }

    /// <summary>
    /// Elo update with scale 400 and step 30. The expected score is p = 1 / (1 + 10^((opponent -
    /// own) / 400)), and the new rating is round(own + 30 * (result - p)).
    /// </summary>
    private void UpdateScores(int winnerIndex, List<MatchmakerPlayer> players, string propertyKey) {
        if(string.IsNullOrEmpty(propertyKey)) {
            Logger.Error("PropertyKey is not valid. Can't update scores");
            return;
        }

        int k = 400;
        int delta = 30;

        //Get current scores
        Logger.Info("Getting properties of players, key: " + propertyKey);
        Int32 score1 = Int32.Parse(players[0].GetProperty(propertyKey));
        Int32 score2 = Int32.Parse(players[1].GetProperty(propertyKey));

        //Calculate probabilities of winning for two players
        double p1 = 1 / (Convert.ToDouble(1 + Mathf.Pow(10, ((score2 - score1) / (float)k))));
        double p2 = 1 / (Convert.ToDouble(1 + Mathf.Pow(10, ((score1 - score2) / (float)k))));

        //Setting results of Match between the two players as 1 for win and 0 for lose
        var r1 = winnerIndex == 0 ? 1 : 0;
        var r2 = winnerIndex == 1 ? 1 : 0;

        //Calculating New rating for two players according to results of match
        score1 = Convert.ToInt32(Math.Round(score1 + (delta * (r1 - p1))));
        score2 = Convert.ToInt32(Math.Round(score2 + (delta * (r2 - p2))));

        //Updating new Scores in Object MatchmakerPlayer
        players[0].SetProperty(propertyKey, score1.ToString());
        players[1].SetProperty(propertyKey, score2.ToString());

        int totalGames = Int32.Parse(players[0].GetProperty(EloDbMySQL.TOTAL_GAMES));
        totalGames++;
        players[0].SetProperty(EloDbMySQL.TOTAL_GAMES, totalGames.ToString());

        totalGames = Int32.Parse(players[1].GetProperty(EloDbMySQL.TOTAL_GAMES));
        totalGames++;
        players[1].SetProperty(EloDbMySQL.TOTAL_GAMES, totalGames.ToString());

        // Only the winner's won_games count rises.
        int wonGames = Int32.Parse(players[winnerIndex].GetProperty(EloDbMySQL.WON_GAMES));
        wonGames++;
        players[winnerIndex].SetProperty(EloDbMySQL.WON_GAMES, wonGames.ToString());


        UpdatePlayersInDatabase(players);
    }

    /// <summary>
    /// Writes all five stats for each player from their properties, so every rating property must
    /// already be set and numeric, not just the one changed by this duel.
    /// </summary>
    private void UpdatePlayersInDatabase(List<MatchmakerPlayer> players) {
        IEloDatabase db = Msf.Server.DbAccessors.GetAccessor<IEloDatabase>();

        foreach(var p in players) {
            EloRatingPacket details = new EloRatingPacket {
                Username = p.Username,
                Elo1 = Int32.Parse(p.GetProperty(EloDbMySQL.ELO1)),
                Elo9 = Int32.Parse(p.GetProperty(EloDbMySQL.ELO9)),
                Elo18 = Int32.Parse(p.GetProperty(EloDbMySQL.ELO18)),
                TotalGames = Int32.Parse(p.GetProperty(EloDbMySQL.TOTAL_GAMES)),
                WonGames = Int32.Parse(p.GetProperty(EloDbMySQL.WON_GAMES)),
            };

            // Once that player's row is saved, message code 8 carries the same packet to that
            // player's connection.
            db.UpdateUserElo(details, () => {
                IMessage msg = Msf.Create.Message(MsgOperationCode.ELO_RATING_UPDATE, details);
                p.Peer.SendMessage(msg, DeliveryMethod.ReliableSequenced);
            });
            
        }
    }
}
