/*
 * Destroys its own game object as soon as the required particle system is no longer playing,
 * checking every frame.
 */
using UnityEngine;

[RequireComponent(typeof (ParticleSystem))]
public class AutoDestroyParticleSystem : MonoBehaviour {

    private ParticleSystem _particleSystem;

    public void Start()
    {
        _particleSystem = GetComponent<ParticleSystem>();
    }

    public void Update()
    {
        // The check begins with the first Update, so a system that is not playing by then is
        // destroyed at once.
        if (!_particleSystem.isPlaying)
        {
            Destroy(this.gameObject);
        }
    }
}
