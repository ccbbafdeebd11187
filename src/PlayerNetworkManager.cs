/*
 * Keeps one player's networked ball in step across the server and every client: its object shape
 * and physics, its spawn placement, round start and end UI, spectating, and end-of-game rewards. A
 * change of object index goes from CmdChangeBallObjectIndex through RpcRandomIndexChanged to
 * OnRandomIndexChanged on each client. The owning client then sends CmdChangePositionToSpawnPoint,
 * and the resulting Rpc places it at the scene's spawn point and reports that position back
 * through the myPosition SyncVar. When the ball reaches the hole, HoleHited marks roundCompleted
 * locally and on the server. The SyncVar hook then switches spectate mode on, and it reads
 * roundCompleted on the other player objects to choose whom to watch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Logs = Barebones.MasterServer.Logs;

public class PlayerNetworkManager : NetworkBehaviour
{
    /// <summary>
    /// Server-owned copy of the player's root position; CmdChangePlayerPositionOnServer writes it
    /// and the hook moves the transform on each client.
    /// </summary>
    [SyncVar(hook = "OnPlayerPositionChanged")]
    Vector3 myPosition;

    /// <summary>
    /// -1 means no object chosen yet; 0 selects the ball with its sphere collider, and any positive
    /// index loads a mesh and uses the mesh collider. It is not a SyncVar, so clients receive new
    /// values only through RpcRandomIndexChanged.
    /// </summary>
    public int randomObjectIndex = -1;

    public GameObject ball;

    public PlayerNetworkStats playerNetworkStats;

    public Camera playerCamera;

    [HideInInspector]
    public Text roundTimeText;

    [HideInInspector]
    public Button resetButton;

    /// <summary>
    /// Set when this player has finished the current hole; other clients read it on every player
    /// object to build the list of players still worth spectating.
    /// </summary>
    [SyncVar(hook = "SyncRoundCompleted")]
    public bool roundCompleted;
    PlayerNetworkManager spectatedPlayer;
    /// <summary>
    /// Position in the filtered list of unfinished players that SwitchToNextPlayer and
    /// SwitchToPreviousPlayer rebuild each time, so the same index can point at a different player
    /// if someone finished in between.
    /// </summary>
    int actualSpectIndex;

    /// <summary>
    /// Cached the first time GameCompletedStars runs, before StarsAnimation replaces any sprite, so
    /// ResetStars can put the empty star back.
    /// </summary>
    Sprite emptyStarSprite;

    /// <summary>
    /// Layers the downward spawn raycast in GetSpawnPosition may hit.
    /// </summary>
    public LayerMask spawnLayerMask;

    private void OnDestroy() {
        if (RoundManager.singleton != null) {
            RoundManager.singleton.RemovePlayer(this);
        }
        // Removing a handler that was never added is a no-op in C#, so this also holds for
        // non-local players that never subscribed.
        SceneManager.sceneLoaded -= OnSceneChanged;
    }

    public override void OnStartLocalPlayer() {
        // Only the local player subscribes, so each client reacts to a scene load through one
        // player object.
        SceneManager.sceneLoaded += OnSceneChanged;
        playerNetworkStats.CmdSetScoreboardCompleted(false);
    }
    private void Start()
    {
        // Every player instance shares the one round timer text, so an Rpc from any player object
        // updates the same label.
        roundTimeText = GUIReferences.RoundTimeText;

        if (isLocalPlayer)
        {
            GUIReferences.HideScoreboard();
            resetButton = GUIReferences.resetButton;
            // Only the local player's reset button is wired, so pressing it never moves another
            // player's ball.
            resetButton.onClick.AddListener(ResetBallToStart);
            SceneCameraScript.SetLastPlayerCamera(playerCamera.gameObject);
        }
        if (RoundManager.singleton != null)
        {
            RoundManager.singleton.AddPlayer(this);
        }
        // Applies the index already present at spawn. For a non-host local player that still holds
        // -1, the index matches the stored value, so only spawn placement is requested and the
        // object is not swapped.
        OnRandomIndexChanged(randomObjectIndex, false);
    }

    [Command]
    public void CmdShowSplash(Vector3 pos) {
        // Routed through the server so the splash appears on every client, not only the one that
        // detected it.
        RpcShowSplash(pos);
    }

    [ClientRpc]
    public void RpcShowSplash(Vector3 pos) {
        WaterSplashManager.singleton.ShowSplash(pos);
    }

    public void HitedByAxe() {
        InstantiateHalfBall();
    }

    void InstantiateHalfBall() {
       GetComponent<PlayerSyncPosition>().HitedByAxe();
    }

    /// <summary>
    /// Waits two seconds, reactivates the ball, then runs the same PlayerSyncPosition handler that
    /// HitedByAxe calls at once.
    /// </summary>
    IEnumerator HitByAxe() {
        yield return new WaitForSeconds(2);
        ball.SetActive(true);
        GetComponent<PlayerSyncPosition>().HitedByAxe();
    }

    public void ResetBallToStart()
    {
        // Re-parents the ball under the player when it has been moved elsewhere, so the zeroed
        // local position below lands at the player's origin.
        if (ball.transform.parent != transform) {
            ball.transform.parent = transform;
        }

        ball.GetComponent<Rigidbody>().velocity = Vector3.zero;
        ball.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

        ball.transform.rotation = Quaternion.Euler(Vector3.zero);
        ball.transform.localPosition = new Vector3(0, 0, 0);
        ball.GetComponent<Rigidbody>().velocity = Vector3.zero;
        ball.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
    }

    [ClientRpc]
    public void RpcShowScoreboard(bool show)
    {
        ShowScoreboard(show);
    }

    public void ShowScoreboard(bool show)
    {
        if (show)
        {
            GUIReferences.ShowScoreboard();
        }
        else
        {
            GUIReferences.HideScoreboard();
        }
    }

    [ClientRpc]
    public void RpcShowSceneCamera(bool show) {
        // Returns on a server process that has no MSFClientController, so the camera buttons are
        // pressed only where that client controller exists.
        if (UnetNetworkManager.sSingleton.isServer && MSFClientController.singleton == null) {
            return;
        }
        if (show) {
            // Invoking the button's onClick reuses whatever camera switch its listeners perform,
            // keeping button state and camera in step.
            GUIReferences.ballCameraButton.onClick.Invoke();
        } else {
            GUIReferences.cameraButton.onClick.Invoke();
        }
    }

    [Client]
    void OnPlayerPositionChanged(Vector3 newPos)
    {
        // With a hook set, UNet hands the new value to the hook instead of storing it, so the hook
        // assigns the field itself before moving the transform.
        myPosition = newPos;
        transform.position = myPosition;
    }

    [Command]
    void CmdChangePlayerPositionOnServer(Vector3 newPos) {
        // Writing the SyncVar on the server pushes the position to all clients, whose hook then
        // moves their copy of this player.
        myPosition = newPos;
        transform.position = myPosition;
    }

    [ClientRpc]
    void RpcRandomIndexChanged(int index, bool changeHole)
    {
        OnRandomIndexChanged( index, changeHole);
    }

    void OnRandomIndexChanged(int index, bool changeHole)
    {
        // The host already stored the index in CmdChangeBallObjectIndex, so the equality check
        // would always pass there. The check therefore applies only to pure clients, where a match
        // means the object was already applied and only placement is needed.
        if (isLocalPlayer && !isServer) {
            if (randomObjectIndex == index || (randomObjectIndex == 0 && index == 0)) {
                CmdChangePositionToSpawnPoint(changeHole);
                return;
            }
        }
        randomObjectIndex = index;
     
        ZmenObjekt(index);
        if (isLocalPlayer)
        {
            CmdChangePositionToSpawnPoint(changeHole);
        }            
    }

    [ClientRpc]
    public void RpcChangePositionToSpawnPoint(bool changeHole) {
        // The Rpc reaches every copy of this player, but only the owning client may move it and
        // issue the follow-up Commands.
        if (!isLocalPlayer) {
            return;
        }
        if (changeHole) {
            // The hole counter is advanced locally first and then mirrored to the server, so both
            // hold the same value.
            playerNetworkStats.actualHoleIndex++;
            playerNetworkStats.CmdChangeActualHoleOnServer(playerNetworkStats.actualHoleIndex);
        }

        
        ResetBall();
        GetComponent<PlayerSyncPosition>().NewHoleStarted();
        // Looks the spawn point up by object name in whatever scene is loaded at the time of the
        // call.
        Transform spawnPoint = GameObject.Find("SpawnPoint").transform;
        if (spawnPoint != null)
        {
            // Aligns the player with the spawn point and turns the follow camera to face the spawn
            // point's forward direction.
            transform.position = GetSpawnPosition(spawnPoint.position);
            transform.rotation = spawnPoint.rotation;
            playerCamera.GetComponent<CameraFollow>().SetRotation(spawnPoint.forward);
            // Reports the new position to the server, whose SyncVar then moves this player on the
            // other clients.
            CmdChangePlayerPositionOnServer(transform.position);
        }
        else {
            Logs.Error("Spawnpoint not found. Scene: " + SceneManager.GetActiveScene().name);
        }
        GUIReferences.HideScoreboard();
        playerCamera.enabled = true;

        // Controls scheme 1 uses on-screen controls, so they are shown again and the aim line
        // starts rendering for the new hole.
        if (ControlsController.actualControlsIndex == 1) {
            GUIReferences.controls.SetActive(true);
            GetComponent<ControlsRef>().controls.GetComponent<ClickRenderLineScript>().StartRender();
        }
    }

    /// <summary>
    /// Casts down from the spawn point up to 100 units on spawnLayerMask and lifts the point so the
    /// ball rests on the surface. For example, a hit at y = 2.0 with a collider whose half height
    /// is 0.25 gives y = 2.25. With no hit, the position is returned unchanged.
    /// </summary>
    Vector3 GetSpawnPosition(Vector3 position) {
        RaycastHit hit;
        if (Physics.Raycast(position, Vector3.down, out hit, 100f, spawnLayerMask, QueryTriggerInteraction.UseGlobal)) {
            Vector3 hitPoint = hit.point;
            Collider ballCollider = ball.GetComponent<SphereCollider>();
            // The sphere collider is enabled only for index 0, so other objects measure their
            // height from the mesh collider.
            if (!ballCollider.enabled) {
                ballCollider = ball.GetComponent<MeshCollider>();
            }
            // bounds.extents is half the world-space size, so adding it places the collider's
            // bottom on the hit point.
            float colliderYPos = ballCollider.bounds.extents.y;
            position.y = hitPoint.y + colliderYPos;
            return position;
        }
        return position;
    }

    public void RoundEnd()
    {
        // Each Rpc is sent from this player's object and therefore runs on every client, not just
        // the owner.
        RpcSetControlsEnabled(false);
        RpcShowScoreboard(true);
        RpcShowSceneCamera(true);
    }

    public void RoundStart(int completedRounds)
    {
        // The direct call covers the server process and the Rpc covers each client, so the check
        // runs on both sides.
        ZobrazReklamu(completedRounds);
        RpcZobrazReklamu(completedRounds);
        RpcSetControlsEnabled(true);
        RpcShowScoreboard(false);
        RpcShowSceneCamera(false);
    }

    [ClientRpc]
    void RpcSetControlsEnabled(bool enable) {
        // The host returns here, so only non-host clients toggle the shared ClickRenderLineScript
        // controls.
        if (isServer) {
            return;
        }
        if (enable) {
            ClickRenderLineScript.singleton.EnableControls();
        } else {
            ClickRenderLineScript.singleton.DisableControls();
        }
    }

    [ClientRpc]
    void RpcZobrazReklamu(int completedRounds) {
        ZobrazReklamu(completedRounds);
    }

    void ZobrazReklamu(int completedRounds) {
        // Fires only on odd completed-round counts: 1, 3 and 5 trigger it, while 0, 2 and 4 do
        // not.
        if (completedRounds % 2 == 1 && completedRounds >= 1) {
            ReklamySkript.instance.ZobrazInterstitial();

        }
    }

    [Command]
    public void CmdChangeBallObjectIndex(int index, bool changeHole)
    {
        // Stored on the server first, then broadcast with the changeHole flag so every client
        // applies the same object.
        randomObjectIndex = index;
        RpcRandomIndexChanged(index, changeHole);
    }

    void ZmenObjekt(int index)
    {
        // Physics setup is done only by the owner, which simulates the ball; other clients only
        // swap mesh, collider and texture.
        if (isLocalPlayer) {
            CheckObjectAndChangePhysics(index);
        }
        // The mesh is loaded from Resources by a path built from the index, so each index needs a
        // matching mesh asset.
        Mesh predloha = (Mesh)Resources.Load("playerMesh/hrac" + index, typeof(Mesh));
        ball.GetComponent<MeshFilter>().mesh = predloha;
        if (index != 0)
        {
            SwitchCollidersToSphere(false);
            // The mesh collider receives the same mesh as the renderer, so collisions follow the
            // visible shape.
            ball.GetComponent<MeshCollider>().sharedMesh = predloha;
        }
        else {
            SwitchCollidersToSphere(true);
        }
        playerNetworkStats.ChangeTextureForObject(index);
    }

    void CheckObjectAndChangePhysics(int index) {
        if(index == 0) {
            ball.GetComponent<BallStartSetup>().SetPhysicsToBall();
        }
        else if(index > 0) {
            ball.GetComponent<BallStartSetup>().SetPhysicsToRandomObject();
        }
        else {
            Debug.LogError("Error, index je -1");
        }
    }

    [ClientRpc]
    public void RpcZapniGravitaciu()
    {
        if (isLocalPlayer)
        {
            ZapniGravitaciu();
        }
    }

    public void ZapniGravitaciu()
    {
        ball.GetComponent<Rigidbody>().useGravity = true;
    }

    void SwitchCollidersToSphere(bool sphere)
    {
        if (sphere)
        {
            // Clears the mesh collider's mesh before disabling it when going back to the sphere,
            // so exactly one collider stays enabled either way.
            ball.GetComponent<MeshCollider>().sharedMesh = null;
        }
        ball.GetComponent<SphereCollider>().enabled = sphere;
        ball.GetComponent<MeshCollider>().enabled = !sphere;
    }

    void ResetBall()
    {
        // Unlike ResetBallToStart this keeps the current parent, and it also resets the stroke
        // display to 0 and the first child's per-level state.
        ball.GetComponent<Rigidbody>().velocity = Vector3.zero;
        ball.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

        ball.transform.rotation = Quaternion.Euler(Vector3.zero);
        ball.transform.localPosition = new Vector3(0, 0, 0);

        GetComponent<PlayerNetworkStats>().UpdateActualStrokeText("0");
        transform.GetChild(0).GetComponent<ZneviditelnenieObjektov>().ResetniPolePriNacitaniLevelu();
    }

    [ClientRpc]
    public void RpcUpdateRoundTime(float time) {
        // -1 is the server's end-of-game marker and replaces the timer with a fixed message.
        if (time == -1) {
            roundTimeText.text = "Game Completed";
            return;
        }
        TimeSpan t = TimeSpan.FromSeconds(time);
        if (roundTimeText != null) {
            // Formats as minutes and two-digit seconds; for example, 75 seconds becomes "1:15".
            roundTimeText.text = t.Minutes.ToString("D1") + ":" + t.Seconds.ToString("D2");
        }
    }

    [ClientCallback]
    public void HoleHited() {
        // ClientCallback already keeps this off a server-only process; this check also skips
        // remote players' copies on the client.
        if (!isLocalPlayer) { 
            return; 
        }

        // A SyncVar set on a client does not propagate, so the value is also sent through
        // CmdProvideRoundCompletedToServer below.
        roundCompleted = true;
        playerNetworkStats.HoleEnd();

        // Gravity and motion are stopped so the ball stays still in the hole; RestartHole and
        // ZapniGravitaciu turn gravity back on.
        ball.GetComponent<Rigidbody>().useGravity = false;
        ball.GetComponent<Rigidbody>().velocity = Vector3.zero;
        ball.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        CmdProvideRoundCompletedToServer(roundCompleted);
        // The ball is hidden on every client through the server relay, not only here.
        CmdShowBall(false);

        if (ControlsController.actualControlsIndex == 1) {
            GUIReferences.controls.SetActive(false);
            GetComponent<ControlsRef>().controls.GetComponent<ClickRenderLineScript>().ClearLineRenderer(true);
        }

    }

    [Command]
    public void CmdShowBall(bool show) {
        RpcShowBall(show);
    }

    [ClientRpc]
    void RpcShowBall(bool show) {
        ball.GetComponent<MeshRenderer>().enabled = show;
    }

    [Client]
    void SyncRoundCompleted(bool completed) {
        roundCompleted = completed;
        // Only the owning client enters or leaves spectate mode; other copies just store the
        // value.
        if (isLocalPlayer && completed != false) {
            ActivateSpectateMod();
        }
        else if (isLocalPlayer && !completed) {
            DeactivateSpectateMod();
        }
    }
    #region Client Command
    [Command]
    public void CmdProvideRoundCompletedToServer(bool completed)
    {
        roundCompleted = completed;
        // Only a finish prompts RoundManager to check whether every player is done; a reset to
        // false just updates the scoreboard.
        if (completed) {
            RoundManager.singleton.CheckAllPlayersRoundCompleted();
        }
        playerNetworkStats.RpcSetScoreboardCompleted(completed);
    }
    #endregion

    [Client]
    public void ActivateSpectateMod()
    {
        gameObject.GetComponentInChildren<ClickRenderLineScript>().DisableControls();
        resetButton.interactable = false;


        // Takes the first player object tagged Player that has not finished, and sets the index to
        // 0 to match the first entry of the filtered list that the switch methods build.
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        for(int i = 0; i < players.Length; i++) {
            if (!players[i].GetComponent<PlayerNetworkManager>().roundCompleted) {
                spectatedPlayer = players[i].GetComponent<PlayerNetworkManager>();
                actualSpectIndex = 0;
                break;
            }
        }
        // If nobody is left to watch, the method returns with controls and reset button already
        // disabled and the player's own camera still active.
        if(spectatedPlayer == null) {
            return;
        }
        playerCamera.gameObject.SetActive(false);
        spectatedPlayer.playerNetworkStats.SetSpectated(true);
        spectatedPlayer.playerCamera.gameObject.SetActive(true);
        SceneCameraScript.SetLastPlayerCamera(spectatedPlayer.playerCamera.gameObject);
        GUIReferences.spectatePanel.SetActive(true);
        GUIReferences.spectatePanel.GetComponentInChildren<Text>().text = spectatedPlayer.name;

        GUIReferences.resetButton.interactable = false;
        GUIReferences.ballCameraButton.interactable = false;
        GUIReferences.cameraButton.interactable = false;
    }

    [Client]
    public void DeactivateSpectateMod()
    {
        gameObject.GetComponentInChildren<ClickRenderLineScript>().EnableControls();
        resetButton.interactable = true;

        playerCamera.gameObject.SetActive(true);
        SceneCameraScript.SetLastPlayerCamera(playerCamera.gameObject);

        // Hides the watched player's camera and clears its spectated mark before this player's own
        // view is restored.
        if(spectatedPlayer != null && spectatedPlayer != gameObject) {
            spectatedPlayer.playerNetworkStats.SetSpectated(false);
            spectatedPlayer.playerCamera.gameObject.SetActive(false);
        }
        GUIReferences.spectatePanel.SetActive(false);
        spectatedPlayer = null;

        GUIReferences.resetButton.interactable = true;
        GUIReferences.ballCameraButton.interactable = true;
        GUIReferences.cameraButton.interactable = true;
    }

    /// <summary>
    /// Rebuilds the list of unfinished players and steps forward with wraparound: with 3
    /// candidates, index 2 goes to 3 and wraps to 0. With no candidates, it clears spectatedPlayer
    /// and leaves the cameras as they were.
    /// </summary>
    public void SwitchToNextPlayer() {
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        List<GameObject> playersToSpectate = new List<GameObject>();
        for (int i = 0; i < players.Length; i++) {
            if (!players[i].GetComponent<PlayerNetworkManager>().roundCompleted) {
                playersToSpectate.Add(players[i]);
            }
        }
        if(playersToSpectate.Count == 0) {
            spectatedPlayer = null;
            return;
        }
        actualSpectIndex++;
        if(actualSpectIndex >= playersToSpectate.Count) {
            actualSpectIndex = 0;
        }

        if (spectatedPlayer != null) {
            spectatedPlayer.playerNetworkStats.SetSpectated(false);
            spectatedPlayer.playerCamera.gameObject.SetActive(false);
        }

        spectatedPlayer = playersToSpectate[actualSpectIndex].GetComponent<PlayerNetworkManager>();
        spectatedPlayer.playerNetworkStats.SetSpectated(true);
        spectatedPlayer.playerCamera.gameObject.SetActive(true);
        SceneCameraScript.SetLastPlayerCamera(spectatedPlayer.playerCamera.gameObject);
        GUIReferences.spectatePanel.GetComponentInChildren<Text>().text = spectatedPlayer.name;
    }

    public void SwitchToPreviousPlayer()
    {
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        List<GameObject> playersToSpectate = new List<GameObject>();
        for (int i = 0; i < players.Length; i++)
        {
            if (!players[i].GetComponent<PlayerNetworkManager>().roundCompleted)
            {
                playersToSpectate.Add(players[i]);
            }
        }
        if (playersToSpectate.Count == 0)
        {
            spectatedPlayer = null;
            return;
        }
        // Steps backward with wraparound: index 0 becomes -1 and is reset to Count - 1.
        actualSpectIndex--;
        if (actualSpectIndex < 0)
        {
            actualSpectIndex = playersToSpectate.Count - 1;
        }

        if (spectatedPlayer != null)
        {
            spectatedPlayer.playerNetworkStats.SetSpectated(false);
            spectatedPlayer.playerCamera.gameObject.SetActive(false);
        }

        spectatedPlayer = playersToSpectate[actualSpectIndex].GetComponent<PlayerNetworkManager>();
        spectatedPlayer.playerNetworkStats.SetSpectated(true);
        spectatedPlayer.playerCamera.gameObject.SetActive(true);
        SceneCameraScript.SetLastPlayerCamera(spectatedPlayer.playerCamera.gameObject);
        GUIReferences.spectatePanel.GetComponentInChildren<Text>().text = spectatedPlayer.name;
    }

    [ClientRpc]
    public void RpcShowEndRoundVypis(int endVypis) {
        if (isLocalPlayer) {
            // The int is compared against RoundManager.EndRoundVypis cast to int; any other value
            // shows nothing.
            if (endVypis == (int)RoundManager.EndRoundVypis.Won) {
                GUIReferences.vypisEndWon.transform.parent.gameObject.SetActive(true);
                GUIReferences.vypisEndWon.SetActive(true);
            } else if (endVypis == (int)RoundManager.EndRoundVypis.Lose) {
                GUIReferences.vypisEndLose.transform.parent.gameObject.SetActive(true);
                GUIReferences.vypisEndLose.SetActive(true);
            } else if (endVypis == (int)RoundManager.EndRoundVypis.Tied) {
                GUIReferences.vypisEndTied.transform.parent.gameObject.SetActive(true);
                GUIReferences.vypisEndTied.SetActive(true);
            }
        }
    }

    [ClientRpc]
    public void RpcHideEndRoundVypisy() {
        GUIReferences.vypisEndWon.SetActive(false);
        GUIReferences.vypisEndTied.SetActive(false);
        GUIReferences.vypisEndLose.SetActive(false);
        // Only the Lose object's parent is deactivated here, while RpcShowEndRoundVypis activates
        // each object's own parent.
        GUIReferences.vypisEndLose.transform.parent.gameObject.SetActive(false);
    }

    public void GameCompletedStars(int strokes, int fruits, int score, int stars) {
        if (!isLocalPlayer) {
            return;
        }
        GUIReferences.HideScoreboard();

        // Removing the listener before adding it keeps repeated completions from registering the
        // click handler more than once.
        GUIReferences.mainMenuEndStarsButton.onClick.RemoveListener(MSFClientController.singleton.TrainingEndButtonClick);
        GUIReferences.mainMenuEndStarsButton.onClick.AddListener(MSFClientController.singleton.TrainingEndButtonClick);

        GUIReferences.panelManager.ShowWindowFade(GUIReferences.endGameStarsPanel);
        GUIReferences.strokesEndStarsText.text = strokes.ToString();
        // Shows fruits plus score and their sum, for example 10 + 5 (15), before the training
        // multiplier is applied.
        GUIReferences.fruitsEndStarsText.text = fruits.ToString() + " + " + score.ToString() + " (" + (fruits + score) + ")";

        Debug.LogError("Game completed stars " + isLocalPlayer);
        if (emptyStarSprite == null) {
            emptyStarSprite = GUIReferences.starsEndParent.GetChild(0).GetChild(0).GetComponent<Image>().sprite;
        }

        StartCoroutine(StarsAnimation(stars));

        fruits += score;
        // For example, 15 fruits with a multiplier of 1.5 gives 22.5, which Mathf.RoundToInt
        // rounds to the even 22.
        fruits = Mathf.RoundToInt(fruits * MSFClientController.singleton.trainingMultiplier);
        
        CurrencyManager.instance.AddFruits(fruits);
    }

    /// <summary>
    /// Reveals the three star slots 0.5 seconds apart and gives the first stars slots the parent's
    /// sprite. With stars = 2, slots 0 and 1 are filled and slot 2 keeps its current sprite.
    /// </summary>
    IEnumerator StarsAnimation(int stars) {
        Transform parent = GUIReferences.starsEndParent;
        for (int i = 0; i < 3; i++) {
            Transform child = parent.GetChild(i).GetChild(0);
            if (i < stars) {
                child.GetComponent<Image>().sprite = parent.GetComponent<Image>().sprite;
            }
            child.transform.parent.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.5f);
        }
        yield return null;
    }

    void ResetEndStarsPanel() {
        GUIReferences.panelManager.HideWindowFade(GUIReferences.endGameStarsPanel);
        ResetStars();
    }

    void ResetStars() {
        Transform parent = GUIReferences.starsEndParent;
        for (int i = 0; i < 3; i++) {
            Transform child = parent.GetChild(i).GetChild(0);
            // Restores the sprite cached in GameCompletedStars and hides each slot for the next
            // reveal.
            child.GetComponent<Image>().sprite = emptyStarSprite;
            child.transform.parent.gameObject.SetActive(false);
        }
    }

    public void GameCompleted(int strokes, int completedHoles, int fruits, int bonusFruits, bool disconnect) {
        // Both paths end in RpcGameCompleted: a client goes through the server Command, and the
        // server calls the Rpc directly.
        if (!isServer) {
            CmdGameCompleted(strokes, completedHoles, fruits, bonusFruits, disconnect);
        } else {
            RpcGameCompleted(strokes, completedHoles, fruits, bonusFruits, disconnect);
        }
       
    }

    [Command]
    void CmdGameCompleted(int strokes, int completedHoles, int fruits, int bonusFruits, bool disconnect) {
        RpcGameCompleted(strokes, completedHoles, fruits, bonusFruits, disconnect);
    }

    [ClientRpc]
    void RpcGameCompleted(int strokes, int completedHoles, int fruits, int bonusFruits, bool disconnect) {
        if (!isLocalPlayer) {
            return;
        }
        GUIReferences.HideScoreboard();
        GUIReferences.mainMenuEndButton.onClick.AddListener(MSFClientController.singleton.GameEndButtonClick);
      
        GUIReferences.panelManager.ShowWindowFade(GUIReferences.endGamePanel);
        // CheckBestStrokes may also save a new record and submit the score before its result is
        // displayed.
        GUIReferences.bestEndText.text = CheckBestStrokes(strokes, completedHoles, disconnect).ToString();
        GUIReferences.strokesEndText.text = strokes.ToString();
        GUIReferences.fruitsEndText.text = fruits.ToString() + " + " + bonusFruits.ToString() + " (" + (fruits + bonusFruits) + ")";

        fruits += bonusFruits;

        if (disconnect) {
            GUIReferences.gameEndText.text = "Your opponent left";
        }
        else {
            GUIReferences.gameEndText.text = "Game completed";
        }

        // The training multiplier applies only in training matches; other match types award the
        // plain sum.
        if(RoundManager.singleton != null && RoundManager.singleton.matchType == MatchType.Training) {
            fruits = Mathf.RoundToInt(fruits * MSFClientController.singleton.trainingMultiplier);
        }
        CurrencyManager.instance.AddFruits(fruits);
    }

    // A game cut short (the opponent left) keeps the course's best as it was.
    int CheckBestStrokes(int strokes, int completedHoles, bool disconnect) {
        // Returns the stored best for this map, with the key built from the map index plus 1. With
        // a best of 40, 36 strokes saves and returns 36, while 44 returns 40. With no record and a
        // disconnect it returns -1, and a score is submitted only after all 18 holes.
        int bestStrokes = -1;
        int level = MapManager.singleton.currentlySelectedMap + 1;
        if (PlayerPrefs.HasKey(PlayerPrefsConstants.BEST_STROKES_LEVEL + level))
        {
            bestStrokes = PlayerPrefs.GetInt(PlayerPrefsConstants.BEST_STROKES_LEVEL + level);
            if (strokes < bestStrokes && !disconnect)
            {
                if (completedHoles == 18) {
                    ReklamySkript.instance.PosliSkore(strokes, level);
                 }
        
                PlayerPrefs.SetInt(PlayerPrefsConstants.BEST_STROKES_LEVEL + level, strokes);
                return strokes;
            }
        }
        else if (!disconnect)
        {
            if (completedHoles == 18) {
                ReklamySkript.instance.PosliSkore(strokes, level);
            }
            PlayerPrefs.SetInt(PlayerPrefsConstants.BEST_STROKES_LEVEL + level, strokes);
            return strokes;
        }
        
        return bestStrokes;
    }

    #region Server Command
    // A client's ball picks up fruits: the server removes a fruit, never another's player or the course.
    [Command]
    public void CmdDestroyObject(GameObject go) {
        if (go.tag != "Fruit") {
            return;
        }
        // NetworkServer.Destroy removes the object on the server and on every client.
        NetworkServer.Destroy(go);
    }
    #endregion

    public void RestartHole() {
        // Restarting is allowed only in a single-hole training match; otherwise the call does
        // nothing.
        if (RoundManager.singleton.pocetJamiek == 1 && RoundManager.singleton.matchType == MatchType.Training) {
            ResetEndStarsPanel();
            ResetBallToStart();
            // Gravity was switched off in HoleHited, so it is turned back on after the ball is
            // returned to the start.
            ZapniGravitaciu();
            playerNetworkStats.RestartHole();
            // Cleared both locally and on the server, because a client-side SyncVar write alone
            // does not reach the server.
            roundCompleted = false;
            CmdProvideRoundCompletedToServer(false);
            CmdShowBall(true);
            RoundManager.singleton.RestartHole();
        }
    }

    void OnSceneChanged(Scene scene, LoadSceneMode mode) {
        if (!isLocalPlayer) {
            return;
        }
        Debug.Log("Scene change");

        // Only scenes whose name contains "Hole" reset the shooting state, hide the reset panel
        // and refresh the hole text.
        if (scene.name.Contains("Hole"))
        {
            StartCoroutine(WaitForReady());
            GetComponent<ControlsRef>().controls.GetComponent<ClickRenderLineScript>().shoot = false;
            GUIReferences.resetButton.transform.parent.gameObject.SetActive(false);
            ButtonManagerScript.ResetPocetPanelov();
            playerNetworkStats.UpdateHoleText();
        }
    }

    IEnumerator WaitForReady() {
        // Polls once per frame until the client is ready, because Commands sent before that point
        // are not delivered.
        while (!ClientScene.ready) {
            yield return null;
        }
       CmdProvideRoundCompletedToServer(false);
    }

    #region Server Command

    [Command]
    public void CmdChangePositionToSpawnPoint(bool changeHole) {
        Debug.Log("CMD change position to spawn");
        // The server only relays the request; the Rpc handler lets just the owning client move and
        // report its position.
        RpcChangePositionToSpawnPoint(changeHole);
        
    }

    #endregion
}
