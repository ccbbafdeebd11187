/*
 * Keeps one golf player's networked state in step between server and clients: name, chosen ball
 * and trail, current hole, and per-hole stroke and fruit-score lists. It mirrors that state into a
 * scoreboard row, the ball's look and the on-screen hole text. The local player's instance sends
 * its name, cosmetics and the creation of both 19-entry lists to the server through commands. The
 * server changes the synced fields and lists, and clients react through SyncVar hooks and the list
 * callbacks. Entries 0 to 17 of each list hold one hole and entry 18 a running total, which server
 * updates shift by each hole's change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public partial class PlayerNetworkStats : NetworkBehaviour
{
    public TextMesh playerNameText;
    public GameObject ball;
    /// <summary>
    /// Start leaves this unset on a server that has no MSFClientController, and
    /// UpdateActualStrokeText then fills it on first use.
    /// </summary>
    [HideInInspector]public Text actualStrokesText;


    [SyncVar(hook = "OnPlayerNameChanged")]
    public string playerName;
    [SyncVar(hook = "ClientUpdateBall")]
    public int ballIndex;
    [SyncVar(hook = "ClientUpdateTrail")]
    public int trailIndex;
    [SyncVar(hook = "OnHoleIndexChanged")]
    public int actualHoleIndex;
    /// <summary>
    /// Holds 19 entries once CmdStrokeListCreate runs: 0 to 17 are holes and 18 is the total. A
    /// hole that reached the stroke limit is stored as -(maxStrokesPerRound + 1), so readers take
    /// Mathf.Abs for display.
    /// </summary>
    public SyncListInt totalStrokes = new SyncListInt();
    /// <summary>
    /// Uses the same 19-entry layout for fruit score, with the total at index 18.
    /// </summary>
    public SyncListInt totalScore = new SyncListInt();

    public GameObject playerScoreBoardPrefab;
    [HideInInspector]
    public ScoreBoardElement playerScoreBoard;
    [HideInInspector]
    public GameObject playersScoreBoardParent;

    public int currentLevel;
    /// <summary>
    /// Marks this player's own scoreboard row, and is used again when RestartHole resets a hole
    /// cell.
    /// </summary>
    public Color localColor = Color.black;
    public bool isSpectated;

    #region Unity
    public override void OnStartLocalPlayer()
    {
        if (!isLocalPlayer)
            return;
        // The master-server account name is used while connected, otherwise the locally stored
        // user name; the command makes the server's SyncVar match so other clients receive it.
        if (Barebones.MasterServer.Msf.Connection.IsConnected)
        {
            playerName = Barebones.MasterServer.Msf.Client.Auth.AccountInfo.Username;
        }
        else
        {
            playerName = ReklamySkript.uzivatelskeMeno;
        }
        CmdPlayerNameUpdate(playerName);

        // Ball and trail come from the lobby selection and are set locally and on the server,
        // whose change reaches other clients through the hooks.
        ballIndex = LobbyInfo.myBallIndex;
        trailIndex = LobbyInfo.myTrailIndex;
        CmdUpdateBall(ballIndex);
        CmdUpdateTrail(trailIndex);
    }

    void Start()
    {
        //kontrola lebo Singleton je null ak hrame level.
        if (!UnetNetworkManager.sSingleton.isServer || MSFClientController.singleton != null)
        {
            // Only an instance that draws UI takes the stroke text: any non-server instance, or a
            // server that also has an MSFClientController.
            actualStrokesText = GUIReferences.strokeText;
        }
        playersScoreBoardParent = References.playersScoreBoardParent;

        totalStrokes.Callback = OnStrokeChanged;

        totalScore.Callback = OnScoreChanged;

        // Calling the hooks by hand applies values that were already synced when the object
        // spawned, since those arrive without a hook call.
        OnPlayerNameChanged(playerName);
        ClientUpdateBall(ballIndex);
        ClientUpdateTrail(trailIndex);

        // Every player instance gets its own row, so each client lists all players; the row must
        // exist before ChangeScoreboardTextColor uses it.
        CreatePlayerScoreBoardInstance();

        if (isLocalPlayer == false) return;


        // Only the owner colours its row and asks the server to build both lists, which then reach
        // all clients as SyncLists.
        ChangeScoreboardTextColor();
        CreateStrokeList();
        CmdScoreListCreate();
    }
    #endregion

    [ClientRpc]
    public void RpcSetLevelAndStartHole(int level, int startHole,bool isRandomObjects)
    {
        currentLevel = level;
        if (isLocalPlayer)
        {
            // startHole is 1-based, so 1 becomes index 0; the server drops anything outside 0 to
            // 17.
            CmdChangeActualHoleOnServer(startHole - 1);            
            UpdateHoleText();
        }
    }

    private void ChangeScoreboardTextColor()
    {
        playerScoreBoard.SetAsLocal(localColor);
    }
    private void CreatePlayerScoreBoardInstance()
    {
        GameObject scoreboard = Instantiate(playerScoreBoardPrefab);
        scoreboard.transform.SetParent(playersScoreBoardParent.transform,false);
        scoreboard.name = playerName + "ScoreBoard";
        playerScoreBoard = scoreboard.GetComponent<ScoreBoardElement>();
        playerScoreBoard.SetName(playerName);
    }

    public void AddOneStrokeOnActualLevel()
    {
        // The server, not this client, applies the stroke limit to the new count; the lists must
        // already be filled.
        CmdUpdateStrokeOnActualLevel(totalStrokes[actualHoleIndex] + 1);
    }

    private void ResetStrokesOnActualLevel()
    {
        // The hole's magnitude leaves the total locally first, since a capped hole holds a
        // negative value. The total is sent last: the server folds the hole change into its own
        // total, then the second command overwrites that total with the value computed here.
        totalStrokes[18] -= Mathf.Abs(totalStrokes[actualHoleIndex]);
        totalStrokes[actualHoleIndex] = 0;
        CmdUpdateStrokeOnIndex(actualHoleIndex, totalStrokes[actualHoleIndex]);
        CmdUpdateStrokeOnIndex(18, totalStrokes[18]);

        UpdateActualStrokeText(totalStrokes[actualHoleIndex].ToString());
        playerScoreBoard.SetStrokesOnHoleIndex(actualHoleIndex, totalStrokes[actualHoleIndex]);
        playerScoreBoard.SetTotalStrokes(totalStrokes[18]);
    }

    public void UpdateActualStrokeText(string text)
    {
        if (actualStrokesText == null)
        {
            actualStrokesText = GUIReferences.strokeText;
        }
        actualStrokesText.text = text;
    }

    void CreateStrokeList()
    {
        CmdStrokeListCreate();
    }

    void OnPlayerNameChanged(string name)
    {
        // The hook must store the new value itself; the scoreboard row may not exist yet when this
        // runs before Start.
        playerName = name;
        playerNameText.text = name;
        gameObject.name = name;

        if(playerScoreBoard != null)
        {
            playerScoreBoard.SetName(playerName);
        }
    }
    #region Commands

    [Command]
    public void CmdPlayerNameUpdate(string name)
    {
        this.playerName = name;
    }

    [Command]
    void CmdStrokeListCreate()
    {
        // Appends 18 hole slots plus the total slot at index 18.
        for (int i = 0; i < 19; i++)
        {
            totalStrokes.Add(0);
        }
    }

    [Command]
    void CmdScoreListCreate()
    {
        for (int i = 0; i < 19; i++)
        {
            totalScore.Add(0);
        }
    }

    private void UpdateScoreboardHolesOnServer(int index)
    {
        // Runs on the server after each stroke change and shows magnitudes, so a capped hole
        // appears as the cap count.
        playerScoreBoard.SetStrokesOnHoleIndex(index, Mathf.Abs(totalStrokes[index]));
        playerScoreBoard.SetTotalStrokes(totalStrokes[18]);
    }

    private void UpdateScoreboardScoresOnServer(int index)
    {
        playerScoreBoard.SetScoreOnHoleIndex(index, Mathf.Abs(totalScore[index]));
        playerScoreBoard.SetTotalScore(totalScore[18]);
    }

    [Command]
    public void CmdUpdateStrokeOnIndex(int index, int value)
    {
        // Indices outside the list are ignored, including every index before the list is filled.
        if (index < 0 || index >= totalStrokes.Count)
        {
            return;
        }
        // A hole reaching maxStrokesPerRound counts as maxStrokesPerRound + 1 in the total and is
        // stored negated. With a limit of 10, a hole at 9 receiving 10 adds 11 - 9 = 2 and stores
        // -11. Index 18 skips the cap, so sending the total sets it directly.
        int maxStrokes = RoundManager.singleton.maxStrokesPerRound + 1;
        if (index != 18 && value >= RoundManager.singleton.maxStrokesPerRound)
        {
            totalStrokes[18] += maxStrokes - totalStrokes[index];
            value = -maxStrokes;
            //give points for death
        }
        else
        {
            totalStrokes[18] += value - totalStrokes[index];
        }
        totalStrokes[index] = value;

        UpdateScoreboardHolesOnServer(index);
    }

    [Command]
    public void CmdUpdateStrokeOnActualLevel(int value)
    {
        // Applies the same cap to the server's actualHoleIndex without a range check; with a limit
        // of 10 and the hole at 3, a value of 4 adds 1 to the total.
        int maxStrokes = RoundManager.singleton.maxStrokesPerRound + 1;
        if (value >= RoundManager.singleton.maxStrokesPerRound)
        {
            totalStrokes[18] += maxStrokes - totalStrokes[actualHoleIndex];
            value = -maxStrokes;
            //give points for death
        }
        else
        {
            totalStrokes[18] += value - totalStrokes[actualHoleIndex];
        }
        totalStrokes[actualHoleIndex] = value;
        UpdateScoreboardHolesOnServer(actualHoleIndex);
    }

    /*
     * kontrola la ked je track update strokes na maximalnu hodnotu vyhodi to maximalnu hodnotu -max,
     * aby sme vedeli, ci si to s lopticou tridi.
     */

    [Command]
    public void CmdSetMaxStrokesOnActualLevel()
    {
        // Mathf.Abs keeps the total right whether the hole was normal or already capped: with a
        // limit of 10 and the hole at 4, the total gains 7 and the hole becomes -11; a second call
        // adds 0.
        int maxStrokes = RoundManager.singleton.maxStrokesPerRound + 1;
        totalStrokes[18] += maxStrokes - Mathf.Abs(totalStrokes[actualHoleIndex]);
        totalStrokes[actualHoleIndex] = -maxStrokes;

        UpdateScoreboardHolesOnServer(actualHoleIndex);
    }

    IEnumerator WaitForStrokeEnd()
    {
        // Controls are disabled and the ball gets 0.2 s to pick up speed so the speed check does
        // not pass at once; then the loop polls each frame until the speed drops under 0.2.
        var rb = ball.GetComponent<Rigidbody>();
        Debug.LogWarning("cakam konstantny cas na to kym sa pohne lopticka - mozno vypnut controls");
        ClickRenderLineScript.singleton.DisableControls();
        yield return new WaitForSeconds(0.2f);// cakal som aby sa lopta stihla rozhybat

        while (rb.velocity.magnitude >= 0.2)
        {
            yield return null;
        }

        // A stopped ball scores the hole as zero fruit and capped strokes, reports the round
        // completed, and shows entry 6 of GUIReferences.vypisy.
        CmdUpdateScoreOnActualLevel(0);
        CmdSetMaxStrokesOnActualLevel();
        GetComponent<PlayerNetworkManager>().CmdProvideRoundCompletedToServer(true);

        GameObject vypis = GUIReferences.vypisy[6];

        ShowEndRoundAnimation(vypis);
    }

    [Command]
    public void CmdSetScoreboardCompleted(bool completed)
    {
        // Relays through the server so every client marks this player's row, each using its own
        // copy of actualHoleIndex.
        RpcSetScoreboardCompleted(completed);
    }

    [ClientRpc]
    public void RpcSetScoreboardCompleted(bool completed)
    {
        if (playerScoreBoard == null)
        {
            Debug.LogError("Nie je scoreboard");
            return;
        }
        playerScoreBoard.SetHoleCompleted(actualHoleIndex, completed);
    }

    [Command]
    public void CmdChangeActualHoleOnServer(int hole)
    {
        // Index 18 is the total slot, so only holes 0 to 17 pass.
        if (hole < 0 || hole >= 18)
        {
            return;
        }
        // With a local client (host mode) the SyncVar's hook runs on the change, as the network setter does.
        if (isClient) OnHoleIndexChanged(hole); else actualHoleIndex = hole;
    }

    [Client]
    void OnHoleIndexChanged(int holeIndex)
    {
        Debug.Log("Hole index changed " + holeIndex);
        // Runs on clients when the SyncVar changes and on a host through
        // CmdChangeActualHoleOnServer.
        this.actualHoleIndex = holeIndex;
        UpdateHoleText();
    }

    [ClientCallback]
    public void FruitHited()
    {
        // Only the owning client scores fruit, so hits seen on other clients add nothing.
        if (!isLocalPlayer)
        {
            return;
        }

        // Each fruit adds 40 to the current hole, and the server shifts the total by the same 40.
        CmdUpdateScoreOnActualLevel(totalScore[actualHoleIndex] + 40);
    }

    private void ResetFruitsOnActualLevel()
    {
        // Mirrors ResetStrokesOnActualLevel: the server zeroes the hole, then the last command
        // sets its total to the value computed here.
        totalScore[18] -= totalScore[actualHoleIndex];
        totalScore[actualHoleIndex] = 0;
        CmdUpdateScoreOnActualLevel(0);
        CmdUpdateScoreOnIndex(18, totalScore[18]);

        playerScoreBoard.SetScoreOnHoleIndex(actualHoleIndex, totalScore[actualHoleIndex]);
        playerScoreBoard.SetTotalScore(totalScore[18]);
    }

    [Command]
    public void CmdUpdateScoreOnActualLevel(int value)
    {
        // With the hole at 40, the total at 100 and a new value of 80, the total becomes 140.
        totalScore[18] += value - totalScore[actualHoleIndex];
        totalScore[actualHoleIndex] = value;
        UpdateScoreboardScoresOnServer(actualHoleIndex);
    }

    [Command]
    public void CmdUpdateScoreOnIndex(int index, int value)
    {
        if (index < 0 || index >= totalScore.Count)
        {
            return;
        }
        totalScore[18] += value - totalScore[index];
        totalScore[index] = value;
        UpdateScoreboardScoresOnServer(index);
    }

    [Command]
    public void CmdUpdateBall(int index)
    {
        ballIndex = index;
    }

    [Command]
    public void CmdUpdateTrail(int index)
    {
        trailIndex = index;
    }

    [ClientCallback]
    void ClientUpdateBall(int index)
    {
        ballIndex = index;
        // A server without MSFClientController draws nothing, so it only keeps the index.
        if (UnetNetworkManager.sSingleton.isServer && MSFClientController.singleton == null)
        {
            return;
        }
        // The texture variant comes from PlayerNetworkManager.randomObjectIndex.
        ChangeTextureForObject(GetComponent<PlayerNetworkManager>().randomObjectIndex);
    }
	public void SetSpectated(bool spectated)
	{
		isSpectated = spectated;
		// Shows the magnitude so a capped hole reads as the cap count.
		UpdateActualStrokeText(Mathf.Abs(totalStrokes[actualHoleIndex]).ToString());
	}

    public void ChangeTextureForObject(int index)
    {
        if (UnetNetworkManager.sSingleton.isServer && MSFClientController.singleton == null)
        {
            return;
        }
        // Names other than the default and plain colour balls load playerTextures/ plus name plus
        // index from Resources; for the listed names texture stays null, clearing any earlier
        // texture so only the colour shows.
        string name = ShopManager.singleton.ballsParent.transform.GetChild(ballIndex).GetComponent<ShopElementsInit>().stringName;
        Texture texture = null;

        if (name != "defaultBall" && name != "colorBallRed" && name != "colorBallBlue" && name != "colorBallGreen" && name != "colorBallPurple" && name != "colorBallYellow")
        {
            texture = Resources.Load("playerTextures/" + name + index, typeof(Texture)) as Texture;
        }

        Material mat = ball.GetComponent<MeshRenderer>().material;
        mat.mainTexture = texture;
		mat.color = ShopManager.singleton.ballsParent.transform.GetChild(ballIndex).GetComponent<InfoTextureColor>().color;
	}

    [ClientCallback]
    void ClientUpdateTrail(int index)
    {
        trailIndex = index;
        if (UnetNetworkManager.sSingleton.isServer && MSFClientController.singleton == null)
        {
            return;
        }

        // Colour and texture both come from the trail entry at trailIndex under
        // ShopManager.trailsParent.
        ball.GetComponent<TrailRenderer>().material.color = ShopManager.singleton.trailsParent.transform.GetChild(trailIndex).GetComponent<InfoTextureColor>().color;
        ball.GetComponent<TrailRenderer>().material.mainTexture = ShopManager.singleton.trailsParent.transform.GetChild(trailIndex).GetComponent<InfoTextureColor>().texture;
    }

    public int GetActualStrokes()
    {
        // Returns a negative number for a hole that hit the stroke cap.
        return totalStrokes[actualHoleIndex];
    }

    [Command]
    public void CmdFindScorePosition()
    {
        // Fewer total strokes rank higher, at a lower sibling index, and rows with a total of 0
        // are passed over. Step 1 walks up past rows with more strokes or a zero total; only if
        // that passes none does step 2 walk down past rows with fewer non-zero strokes. index
        // holds the last row passed, or -1.
        bool higher = false;
        int index = -1;
        int actualindex = playerScoreBoard.transform.GetSiblingIndex();
        actualindex -= 1;
        // 1
        while (actualindex >= 0)
        {
            int playerStrokes = totalStrokes[18];
            int compareScore = playersScoreBoardParent.transform.GetChild(actualindex).GetComponent<ScoreBoardElement>().GetTotalStrokes();
            if (playerStrokes < compareScore || compareScore == 0)
            {             
                index = actualindex;
                actualindex -= 1;
                higher = true;
                continue;
            }
            break;
        }
        // 2
        if (!higher)
        {
            actualindex = playerScoreBoard.transform.GetSiblingIndex();
            actualindex += 1;
            while (actualindex < (playersScoreBoardParent.transform.childCount))
            {
                int playerStrokes = totalStrokes[18];
                int compareScore = playersScoreBoardParent.transform.GetChild(actualindex).GetComponent<ScoreBoardElement>().GetTotalStrokes();
                if (playerStrokes > compareScore && compareScore != 0)
                {                
                    index = actualindex;
                    actualindex += 1;
                    continue;
                }
                break;
            }
        } 

        // Equal strokes are ordered by fruit score, higher first. Each scan restarts from the
        // row's current position: after an upward move it looks only up; otherwise it looks down
        // past equal rows with more score, then up past equal rows with less, the later scan
        // overwriting index.
        actualindex = playerScoreBoard.transform.GetSiblingIndex();
        if (higher)
        {
            actualindex -= 1;
            while ((actualindex >= 0) && (totalStrokes[18] == playersScoreBoardParent.transform.GetChild(actualindex).GetComponent<ScoreBoardElement>().GetTotalStrokes()) && (totalScore[18] > playersScoreBoardParent.transform.GetChild(actualindex).GetComponent<ScoreBoardElement>().GetTotalScore()))
            {
                index = actualindex;
                actualindex -= 1;
            }
        }
        else
        {
            actualindex = playerScoreBoard.transform.GetSiblingIndex();
            actualindex += 1;
            while ((actualindex < (playersScoreBoardParent.transform.childCount)) && (totalStrokes[18] == playersScoreBoardParent.transform.GetChild(actualindex).GetComponent<ScoreBoardElement>().GetTotalStrokes()) && (totalScore[18] < playersScoreBoardParent.transform.GetChild(actualindex).GetComponent<ScoreBoardElement>().GetTotalScore()))
            {
                index = actualindex;
                actualindex += 1;
            }

            actualindex = playerScoreBoard.transform.GetSiblingIndex();
            actualindex -= 1;
            while ((actualindex >= 0) && (totalStrokes[18] == playersScoreBoardParent.transform.GetChild(actualindex).GetComponent<ScoreBoardElement>().GetTotalStrokes()) && (totalScore[18] > playersScoreBoardParent.transform.GetChild(actualindex).GetComponent<ScoreBoardElement>().GetTotalScore()))
            {
                index = actualindex;
                actualindex -= 1;
            }
        }
        // Nothing moves when no row was passed; otherwise the server moves its row and tells
        // clients to match.
        if (index < 0) return;
        playerScoreBoard.transform.SetSiblingIndex(index);
        RpcSetScoreboardSiblingIndex(index);
    }

    [ClientRpc]
    public void RpcSetScoreboardSiblingIndex(int index)
    {
        playerScoreBoard.transform.SetSiblingIndex(index);
    }
    public void HoleEnd()
    {
        // StopCoroutine with a name only stops a coroutine started by that name.
        StopCoroutine("WaitForStrokeEnd");

        // track hole ending by actual total strokes
        int difference = (totalStrokes[actualHoleIndex] - LevelPairs.levelPairs[currentLevel, actualHoleIndex]);

        // Error prevention when hitting wall
        if (Mathf.Abs(difference) > 2)
            return;

        // difference is strokes minus par from LevelPairs; beyond 2 either way nothing shows.
        // Adding 2 maps -2..2 onto entries 0 to 4, so par 3 played in 4 picks entry 3, while one
        // stroke within that range uses entry 5.
        GameObject vypis;
        //+2 pre offset
        if (totalStrokes[actualHoleIndex] != 1)
        {
            vypis = GUIReferences.vypisy[difference + 2];
        }
        else
        {
            vypis = GUIReferences.vypisy[5];
        }

        ShowEndRoundAnimation(vypis);
    }

    private void ShowEndRoundAnimation(GameObject vypis)
    {
        // One stroke fires ShowHoleInOne, any other count Show; VypniGO hides the element and its
        // parent afterwards.
        vypis.transform.parent.gameObject.SetActive(true);
        vypis.SetActive(true);
        string triggerString = string.Empty;
        if (totalStrokes[actualHoleIndex] != 1)
        {
            triggerString = "Show";
        }
        else
        {
            triggerString = "ShowHoleInOne";
        }
        Animator anim = vypis.GetComponent<Animator>();
        anim.SetTrigger(triggerString);
        StartCoroutine(VypniGO(anim, triggerString));
    }

    public IEnumerator VypniGO(Animator anim, string animName)
    {
        // A physics step and a frame pass so the trigger can take effect; then it waits for layer
        // 0 to enter the state named animName and to leave it. If the state is never entered, it
        // keeps waiting.
        yield return new WaitForFixedUpdate();
        yield return null;
        while (!anim.GetCurrentAnimatorStateInfo(0).IsName(animName))
            yield return null;

        while (anim.GetCurrentAnimatorStateInfo(0).IsName(animName))
            yield return null;

        anim.gameObject.SetActive(false);

        anim.transform.parent.gameObject.SetActive(false);
    }

    public void UpdateHoleText()
    {
        // The hole shows 1-based; par uses RoundManager's level when that singleton exists,
        // otherwise MapManager's selected map.
        GUIReferences.holeText.text = (actualHoleIndex + 1).ToString();
        if(RoundManager.singleton != null)
        GUIReferences.parText.text = LevelPairs.levelPairs[RoundManager.singleton.level, actualHoleIndex].ToString();
        else
        GUIReferences.parText.text = LevelPairs.levelPairs[MapManager.singleton.currentlySelectedMap, actualHoleIndex].ToString();
    }

    public void UpdateHoleText(string holeText, string parText)
    {
        GUIReferences.holeText.text = holeText;
        GUIReferences.parText.text = parText;
    }
    internal void RestartHole()
    {
        // Clears strokes and fruit of the current hole, then returns its cell to the normal look.
        ResetStrokesOnActualLevel();
        ResetFruitsOnActualLevel();
        playerScoreBoard.SetHoleNormal(actualHoleIndex, localColor);
    }

    void OutOfTimeVypis()
    {
        // Nothing in this class hides the out-of-time element again.
        GUIReferences.vypisOutOfTime.transform.parent.gameObject.SetActive(true);
        GUIReferences.vypisOutOfTime.SetActive(true);
    }

    void OnDestroy()
    {
        // Removes this player's row from every scoreboard that shows it.
        if (playerScoreBoard != null)
            Destroy(playerScoreBoard.gameObject);
    }

    #endregion COMMANDS

}
