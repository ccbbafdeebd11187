/*
 * Opens a window offering to unlock an item for fruits, and carries out the purchase. Show rebinds
 * the button to the chosen item and enables it only when the saved fruit count covers the cost.
 * Unlock hides the item's lock object, saves the item as unlocked under its name and deducts the
 * fruits.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UnlockPanel : MonoBehaviour
{
	public static UnlockPanel sInstance;

	public Button unlockButton;
	public Image image;
	public MenuPanelManager panelManager;

	void Start()
	{
		sInstance = this;
	}

	public void Show(string name, int cost, Sprite sprite, Color color, GameObject locked)
	{
		// Clearing the old listeners stops one click from also unlocking items that were shown
		// earlier.
		unlockButton.onClick.RemoveAllListeners();
		unlockButton.onClick.AddListener(() => Unlock(name, cost, locked));
		image.sprite = sprite;
		image.color = color;

		int currentFruits = PlayerPrefs.GetInt (PlayerPrefsConstants.FRUITS);

		if (currentFruits >= cost) 
		{
			unlockButton.GetComponentInChildren<Text>(true).text = "Unlock!";
			unlockButton.interactable = true;
		} 
		else 
		{
			unlockButton.GetComponentInChildren<Text>(true).text = "Not enought fruits!";
			unlockButton.interactable = false;
		}

		panelManager.ShowWindow(transform.GetChild(0).GetComponent<RectTransform>());
	}
	
	void Unlock(string name, int cost, GameObject locked)
	{
        // Disabling the button first blocks a second click from paying twice.
        unlockButton.interactable = false;

		locked.SetActive(false);
		PlayerPrefs.SetInt(name, 1);
		CurrencyManager.instance.RemoveFruits(cost);

		panelManager.HideWindow(transform.GetChild(0).GetComponent<RectTransform>());
	}
}
