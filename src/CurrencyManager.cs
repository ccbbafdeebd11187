/*
 * Keeps the fruit balance in PlayerPrefs, starting new players at 100, and updates the label. Each
 * change plays a floating amount animation in the menu. While the menu is hidden or earlier
 * amounts are waiting, amounts are queued, and FruitsEnabled plays them one every half second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyManager : MonoBehaviour
{
    public Text fruitsText;
    int fruits;
    public Animation animka;
    public GameObject fruitAnimationControllerPrefab;
    public Transform menu;

    Queue<int> qFruits = new Queue<int>();
    public static CurrencyManager instance;

    
    private void Awake()
    {
        if (instance == null) instance = this;
        if (!PlayerPrefs.HasKey(PlayerPrefsConstants.FRUITS))
        {
            PlayerPrefs.SetInt(PlayerPrefsConstants.FRUITS, 100);
        }
        fruits = PlayerPrefs.GetInt(PlayerPrefsConstants.FRUITS);
        fruitsText.text = fruits.ToString("N0");
    }

    public void FruitsEnabled()
    {
        if (qFruits.Count > 0)
        {
            // Restarting avoids two loops draining the queue at the same time.
            StopCoroutine("AnimationQueue");
            StartCoroutine("AnimationQueue");
        }
    }
    public void ClearPlayerPrefs()
    {
        PlayerPrefs.DeleteAll();
    }

    public void FruitsDisabled()
    {
        StopCoroutine("AnimationQueue");
    }

    IEnumerator AnimationQueue()
    {
        while (qFruits.Count > 0)
        {
            AnimateFruits(qFruits.Dequeue());
            yield return new WaitForSeconds(0.5f);
        }
    }



    public void AddFruits(int number)
    {
        // Re-reads the stored balance so changes written elsewhere, such as by DailyRewardManager,
        // are not overwritten.
        fruits = PlayerPrefs.GetInt(PlayerPrefsConstants.FRUITS);
        fruits += number;
        PlayerPrefs.SetInt(PlayerPrefsConstants.FRUITS, fruits);
        fruitsText.text = fruits.ToString();
        AnimateIfPossible(number);
    }

    public void RemoveFruits(int number)
    {
        OdpocitajOvocie(number);
    }

    /// <summary>
    /// Subtracts only if the balance stays at zero or above, and returns whether it did. With 30
    /// fruits, a cost of 50 returns false and changes nothing.
    /// </summary>
    public bool OdpocitajOvocie(int pocet)
    {
        int balance = PlayerPrefs.GetInt(PlayerPrefsConstants.FRUITS, 0);

        if (balance - pocet >= 0)
        {
            balance -= pocet;
            PlayerPrefs.SetInt(PlayerPrefsConstants.FRUITS, balance);
            fruitsText.text = balance.ToString();
            AnimateIfPossible(-pocet);
            return true;
        }
        return false;
    }

    public static int ZistiStavOvocia()
    {
        return PlayerPrefs.GetInt(PlayerPrefsConstants.FRUITS, 0);
    }

    void AnimateIfPossible(int number)
    {
        // Animates immediately only when the menu is visible and nothing is queued, so the amounts
        // keep their order.
        if (menu.gameObject.activeSelf && qFruits.Count == 0)
        {
            AnimateFruits(number);
        }
        else qFruits.Enqueue(number);
    }

    void AnimateFruits(int number)
    {
        GameObject g = Instantiate(fruitAnimationControllerPrefab, this.menu);
        g.GetComponent<FruitsAnimationController>().Initialize(number);
        g.SetActive(true);
        g = null;
    }
}
