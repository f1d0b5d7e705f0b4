using UnityEngine;

// In the in-game GUI: the parent of the players' scoreboard rows, copied to a static in Awake.
public class References : MonoBehaviour
{
    public static GameObject playersScoreBoardParent;
    public GameObject playersScoreBoardParentRef;

    void Awake()
    {
        playersScoreBoardParent = playersScoreBoardParentRef;
    }
}
