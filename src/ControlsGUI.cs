/*
 * Button panel for the button control scheme. Each handler forwards to the ClickRenderLineScript
 * set through SetReference, passing how long the button has been held so rotation and power speed
 * up. The panel hides itself on start in drag mode and after a shot, and ClickRenderLineScript
 * shows it again when the ball stops.
 */
using UnityEngine;

public class ControlsGUI : MonoBehaviour
{
    public static ControlsGUI singleton;
    ClickRenderLineScript clickScript;
    int selectedControls;

    private void Awake()
    {
        // A newer instance replaces the old one and destroys the old object.
        if(singleton!=null)
        {
            Debug.LogError("Singleton uz NIE je singleton");
            Destroy(singleton.gameObject);
        }
        singleton = this;
        // Syncs the shared static index with the saved setting before any Start runs.
        ControlsController.actualControlsIndex = selectedControls = PlayerPrefs.GetInt(PlayerPrefsConstants.SELECTED_CONTROLS);
       
    }

    void Start()
    {
        if (selectedControls == 0)
        {
            ZapniOvladanie(false);
            return;
        }
    }

    public void ZapniOvladanie(bool zapnute)
    {
        this.gameObject.SetActive(zapnute);
    }

    /// <summary>
    /// The right arrow turns by negative arrowRotation and the left arrow by positive; RotateArrow
    /// adds the held time squared.
    /// </summary>
    public void RightArrowDown(PressedButton btn)
    {
        if (clickScript != null)
        {
            if (btn!=null)
            clickScript.RotateArrow(-clickScript.arrowRotation, btn.GetTotalTimePressed());
            else Debug.LogError("CHYBA - referencia PRESSEDBUTTON pri volani funkcie nie je nastavena, chod do inspektora a nastav ju!");
        }
        else Debug.LogError("CHYBA - referencia CLICKRENDERER este nie je nastavena");
    }

    public void LeftArrowDown(PressedButton btn)
    {
        if (clickScript != null)
        {
            if (btn != null)
                clickScript.RotateArrow(clickScript.arrowRotation, btn.GetTotalTimePressed());
            else Debug.LogError("CHYBA - referencia PRESSEDBUTTON pri volani funkcie nie je nastavena, chod do inspektora a nastav ju!");
        }
        else Debug.LogError("CHYBA - referencia CLICKRENDERER este nie je nastavena");
    }

    /// <summary>
    /// Power buttons pass plus or minus powerAddAmmount, and AddPower clamps the result to its
    /// range.
    /// </summary>
    public void AddPowerDown(PressedButton btn)
    {
        if (clickScript != null)
        {
            if (btn != null) clickScript.AddPower(clickScript.powerAddAmmount, btn.GetTotalTimePressed());
            else Debug.LogError("CHYBA - referencia PRESSEDBUTTON pri volani funkcie nie je nastavena, chod do inspektora a nastav ju!");
        }
        else Debug.LogError("CHYBA - referencia CLICKRENDERER este nie je nastavena");
    }

    public void RemovePowerDown(PressedButton btn)
    {
        if (clickScript != null)
        {
            if (btn != null)
            clickScript.AddPower(-clickScript.powerAddAmmount, btn.GetTotalTimePressed());
            else Debug.LogError("CHYBA - referencia PRESSEDBUTTON pri volani funkcie nie je nastavena, chod do inspektora a nastav ju!");

        }
        else Debug.LogError("CHYBA - referencia CLICKRENDERER este nie je nastavena");
    }

    /// <summary>
    /// Hides the panel right after the shot so it cannot be pressed while the ball moves.
    /// </summary>
    public void Shoot()
    {
        if(clickScript!=null)
        {
            clickScript.ShootClick();
            ZapniOvladanie(false);
        }
        else Debug.LogError("CHYBA - referencia CLICKRENDERER este nie je nastavena");
    }
    public void ResetClick()
    {
        if (clickScript != null)
        {
            
            clickScript.ResetLine();
            
        }
        else Debug.LogError("CHYBA - referencia CLICKRENDERER este nie je nastavena");
    }

    public void SetReference(ClickRenderLineScript script)
    {
        clickScript = script;
    }
}
