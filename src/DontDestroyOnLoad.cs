using UnityEngine;

// Keeps its object across scene loads unless dontDestroyOnLoad is cleared before Start.
public class DontDestroyOnLoad : MonoBehaviour
{
    public bool dontDestroyOnLoad = true;

    void Start()
    {
        if (dontDestroyOnLoad)
            DontDestroyOnLoad(gameObject);
    }
}
