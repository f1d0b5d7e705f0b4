using UnityEngine;
using UnityEngine.UI;

// Offers a locked shop item for its cost in fruit; buying unlocks it (PlayerPrefs 1, lock hidden).
public class UnlockPanel : MonoBehaviour
{
    public Text nameText, costText, messageText;
    public Image image;

    private string itemName;
    private int cost;
    private GameObject lockedObject;

    public void Show(string name, int cost, Sprite sprite, Color color, GameObject lockedObject)
    {
        itemName = name;
        this.cost = cost;
        this.lockedObject = lockedObject;
        nameText.text = name;
        costText.text = cost.ToString();
        messageText.text = "";
        image.sprite = sprite;
        image.color = color;
        gameObject.SetActive(true);
    }

    public void OnBuyClick()
    {
        if (!CurrencyManager.SpendFruits(cost))
        {
            messageText.text = "Not enough fruit";
            return;
        }
        // 1 = unlocked, not selected: ShopElementsInit selects it on the next click.
        PlayerPrefs.SetInt(itemName, 1);
        lockedObject.SetActive(false);
        Close();
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
