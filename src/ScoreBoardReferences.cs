/*
 * Exposes two parent transforms, one for holes and one for scores, to other scripts.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreBoardReferences : MonoBehaviour{

    public Transform holesParentTransform;
    public Transform scoreParentTransform;
}
