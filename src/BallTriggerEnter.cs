/*
 * Routes the local player's ball trigger contacts by tag: holes, fruit, axes, sand and water each
 * call into the player, the slowing component, the click-controls singleton or the sound manager.
 * Sand is handled on both enter and exit so its drag changes are undone. Water starts a coroutine
 * that disables controls and plays a splash only for balls faster than 5. After three seconds it
 * resets the ball to its last position and re-enables controls.
 */
using UnityEngine;
using System.Collections;

public class BallTriggerEnter : MonoBehaviour
{

    private PlayerNetworkManager player;
    public SoundManager soundManager;
    private BallSlowing slowing;
    void Start()
    {
        player = transform.parent.GetComponent<PlayerNetworkManager>();
        slowing = GetComponent<BallSlowing>();
        if (!player.isLocalPlayer)
        {
            Destroy(this);
        }
    }



    void OnTriggerEnter(Collider col)
    {
        if (!player.isLocalPlayer)
            return;

        if (col.transform.tag == "Hole")
        {
            player.HoleHited();
            soundManager.PlayHoleSound();
        }

        if (col.transform.tag == "Fruit")
        {
            player.CmdDestroyObject(col.transform.gameObject);
            player.playerNetworkStats.FruitHited();
        }

        if (col.tag.Equals("Axe"))
        {
            player.HitedByAxe();
        }
        if (col.tag.Equals("Sand"))
        {
            slowing.SandEnter();
            ClickRenderLineScript.singleton.SandEnter();
        }
        if (col.tag.Equals("Water"))
        {
            slowing.WaterEnter();
            // The coroutine is started by its name string, so renaming WaterEnter requires
            // changing this argument too.
            StartCoroutine("WaterEnter");

        }

    }
    void OnTriggerExit(Collider col)
    {
        if (col.tag.Equals("Sand"))
        {
            slowing.SandLeave();
            ClickRenderLineScript.singleton.SandLeave();
        }
    }

    public IEnumerator WaterEnter()
    {
        ClickRenderLineScript.singleton.WaterEnter();
        ClickRenderLineScript.singleton.DisableControls();
        if (slowing.rb.velocity.magnitude > 5)
        {
            soundManager.PlaySplashSound();
            player.CmdShowSplash(this.transform.position);
        }
        yield return new WaitForSeconds(3);
        player.GetComponent<PlayerSyncPosition>().ResetBallToLastPosition();
        ClickRenderLineScript.singleton.WaterLeave();
        ClickRenderLineScript.singleton.EnableControls();
    }

}
