/*
 * Tells CurrencyManager when this object is enabled or disabled, and does nothing when no instance
 * exists.
 */
using UnityEngine;

public class FruitsOnEnable : MonoBehaviour {

	void OnEnable () {
        if (CurrencyManager.instance != null)
            CurrencyManager.instance.FruitsEnabled();
	}

    void OnDisable()
    {
        if (CurrencyManager.instance != null)
            CurrencyManager.instance.FruitsDisabled();
    }
}
