using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The fruit balance, the game's own currency: kept in PlayerPrefs, shown on the balance panel while
/// a screen that shows it (FruitsOnEnable) is open.
/// </summary>
public class CurrencyManager : MonoBehaviour
{
    public static CurrencyManager instance;

    public GameObject fruitsPanel;
    public Text fruitsText;

    private int otvorene; // screens open that show the balance

    public static int Balance
    {
        get { return PlayerPrefs.GetInt(PlayerPrefsConstants.FRUITS); }
    }

    void Awake()
    {
        if (!instance) instance = this; // the copy in a menu scene loaded again goes with its canvas
        Ukaz();
    }

    public void FruitsEnabled()
    {
        otvorene++;
        Ukaz();
    }

    public void FruitsDisabled()
    {
        if (otvorene > 0) otvorene--;
        Ukaz();
    }

    public static void AddFruits(int amount)
    {
        PlayerPrefs.SetInt(PlayerPrefsConstants.FRUITS, Balance + amount);
        if (instance != null) instance.Ukaz();
    }

    // Spends only when the balance covers the cost; answers whether it did.
    public static bool SpendFruits(int amount)
    {
        if (amount > Balance)
            return false;
        AddFruits(-amount);
        return true;
    }

    private void Ukaz()
    {
        fruitsText.text = Balance.ToString();
        fruitsPanel.SetActive(otvorene > 0);
    }
}
