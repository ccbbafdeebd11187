/*
 * When an object tagged Ball enters this trigger, spawns the optional particle prefab and, unless
 * SoundMute.muted is set, the optional sound prefab at this object's position and rotation.
 */
using UnityEngine;

public class Ovocie : MonoBehaviour {

    public GameObject partiklac;
    public GameObject zvuk;

    public void OnTriggerEnter(Collider other)
    {
        if (!other.gameObject.tag.Equals("Ball"))
        {
            return;
        }

        if (partiklac != null)
        {
            Instantiate(partiklac, transform.position, transform.rotation);
        }

        if (zvuk != null && SoundMute.muted == false)
        {
            Instantiate(zvuk, transform.position, transform.rotation);
        }
    }

}
