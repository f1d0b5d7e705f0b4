/*
 * Destroys its own GameObject on the first frame update in which the attached ParticleSystem is no
 * longer playing.
 */
using UnityEngine;


public class AutoDestroyParticleSystem : MonoBehaviour {

    ParticleSystem _particleSystem;

    public void Start()
    {
        _particleSystem = GetComponent<ParticleSystem>();
    }

    public void Update()
    {
        if (_particleSystem.isPlaying)
            return;

        Destroy(gameObject);
    }

}
