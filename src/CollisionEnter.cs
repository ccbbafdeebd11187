/*
 * Plays collision sounds for the ball and switches the shooting controls by what the ball hits.
 * Touching an object tagged Draha re-enables the controls and cancels any pending reset. Touching
 * Ground disables the controls and, after 3 seconds, returns the ball to its last position through
 * PlayerSyncPosition.
 */
using System.Collections;
using UnityEngine;

public class CollisionEnter : MonoBehaviour
{
    PlayerNetworkManager player;
    public SoundManager soundManager;
    bool playGroundColSound = true;
    void Start()
    {
        player = transform.parent.GetComponent<PlayerNetworkManager>();
        // Removes the component on remote players, so only the local player's ball reacts.
        if(!player.isLocalPlayer) Destroy(this);
    }

    private void OnCollisionEnter(Collision col)
    {
        if (soundManager != null && col.gameObject.tag != "Water")
        {
            // A hit on Draha within 0.2 s of the previous one stays silent, so rolling does not
            // repeat the sound.
            if (col.gameObject.tag != "Draha" || playGroundColSound)
            {
                soundManager.PlayCollisionSound();
            }
        }

        if (!player.isLocalPlayer) return;
        if (col.gameObject.tag == "Draha")
        {
            playGroundColSound = false;
            Invoke("EnableColSound",0.2f );
            ClickRenderLineScript.singleton.EnableControls();
            // The string form is required: StopCoroutine by name only stops coroutines started by
            // name, as in the Ground branch.
            StopCoroutine("ResetCoroutine");
        }
        else if (col.gameObject.tag == "Ground")
        {
            
            ClickRenderLineScript.singleton.DisableControls();
            StartCoroutine("ResetCoroutine");
        }
    }

    void EnableColSound()
    {
        playGroundColSound = true;
    }

    public IEnumerator ResetCoroutine()
    {
        yield return new WaitForSeconds(3f);
        player.GetComponent<PlayerSyncPosition>().ResetBallToLastPosition();
    }
}
