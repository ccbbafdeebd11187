/*
 * Keeps a networked ball's position in step across players: the owning client sends its ball
 * position to the server once it has moved far enough, the server stores it in a synced variable,
 * and every other client eases its copy of the ball toward that value each frame. Remote copies
 * either chase the latest value or, with historical lerping, walk through a queue of every
 * received position in order. After an axe hit the ball is slowed, then put back at its saved spot
 * with PlayerSyncRotation restoring its rotation.
 */
using UnityEngine.Networking;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Sync variables of this behaviour go out on channel 0, at most every 0.1 seconds.
/// </summary>
[NetworkSettings(channel = 0, sendInterval = 0.1f)]


public class PlayerSyncPosition : NetworkBehaviour
{
    [SyncVar] public Vector3 ballLastPos;
    /// <summary>
    /// Set on the server by CmdProvidePositionToServer; on clients the hook receives each new value
    /// and must store it itself.
    /// </summary>
    [SyncVar (hook ="SyncPositionValues")] private Vector3 syncPos;
    public Transform ballTransform;
    private float lerpRate;
    private float normalLerpRate = 15f;
    private float fasterLerpRate = 27f;
    private float snapTreshold = 5f;
    private Vector3 lastPos;
    private float threshold = 0.05f;
    /// <summary>
    /// Received positions for historical lerping, oldest first; the hook appends and
    /// HistoricalLerping drains from the front.
    /// </summary>
    private List<Vector3> syncPosList = new List<Vector3>();
    public bool useHistoricalLerping;
    private float closeEnough = 0.011f;


    void Start()
    {
        lerpRate = normalLerpRate;
    }
    
	// Update is called once per frame when frame is drawn
	void Update ()
	{
	    LerpPosition();
    }

    // Network specific update (physics) data transmit/asking frequency
    private void FixedUpdate()
    {
        TransmitPosition();
    }

    void LerpPosition()
    {
        if (!isLocalPlayer)
        {
            if (useHistoricalLerping)
            {
                HistoricalLerping();
            }
            else
            {
                OrdinaryLerping();
            }
        }
    }


    [Command]
    void CmdProvidePositionToServer(Vector3 pos)
    {
        syncPos = pos;
    }

    [ClientCallback]
    void TransmitPosition()
    {
        // Sending only after a move of more than 0.05 units keeps a resting ball from sending a
        // command every physics step.
        if (isLocalPlayer&& Vector3.Distance(ballTransform.position, lastPos) > threshold)
        {
            CmdProvidePositionToServer(ballTransform.position);
            lastPos = ballTransform.position;
        }
    }

    [Client]
    void SyncPositionValues(Vector3 latestPos)
    {
        syncPos = latestPos;
        if (useHistoricalLerping && !isLocalPlayer)
            syncPosList.Add(syncPos);
    }

    void OrdinaryLerping()
    {
        if (Vector3.Distance(ballTransform.position, syncPos) > snapTreshold)
        {
            ballTransform.position = syncPos;
        }
        else
        {
            // Each frame covers deltaTime times lerpRate of the remaining gap, e.g. 0.016 × 15 =
            // 0.24 of it, so the ball eases in; gaps over 5 units snap instead.
            ballTransform.position = Vector3.Lerp(ballTransform.position,
                syncPos, Time.deltaTime * lerpRate);
        }
    }

    void HistoricalLerping()
    {
        if (syncPosList.Count > 0) // If anything exists in the list
        {
            // Snap feature for better visual
            if (Vector3.Distance(ballTransform.position, syncPos) > snapTreshold)
            {
                ballTransform.position = syncPos;
                // The positions before the latest one are behind the ball now
                syncPosList.RemoveRange(0, syncPosList.Count - 1);
            }
            else
            {
                // Lerp to historical positions for smooth movement
                ballTransform.position = Vector3.Lerp(ballTransform.position,
                    syncPosList[0], Time.deltaTime * lerpRate);
            }

            // If close enough to historical data remove it
            if (Vector3.Distance(ballTransform.position, syncPosList[0]) < closeEnough)
            {
                // A point counts as reached within 0.011 units; only then does the next queued
                // point become the target.
                syncPosList.RemoveAt(0);
            }

            // if update frequency fall behind after major lag sync faster
            if (syncPosList.Count > 10)
            {
                // With more than 10 queued points the rate rises from 15 to 27 so the ball catches
                // up, and drops back once the queue shrinks.
                lerpRate = fasterLerpRate;
            }
            else
            {
                lerpRate = normalLerpRate;
            }
        }
    }

    public void HitedByAxe()
    {
        StartCoroutine("AxeHit");
    }

    IEnumerator AxeHit()
        {
            ClickRenderLineScript controls = GetComponent<ControlsRef>().controls.GetComponent<ClickRenderLineScript>();
            controls.EnableControlsCollider(false);
            var rb = ballTransform.GetComponent<Rigidbody>();
            // Each frame keeps 85% of the velocity, so a speed of 5 falls to 0.5 or below after
            // about 15 frames; controls stay disabled until then.
            while (rb.velocity.magnitude > 0.5f)
            {
                rb.velocity = Vector3.Lerp(rb.velocity, Vector3.zero, 0.15f);
                yield return null;
            }
            ResetBallToLastPosition();
            controls.EnableControlsCollider(true);
        }

    [ClientCallback]
    public void ResetBallToLastPosition()
    {
        GetComponent<PlayerSyncRotation>().GroundHited();  // Rotation is reset too because of the dual movement script
        ballTransform.localPosition = ballLastPos;
        // lastPos is set so TransmitPosition measures later moves from this spot, which the
        // command below already reports to the server.
        lastPos = ballLastPos;
        ResetBallVelocity();
        CmdProvidePositionToServer(ballLastPos);
    }

    [Command]
    void CmdSetBallLastPos(Vector3 pos)
    {
        ballLastPos = pos;
    }

    void ResetBallVelocity()
    {
        ballTransform.GetComponent<Rigidbody>().velocity = Vector3.zero;
        ballTransform.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
    }

    public void NewHoleStarted()
    {
        ResetBallVelocity();
        ballLastPos = Vector3.zero;
        // The value is assigned locally and also through the command, because only the server's
        // assignment of a SyncVar reaches other clients.
        CmdSetBallLastPos(ballLastPos);
        syncPos = Vector3.zero;
        CmdProvidePositionToServer(Vector3.zero);
    }
}
