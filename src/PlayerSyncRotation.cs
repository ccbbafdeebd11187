/*
 * Mirrors PlayerSyncPosition for the ball's rotation: the owning client sends its Euler angles to
 * the server after the ball turns more than 0.03 degrees, and other clients ease their ball toward
 * the synced angles each frame, either directly or through a queue of every received rotation.
 * GroundHited restores the saved rotation and reports it to the server.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

public class PlayerSyncRotation : NetworkBehaviour
{
    [SyncVar] public Quaternion ballLastRot;
    /// <summary>
    /// Carried as Euler angles; the hook stores each value itself and, on remote copies with
    /// historical interpolation on, also queues it.
    /// </summary>
    [SyncVar(hook ="OnPlayerRotSynced")]
    private Vector3 syncPlayerRotation;

    public Transform ballTransform;
    private float lerpRate = 20f;
    private Vector3 lastBallRot;
    private float threshold = 0.03f;

    //useHistroricalInterpolation interpolation 
    public bool useHistoricalInterpolation;
    private List<Vector3> syncPlayerRotList = new List<Vector3>();
    private float closeEnough = 0.1f;

    // Use this for initialization
    void Start()
    {

	}
	
	// Update is called once per frame
	void Update ()
	{
        LerpRotations();
    }

    // Network specific update (physics) data transmit/asking frequency
    private void FixedUpdate()
    {
        TransmitRotations();
    }

    public void GroundHited()
    {
        ballTransform.localRotation = ballLastRot;
        CmdProvideRotationsToServer(ballLastRot.eulerAngles);
    }

    void LerpRotations()
    {
        if (!isLocalPlayer)
        {
            if (useHistoricalInterpolation)
            {
                HistoricalInterpolation();
            }
            else
            {
                OrdinaryLerping();
            }
        }
    }

    void HistoricalInterpolation()
    {
        if (syncPlayerRotList.Count > 0)
        {
            LerpPlayerRotation(syncPlayerRotList[0]);

            // Queued rotations have no snap or speed-up; the front entry is dropped once within
            // 0.1 degrees, and the next frame aims at the one after.
            if (Quaternion.Angle(ballTransform.rotation, Quaternion.Euler(syncPlayerRotList[0])) < closeEnough)
            {
                syncPlayerRotList.RemoveAt(0);
            }
        }
    }

    void OrdinaryLerping()
    {
        LerpPlayerRotation(syncPlayerRotation);
    }

    void LerpPlayerRotation(Vector3 newRotation)
    {
        // With lerpRate 20 and a 0.016 second frame, each call covers about a third of the
        // remaining angle.
        ballTransform.rotation = Quaternion.Lerp(ballTransform.rotation,
            Quaternion.Euler(newRotation), lerpRate * Time.deltaTime);
    }

    [Command]
    void CmdProvideRotationsToServer(Vector3 playerRot)
    {
        syncPlayerRotation = playerRot;
    }

    [Client]
    void TransmitRotations()
    {
        if (isLocalPlayer && Quaternion.Angle(ballTransform.rotation, Quaternion.Euler(lastBallRot)) > threshold)
        {
            lastBallRot = ballTransform.localEulerAngles;
            CmdProvideRotationsToServer(lastBallRot);
        }
    }

    [Client]
    void OnPlayerRotSynced(Vector3 latestPlayerRot)
    {
        syncPlayerRotation = latestPlayerRot;
        if (useHistoricalInterpolation && !isLocalPlayer)
            syncPlayerRotList.Add(syncPlayerRotation);
    }
}
