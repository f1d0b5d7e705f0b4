/*
 * Keeps one shop object alive across scene loads and destroys any later copy in Awake. Its unlock
 * panel is shared through a static field set in Start or by SetStaticVariables.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ShopManager : MonoBehaviour {
    public static ShopManager singleton;
    public GameObject ballsParent;
    public GameObject trailsParent;
    public UnlockPanel unlockPanel;
    public Menu3DShopBall ball;

    public static UnlockPanel sUnlockPanel;

    // Use this for initialization
    void Awake() {
        DontDestroyOnLoad(this.gameObject);

        // A second instance, for example from reloading the scene that holds this object, finds
        // singleton already set and destroys itself.
        if (singleton != null) {
            Debug.LogWarning(this.GetType() + " | Awake() instancia singletonu uz existuje -> destroy - " + gameObject.name);
            GameObject.Destroy(this.gameObject);
            return;
        } else {
            singleton = this;
        }
    }

    void Start() {
        sUnlockPanel = unlockPanel;
    }

    public static void SetStaticVariables(GameObject b, GameObject t, UnlockPanel u) {
        sUnlockPanel = u;
    }

    public void Show(bool show) {
        gameObject.SetActive(show);
    }
}
