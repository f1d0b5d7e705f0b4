using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One shop item. Its PlayerPrefs key is stringName: 0 locked, 1 unlocked, 2 selected. The defaults
/// start at 2.
/// </summary>
public class ShopElementsInit : MonoBehaviour {

    public string stringName;
    public int cost;
    [Header("References")]
    public GameObject selected;
    public GameObject locked;
    public Text costText;

    [Tooltip("Na zaklade tohto sa rozhoduje pre lobbyInfo index ci bol selectnuty Ball alebo Trail")]
    public bool isBall;

    public static ShopElementsInit currentBall;
    public static ShopElementsInit currentTrail;


    void Start()
    {
        if(stringName == string.Empty)
        {
            Debug.LogError("Shop element name on " + gameObject.name + " is EMPTY");
        }
        // The items of a shop loaded again with the menu scene (a copy ShopManager destroys) skip setup.
        if (GetComponentInParent<ShopManager>() != ShopManager.singleton)
            return;
        costText.text = cost.ToString();
        if (!PlayerPrefs.HasKey(stringName))
        {
            if (stringName != "defaultBall" && stringName != "defaultTrail")
            {
                PlayerPrefs.SetInt(stringName, 0);
                SetElementLocked();
            }
            else
            {
                PlayerPrefs.SetInt(stringName, 2);
                SetElementSelected();
            }
                
        }
        else if(PlayerPrefs.GetInt(stringName) == 0)//element je zamknuty
        {
            SetElementLocked();
        }
        else if (PlayerPrefs.GetInt(stringName) == 1)//element je odomknuty ale neselectnuty
        {
            SetElementUnlocked();
        }
        else//element je odomknuteny a selectnuty
        {
            SetElementSelected();
        }
    }

    public void SetElementLocked()
    {
        selected.SetActive(false);
        locked.SetActive(true);
    }
    public void SetElementUnlocked()
    {
        selected.SetActive(false);
        locked.SetActive(false);
    }
    public void SetElementSelected()
    {
        selected.SetActive(true);
        locked.SetActive(false);
        if (isBall)
        {
            currentBall = this; //setne ako aktualny ball
            // The lobby index is the item's sibling position, so reordering items in the hierarchy
            // changes which look is sent.
            LobbyInfo.SetBallIndex(transform.GetSiblingIndex()); // aj pre lobbyInfo
            ShopManager.singleton.ball.SetBallTexture(GetCurrentBallTexture());
            ShopManager.singleton.ball.SetBallColor(GetCurrentBallColor());
        }
        else
        {
            currentTrail = this;//setne ako aktualny trail
            LobbyInfo.SetTrailIndex(transform.GetSiblingIndex());
            ShopManager.singleton.ball.SetTrailTexture(GetCurrentTrailTexture());
            ShopManager.singleton.ball.SetTrailColor(GetCurrentTrailColor());
        }
    }

    public void OnClick()
    {
        // Value 2, the current selection, does nothing on click.
        if(PlayerPrefs.GetInt(stringName) == 0)//elwmwnt nie je odomknuty = zobraz panel pre jeho odomknutie
        {
            ShopManager.sUnlockPanel.Show(stringName,cost, GetComponent<Image>().sprite,GetComponent<Image>().color,locked);
        }
        else if(PlayerPrefs.GetInt(stringName) == 1)//odomknuty = vyber tento element
        {
            SelectThisElement();
        }
    }
    void SelectThisElement()
    {
        if (isBall)
        {
            // Needs a current ball to already exist; the old one is stored back as 1 before this
            // item becomes 2.
            ShopElementsInit tempBall = currentBall;
            tempBall.SetElementUnlocked();
            PlayerPrefs.SetInt(tempBall.stringName, 1);


            SetElementSelected();
            currentBall = this;
            PlayerPrefs.SetInt(stringName, 2);
            LobbyInfo.SetBallIndex(transform.GetSiblingIndex());
        }
        else
        {
            ShopElementsInit tempTrail = currentTrail;
            tempTrail.SetElementUnlocked();
            PlayerPrefs.SetInt(tempTrail.stringName, 1);



            SetElementSelected();
            currentTrail = this;
            PlayerPrefs.SetInt(stringName, 2);
            LobbyInfo.SetTrailIndex(transform.GetSiblingIndex());
        }
    }


    public Color GetTrailColor()
    {
        if (isBall)
        {
            Debug.LogError("This is not trail");
            return Color.white;
        }
        return GetComponent<InfoTextureColor>().color;
    }
    public Color GetBallColor()
    {
        if (!isBall)
        {
            Debug.LogError("This is not ball");
            return Color.white;
        }
        return GetComponent<InfoTextureColor>().color;
    }
    public Texture GetTrailTexture()
    {
        if (isBall)
        {
            Debug.LogError("This is not trail");
            return null;
        }
        return GetComponent<InfoTextureColor>().texture;
    }
    public Texture GetBallTexture()
    {
        if (!isBall)
        {
            Debug.LogError("This is not ball");
            return null;
        }
        // Named after the GameObject, not stringName; plain color balls return null so only their
        // color is applied.
        string name = this.name; //nazov
        Texture texture = null; //tu sa ulozi tekstura

        //kontrola ci je balik nastaveny na defaultnu farbu
        if (name == "defaultBall" || name == "colorBallRed" || name == "colorBallBlue" || name == "colorBallGreen" || name == "colorBallPurple" || name == "colorBallYellow")
        {
            texture = null; //nastavi mu cierny balik a jeho farbu
        }
        else
        {
            // Loads "playerTextures/<name>0", e.g. "starBall" becomes "playerTextures/starBall0".
            texture = (Texture)Resources.Load("playerTextures/" + name + "0", typeof(Texture)); //ak sa loadne null (co nikdy nenastane) da sa mu kocka osetrene v shopManageri
        }
        return texture;
    }


    //mozno je tu zbytocny duplikovanie ale je to pouzitelne
    public Color GetCurrentTrailColor()
    {
        if (isBall)
        {
            Debug.LogError("This is not trail");
            return Color.white;
        }
        // These read the static current item, not this one, so any item of the right kind can be
        // asked.
        return currentTrail.GetComponent<InfoTextureColor>().color;
    }
    public Color GetCurrentBallColor()
    {
        if (!isBall)
        {
            Debug.LogError("This is not ball");
            return Color.white;
        }
        return currentBall.GetComponent<InfoTextureColor>().color;
    }
    public Texture GetCurrentTrailTexture()
    {
        if (isBall)
        {
            Debug.LogError("This is not trail");
            return null;
        }
        return currentTrail.GetComponent<InfoTextureColor>().texture;
    }
    public Texture GetCurrentBallTexture()
    {
        if (!isBall)
        {
            Debug.LogError("This is not ball");
            return null;
        }
        string name = currentBall.name; //nazov
        Texture texture = null; //tu sa ulozi tekstura

        //kontrola ci je balik nastaveny na defaultnu farbu
        if (name == "defaultBall" || name == "colorBallRed" || name == "colorBallBlue" || name == "colorBallGreen" || name == "colorBallPurple" || name == "colorBallYellow")
        {
            texture = null; //nastavi mu cierny balik a jeho farbu
        }
        else
        {
            texture = (Texture)Resources.Load("playerTextures/" + name + "0", typeof(Texture)); //ak sa loadne null (co nikdy nenastane) da sa mu kocka osetrene v shopManageri
        }
        return texture;
    }
}
