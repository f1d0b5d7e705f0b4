/*
 * When RoundManager.singleton is unset at startup, removes this object's Animator so the animation
 * no longer drives the object locally.
 */
using UnityEngine;

public class AnimatorDestroyer : MonoBehaviour {

    void Start()
    {
        if (RoundManager.singleton == null)
        {
            Debug.LogWarning("Nie som na serveri, takze sa nejazdi po ceste. Vsetko zabezpeci server, nicim animator");
            Destroy(GetComponent<Animator>());
        }
    }

}
