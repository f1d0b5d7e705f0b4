/*
 * Keeps one main canvas alive across scene loads; any later copy logs a warning and destroys its
 * own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainCanvasScript : MonoBehaviour {

    static MainCanvasScript Singleton;

    void Awake()
    {
        // Called before the duplicate check, so a duplicate is also marked before it is destroyed.
        DontDestroyOnLoad(gameObject);

        if (Singleton != null)
        {
            Debug.LogWarning(GetType() + " | singleton uz existuje, nicim GO: " + gameObject);
            Destroy(gameObject);
            return;
        }
        Singleton = this;
    }
}
