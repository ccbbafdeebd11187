/*
 * Tells the currency manager, when one exists, each time this object is enabled or disabled.
 */
using UnityEngine;

public class FruitsOnEnable : MonoBehaviour {
	private void OnEnable() {
        if (CurrencyManager.instance != null)
            CurrencyManager.instance.FruitsEnabled();
    }

    private void OnDisable () {
        if (CurrencyManager.instance != null)
        CurrencyManager.instance.FruitsDisabled();
    }
}
