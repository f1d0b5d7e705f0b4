/*
 * Shows the best star rating saved for one hole whenever this element is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class HoleElementInit : MonoBehaviour {
    public Sprite plnaHviezda;
    public Sprite prazdnaHviezda;

    private void OnEnable()
    {
        CheckActualMapElement();
    }

    public void CheckActualMapElement()
    {
        // The hole number is the parent's sibling index plus one, on the currently selected map.
        string key = PlayerPrefsConstants.HoleStars(MapManager.singleton.currentlySelectedMap, transform.parent.GetSiblingIndex() + 1);

        // A missing key yields 0, so all stars show as empty.
        int najlepsi = PlayerPrefs.GetInt(key);
        
        // The first three children are the stars; a stored 2 fills children 0 and 1 and empties
        // child 2.
        for (int i = 0; i < 3; i++)
        {
            if (i < najlepsi)
            {
                transform.GetChild(i).GetComponent<Image>().sprite = plnaHviezda;
            }
            else
                transform.GetChild(i).GetComponent<Image>().sprite = prazdnaHviezda;
        }
    }
}
