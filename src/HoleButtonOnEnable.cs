/*
 * Shows the selected hole range on a button by copying the label and sprite of the matching child
 * in holesParent. The first instance is stored in the static HBOE, and CustomOnEnable must be
 * called explicitly.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(Image))]
public class HoleButtonOnEnable : MonoBehaviour {

    public static HoleButtonOnEnable HBOE;
    public Transform holesParent;
    public Image img;

    void Awake ()
    {
        if (HBOE != null)
        {
            // Later instances remove only this component, not their GameObject.
            Destroy(this);
            return;
        }
        HBOE = this;
    }

    void Start()
    {
        // Set component reference only if not already set in inspector
        if (img == null)
            img = GetComponent<Image>();
    }

    public void CustomOnEnable ()
    {
        // startHole counts from 1, while child indices count from 0.
        int modifierHole = MapManager.singleton.startHole - 1;
        int modifierPocetJamiek = MapManager.singleton.pocetJamiek;

        // 18 holes means all holes, shown with the sprite of child 18, the nineteenth child.
        if (modifierPocetJamiek == 18)
            {
                GetComponentInChildren<Text>().text = "ALL";
                GetComponent<Image>().sprite = holesParent.GetChild(18).GetComponent<Image>().sprite;
            }
            else
            {
            string helpText = holesParent.GetChild(modifierHole).GetComponentInChildren<Text>().text;
            // Keeps the last two characters of the hole's label, and drops the first one if it is
            // a space, so a label ending in " 7" becomes "7" and one ending in "12" stays "12".
            // The label needs at least two characters.
            helpText = helpText[helpText.Length - 2] + helpText[helpText.Length - 1].ToString();
            if (helpText[helpText.Length - 2].ToString() == " ")
            {
                helpText = helpText[1].ToString();
            }
            GetComponentInChildren<Text>().text = helpText;
            GetComponent<Image>().sprite = holesParent.GetChild(modifierHole).GetComponent<Image>().sprite;
            }
    }

    public void ChangeImg (Image image)
    {
        // Writes to img, which Start fills if the inspector left it empty; CustomOnEnable sets the
        // sprite through GetComponent instead.
        img.sprite = image.sprite;
    }

}
