/*
 * Drives rounds and the end of a match on the server, as one singleton object that survives scene
 * loads. Players are registered with AddPlayer, and Update counts down remainingTime once
 * StartGame has run. A timeout, or CheckAllPlayersRoundCompleted when everyone finishes, calls
 * RoundEnded. Update then waits timeBetweenEndAndChangeScene, and ChangeScene either loads the
 * next hole scene or calls GameEnd. Each hole scene load starts a coroutine that waits for all
 * client connections to be ready. GameEnd computes per-player rewards in
 * GameCompletedSetOnAllPlayers and reports the winner to gameServer except in training.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using Barebones.MasterServer;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(NetworkIdentity))]
public class RoundManager : NetworkBehaviour
{
    /// <summary>
    /// Round length in seconds: 2 * 60 = 120.
    /// </summary>
    public float roundTime = 2 * 60;
    /// <summary>
    /// Counts down in Update, and is reset to roundTime in Start, RestartHole and before each scene
    /// change.
    /// </summary>
    public float remainingTime = 0;

    [Space]
    public int pocetJamiek = 1;

    public int startHole = 1;
    public int level = 1;

    public int pocetRandomObjektov = 6;
    /// <summary>
    /// Used when drawing the end-of-round result: a player with zero or negative strokes is scored
    /// as this plus one, so they rank below anyone who finished.
    /// </summary>
    public int maxStrokesPerRound = 12;

    public bool isRandomObjects = false;

    public static RoundManager singleton;

    /// <summary>
    /// While true, Update runs the pause timer instead of the round countdown.
    /// </summary>
    bool roundEnd = false;
    /// <summary>
    /// Once set by GameEnd, Update stops, and RemovePlayer will not call GameEnd again.
    /// </summary>
    bool gameEnded = false;

    bool gameStarted = false;
    public float timeBetweenEndAndChangeScene = 5;
    float timer = 0;

    public List<PlayerNetworkManager> players;

    public GameServer gameServer;
    public MatchType matchType;
    /// <summary>
    /// Set only for duels on the OneHole queue. It zeroes every player's points, reports "-1" as
    /// the winner and shows Lose to both duel players.
    /// </summary>
    bool nobodyCompletedRound = false;

    #region multipliers
    [Space]
    public float firstPlaceMultiplier = 0.3f;
    public float secondPlaceMultiplier = 0.2f;
    public float thirdPlaceMultiplier = 0.1f;
    /// <summary>
    /// Duel and challenge points: the winner gets this base, every player gets
    /// duelHoleCompletedReward per completed hole, then the sum is scaled by 1.3.
    /// </summary>
    public float duelWinReward = 20;
    public float duelHoleCompletedReward = 10;
    #endregion

    private void Awake()
    {
        // The newest instance wins; the older instance's whole GameObject is destroyed.
        if (singleton != null)
        {
            Debug.LogError(this.GetType() + " | Awake() instancia singletonu uz existuje -> destroy stary singleton - " + singleton.gameObject.name);
            Destroy(singleton.gameObject);
            singleton = null;
        }
        singleton = this;

        // Unsubscribed in OnDestroy.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneChanged;
    }
    void Start()
    {
        players = new List<PlayerNetworkManager>();

        // Keeps the manager and its players list alive across the hole scene loads done by
        // ChangeScene.
        DontDestroyOnLoad(this.gameObject);

        remainingTime = roundTime;
        timer = timeBetweenEndAndChangeScene;

        Debug.Log(this.GetType() + " | Round manager started");
    }

    public void AddPlayer(PlayerNetworkManager player)
    {
        // Finishes the pending MSFClientController promise when that controller exists in this
        // process.
        if (MSFClientController.singleton != null)
        {
            MSFClientController.singleton.FinishPromise();
        }
        players.Add(player);
        player.playerNetworkStats.RpcSetLevelAndStartHole(level, startHole, isRandomObjects);
        if (isRandomObjects)
        {
            // Random.Range with ints excludes the upper bound, so the index is 0 to
            // pocetRandomObjektov - 1.
            int random = Random.Range(0, pocetRandomObjektov);
            player.CmdChangeBallObjectIndex(random, false);
        }
        else
        {
            player.CmdChangeBallObjectIndex(0, false);
        }
        player.RpcChangePositionToSpawnPoint(false);
    }

    public void RemovePlayer(PlayerNetworkManager player)
    {
        players.Remove(player);
        if (players.Count == 1)
        {
            if (matchType == MatchType.Duel || matchType == MatchType.Challenge)
            {
                if (!gameEnded)
                    GameEnd(true);
            }

        }
        if (players.Count == 0)
        {
            if (matchType != MatchType.Training)
            {
                gameServer.GoToState_GameEnded(false, string.Empty, "No players");
            }
        }
    }

	/// <summary>
	/// ServerCallback makes Update do nothing on clients.
	/// </summary>
	[ServerCallback]
    void Update()
    {
        if (gameEnded || !gameStarted || players.Count == 0) { return; }
        if (!roundEnd)
        {
            if (remainingTime > 0)
            {
                remainingTime -= Time.deltaTime;
                // ClientRpc sent through the first player's object only, so every client observing
                // it gets the time once per frame.
                players[0].RpcUpdateRoundTime(remainingTime);
            }
            else
            {
                players[0].RpcUpdateRoundTime(0);
                // Unfinished players are given score 0 and max strokes before RoundEnded shows the
                // results.
                CheckWhoDontCompletedRound();
                RoundEnded();
            }
        }
        else
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
            }
            else
            {
                // Reset before ChangeScene, so the next hole starts a fresh countdown.
                roundEnd = false;
                remainingTime = roundTime;
                ChangeScene();
            }
        }
    }

	[Server]
    void RoundEnded()
    {
        players[0].RoundEnd();
        if (matchType == MatchType.Duel || matchType == MatchType.Challenge)
            VypisStavKolaNaKonci();
        // Restarted here so the pause always lasts the full timeBetweenEndAndChangeScene, even
        // when the round ends early.
        timer = timeBetweenEndAndChangeScene;
        roundEnd = true;
    }

	[Server]
    void CheckWhoDontCompletedRound()
    {
        int playersNotFinished = 0;
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null)
            {
                if (players[i].roundCompleted == false)
                {
                    var stats = players[i].GetComponent<PlayerNetworkStats>();

                    stats.CmdUpdateScoreOnActualLevel(0);
                    stats.CmdSetMaxStrokesOnActualLevel();

                    playersNotFinished++;
                }
            }
        }
        // Only a one-hole duel where every listed player failed to finish counts as nobody
        // completing.
        if (matchType == MatchType.Duel && gameServer.queueType == QueueType.OneHole)
        {
            if (players.Count == playersNotFinished)
            {
                Logs.Info("Nobody completed round in duel on 1 hole");
                nobodyCompletedRound = true;
            }
        }
    }

	[Server]
    public bool CheckAllPlayersRoundCompleted()
    {
        bool allCompleted = true;

        bool nobodyCompleted = true;
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null)
            {
                if (players[i].roundCompleted == false)
                {
                    allCompleted = false;
                }
                if (players[i].playerNetworkStats.GetActualStrokes() > 0)
                {
                    nobodyCompleted = false;
                }
            }
        }
        if (matchType == MatchType.Duel && gameServer.queueType == QueueType.OneHole)
        {
            nobodyCompletedRound = nobodyCompleted;
        }
        if (allCompleted)
        {
            timer = timeBetweenEndAndChangeScene;
            RoundEnded();
        }
        return allCompleted;
    }

	[Server]
    void SetAllPlayersRoundCompletedTo(bool completed)
    {
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null)
            {
                players[i].roundCompleted = completed;
                players[i].CmdProvideRoundCompletedToServer(completed);
            }
        }
    }

	[Server]
    string GameCompletedSetOnAllPlayers(bool disconnect)
    {
        string winnerName = string.Empty;
        PlayerNetworkStats winner;
        if (matchType == MatchType.Training && pocetJamiek == 1)
        {
            winner = players[0].playerNetworkStats;
            int winnerTotalStrokes = winner.totalStrokes[winner.actualHoleIndex];
            // The difference picks the stars: at least 2, or a one-stroke hole, gives 3 stars and
            // 50; between -1 and 1 gives 2 stars and 20; -2 or lower gives 1 star and 10. A
            // levelPairs entry of 4 with 3 strokes gives a difference of 1, so 2 stars.
            int diffrenceNumber = LevelPairs.levelPairs[winner.currentLevel, winner.actualHoleIndex] - winnerTotalStrokes;
            int reward = 0;
            // Key such as "Level2_Hole5". PlayerPrefs.GetInt returns 0 when the key is missing, so
            // an unplayed hole counts as zero stars.
            int isActuallyStarred = PlayerPrefs.GetInt("Level" + level + "_Hole" + startHole);
            int starsToReward = 0;
            // Zero strokes leaves starsToReward and reward at 0.
            if (winnerTotalStrokes > 0)
            {
                if (diffrenceNumber >= 2 || winnerTotalStrokes == 1)
                {
                    starsToReward = 3;
                    reward = 50;
                    Debug.Log("davam 3 hviezdy");

                    // Stars already stored reduce the reward. A 3-star result over 1 stored star
                    // pays 40, over 2 pays 30, and over 3 pays 0.
                    if (isActuallyStarred == 1)
                    {
                        reward -= 10;
                    }
                    else if (isActuallyStarred == 2)
                    {
                        reward -= 20;
                    }
                    else if (isActuallyStarred == 3)
                    {
                        reward = 0; //0 points
                    }
                }
                else if (diffrenceNumber < 2 && diffrenceNumber > -2)
                {
                    starsToReward = 2;
                    reward = 20;
                    Debug.Log("davam 2 hviezdy");

                    if (isActuallyStarred == 1)
                    {
                        reward -= 10;
                    }
                    else if (isActuallyStarred == 2)
                    {
                        reward = 0; //0 points
                    }
                    else if (isActuallyStarred == 3)
                    {
                        reward = 0; //0 points
                    }
                }
                else if (diffrenceNumber <= -2)
                {
                    starsToReward = 1;
                    reward = 10;
                    Debug.Log("davam 1 hviezdu");

                    if (isActuallyStarred == 1)
                    {
                        reward = 0; //0 points
                    }
                    else if (isActuallyStarred == 2)
                    {
                        reward = 0; //0 points
                    }
                    else if (isActuallyStarred == 3)
                    {
                        reward = 0; //0 points
                    }
                }
            }
            // Only an improvement is saved, so a worse replay never lowers the stored stars.
            if (isActuallyStarred < starsToReward)
            {
                PlayerPrefs.SetInt("Level" + level + "_Hole" + startHole, starsToReward);
            }
            // Index 18 of totalScore and totalStrokes is read as the whole-game total here and in
            // the loop below.
            int score = winner.totalScore[18];
            players[0].GameCompletedStars(winner.totalStrokes[18], reward, score, starsToReward);
            return winner.playerName;
        }
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null)
            {
                winner = players[i].GetComponent<PlayerNetworkStats>();
                // Solo training over several holes uses the same star scheme on the index-18
                // totals. The thresholds are ±10 instead of ±2, stored under
                // "Level{level}_HoleAll".
                if (matchType == MatchType.Training && players.Count == 1)
                {
                    int zaOdohranyPocetTahov = winner.totalStrokes[18];
                    int diffrenceNumber = LevelPairs.levelPairs[winner.currentLevel, 18] - zaOdohranyPocetTahov;
                    int reward = 0;
                    int isActuallyStarred = PlayerPrefs.GetInt("Level" + level + "_HoleAll");
                    int starsToReward = 0;
                    if (zaOdohranyPocetTahov > 0)
                    {
                        if (diffrenceNumber >= 10)
                        {
                            starsToReward = 3;
                            reward = 50;
                            Debug.Log("davam 3 hviezdy");

                            if (isActuallyStarred == 1)
                            {
                                reward -= 10;
                            }
                            else if (isActuallyStarred == 2)
                            {
                                reward -= 20;
                            }
                            else if (isActuallyStarred == 3)
                            {
                                reward = 0; //0 points
                            }
                        }
                        else if (diffrenceNumber < 10 && diffrenceNumber > -10)
                        {
                            starsToReward = 2;
                            reward = 20;
                            Debug.Log("davam 2 hviezdy");

                            if (isActuallyStarred == 1)
                            {
                                reward -= 10;
                            }
                            else if (isActuallyStarred == 2)
                            {
                                reward = 0; //0 points
                            }
                            else if (isActuallyStarred == 3)
                            {
                                reward = 0; //0 points
                            }
                        }
                        else if (diffrenceNumber <= -10)
                        {
                            starsToReward = 1;
                            reward = 10;
                            Debug.Log("davam 1 hviezdu");

                            if (isActuallyStarred == 1)
                            {
                                reward = 0; //0 points
                            }
                            else if (isActuallyStarred == 2)
                            {
                                reward = 0; //0 points
                            }
                            else if (isActuallyStarred == 3)
                            {
                                reward = 0; //0 points
                            }
                        }
                    }
                    if (isActuallyStarred < starsToReward)
                    {
                        Debug.LogError("zapisujem do prefs");
                        PlayerPrefs.SetInt("Level" + level + "_HoleAll", starsToReward);
                    }
                }

                int money = 0;
                bool isWinner = false;

                // Placement follows the scoreboard row's sibling order, with row 0 treated as
                // first. A lone player is always first.
                if (winner.playerScoreBoard.transform.GetSiblingIndex() == 0 || players.Count == 1)
                {
                    money = Mathf.RoundToInt(winner.totalScore[18] * firstPlaceMultiplier);
                    winnerName = nobodyCompletedRound == false? winner.playerName : "-1";
                    isWinner = true;
                }
                else if (winner.playerScoreBoard.transform.GetSiblingIndex() == 1)
                {
                    money = Mathf.RoundToInt(winner.totalScore[18] * secondPlaceMultiplier);
                }
                else if (winner.playerScoreBoard.transform.GetSiblingIndex() == 2)
                {
                    money = Mathf.RoundToInt(winner.totalScore[18] * thirdPlaceMultiplier);
                }
                // Training and Duel never pay money, so only other match types keep the placement
                // money.
                if (matchType == MatchType.Training || matchType == MatchType.Duel)
                {
                    money = 0;
                }
                int points = winner.totalScore[18];
                int numberOfHolesCompleted = 0;
                Debug.Log("Player completed: " + players[i] + ", iswinner: " + isWinner +", nobodyCompleted?: " + nobodyCompletedRound);
                if (matchType == MatchType.Duel || matchType == MatchType.Challenge)
                {
                    Debug.Log("duel | challenge");
                    // With startHole 1 and actualHoleIndex 2, 2 holes count as completed. A winner
                    // gets (20 + 2 * 10) * 1.3 = 52 with default rewards, and a loser (0 + 20) *
                    // 1.3 = 26; each int cast truncates.
                    numberOfHolesCompleted = (winner.actualHoleIndex - startHole + 1);
                    points = isWinner? (int) duelWinReward : 0;
                    points += (int)(numberOfHolesCompleted * duelHoleCompletedReward); //10 points za odohratu jamku
                    points = (int)(points * 1.3f);
                }
                if (nobodyCompletedRound)
                {
                    points = 0;
                }
                // Training always reports 150 points, overriding both the duel formula and the
                // nobody-completed zeroing.
                if (matchType == MatchType.Training)
                {
                    points = 150;
                }
                players[i].GameCompleted(winner.totalStrokes[18], numberOfHolesCompleted, points, money, disconnect);
            }
        }
        // With no players the loop never runs, so "-1" is returned.
        if (players.Count == 0)
        {
            winnerName = "-1";
        }
        return winnerName;
    }

	[Server]
    public void StartGame(MatchType type)
    {
        matchType = type;
        gameStarted = true;
    }

    void VypisStavKolaNaKonci()
    {
        if (players.Count > 2)
        {
            Logs.Error("Can't draw endround text, because players count is: " + players.Count);
            return;
        }
        if (players.Count == 1)
        {
            players[0].RpcShowEndRoundVypis((int)EndRoundVypis.Won);
            return;
        }
        int player1Strokes = -2;
        int player2Strokes = -2;
        player1Strokes = players[0].playerNetworkStats.GetActualStrokes();
        player2Strokes = players[1].playerNetworkStats.GetActualStrokes();

        //duel
        if (player1Strokes == -2 || player2Strokes == -2)
        {
            Debug.LogError("Nieco sa pokazilo pri nacitavani skore pre vypis na konci kola");
            return;
        }
        if (player2Strokes <= 0)
        {
            // With maxStrokesPerRound 12, a player with 0 strokes is compared as 13.
            player2Strokes = maxStrokesPerRound + 1;
        }
        if (player1Strokes <= 0)
        {
            player1Strokes = maxStrokesPerRound + 1;
        }


        //0-win, 1-lose, 2-draw
        if (nobodyCompletedRound)
        {
            players[0].RpcShowEndRoundVypis((int)EndRoundVypis.Lose);
            players[1].RpcShowEndRoundVypis((int)EndRoundVypis.Lose);
        }
        else if (player2Strokes < player1Strokes)
        {
            //player2 vyhral
            players[0].RpcShowEndRoundVypis((int)EndRoundVypis.Lose);
            players[1].RpcShowEndRoundVypis((int)EndRoundVypis.Won);
        }
        else if (player2Strokes == player1Strokes)
        {
            //remiza
            players[0].RpcShowEndRoundVypis((int)EndRoundVypis.Tied);
            players[1].RpcShowEndRoundVypis((int)EndRoundVypis.Tied);
        }
        else
        {
            //player1 vyhral
            players[0].RpcShowEndRoundVypis((int)EndRoundVypis.Won);
            players[1].RpcShowEndRoundVypis((int)EndRoundVypis.Lose);
        }
    }

	[Server]
    void GameEnd(bool disconnect)
    {
        gameEnded = true;
        players[0].RpcUpdateRoundTime(-1);
        string winnerName = GameCompletedSetOnAllPlayers(disconnect);
        if (matchType != MatchType.Training)
        {
            gameServer.GoToState_GameEnded(true, winnerName, null);
        }
    }

	[Server]
    void ChangeScene()
    {
        players[0].RpcHideEndRoundVypisy();
        // The last hole is reached when actualHoleIndex equals startHole + pocetJamiek - 2. With
        // startHole 1 and pocetJamiek 3, that index is 2.
        if (players[0].playerNetworkStats.actualHoleIndex == startHole + pocetJamiek - 2)
        {
            GameEnd(false);
        }
        else
        {
            var stats = players[0].GetComponent<PlayerNetworkStats>();
            // Scene names are built as "Level{level}_Hole{n}", so level 1 with actualHoleIndex 0
            // loads "Level1_Hole2".
            int nextHole = stats.actualHoleIndex + 2;
            UnetNetworkManager.sSingleton.ServerChangeScene("Level" + level + "_Hole" + nextHole);
            // Passes the current hole's position within the match, counted from startHole.
            players[0].RoundStart(stats.actualHoleIndex - startHole + 1);
        }
    }

    public void DestroyMe()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Resets the round state but not the pause timer. Clearing gameEnded lets Update resume.
    /// </summary>
    public void RestartHole()
    {
        roundEnd = false;
        gameEnded = false;
        remainingTime = roundTime;
    }

	[Server]
    void OnSceneChanged(Scene scene, LoadSceneMode mode)
    {
        if (scene.name.Contains("Hole") && players.Count > 0)
            StartCoroutine(WaitForClientsReady());
    }

    IEnumerator WaitForClientsReady()
    {
        bool allReady = false;
        bool[] wasSet = new bool[players.Count];
        while (!allReady)
        {
            allReady = true; // All clients are ready

            for (int i = 0; i < players.Count; ++i)
            {
                if (!players[i].connectionToClient.isReady)
                {
                    allReady = false; // We found one unready client
                }
                else
                {
                    if (!wasSet[i] && players[i].connectionToClient.isReady)
                    {
                        int random = isRandomObjects? Random.Range(0, pocetRandomObjektov) : 0;
                        players[i].CmdChangeBallObjectIndex(random, true);
                        players[i].RpcZapniGravitaciu();
                        wasSet[i] = true;
                    }

                }
                players[i].CmdShowBall(true);
            }
            yield return null;
        }
        players[0].RpcShowScoreboard(false);
    }

    private void OnDestroy()
    {
        // The static sceneLoaded event would otherwise keep calling OnSceneChanged on a destroyed
        // manager.
        SceneManager.sceneLoaded -= OnSceneChanged;
    }

    /// <summary>
    /// Sent to clients as the int cast of these values through RpcShowEndRoundVypis.
    /// </summary>
    public enum EndRoundVypis
    {
        Won = 0,
        Lose = 1,
        Tied = 2
    }
}
