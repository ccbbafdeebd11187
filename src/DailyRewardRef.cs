/*
 * Holds the claimed marker of a daily reward slot and logs an error at start if it is unassigned.
 */
using UnityEngine;

public class DailyRewardRef : MonoBehaviour
{
    public GameObject claimed;

    void Start()
    {
        if (claimed == null) Debug.LogError(this.gameObject.name + " nema nastavenu referenciu na claimed");
    }
}
