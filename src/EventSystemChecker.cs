/*
 * Runs on Awake to make sure the scene has an EventSystem, which UI clicks and touches need. If
 * none is found, it creates one with a standalone input module that is forced active and a touch
 * input module.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EventSystemChecker : MonoBehaviour
{
    void Awake()
    {
        //Ak neexistuje event system tak ho vytvor. Event system sa stara o to, ze ked na tlacidlo klikneme, tak sa ulozi do eventu, ze sme na toto tlacidlo klikli atd.
        if (!FindObjectOfType<EventSystem>())
        {
            //Create an EventSystem if one doesn't exist.
            GameObject obj = new GameObject("EventSystem");
            obj.AddComponent<EventSystem>();
            obj.AddComponent<StandaloneInputModule>().forceModuleActive = true; //Dovol hybat s kamerou aj kad nie je focus a aj kad je dialog
            obj.AddComponent<TouchInputModule>(); //Pridaj podporu pre dotyky
        }
    }
}
