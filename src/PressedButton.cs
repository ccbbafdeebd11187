/*
 * A Button that keeps invoking onClick while it is held down. Without the cooldown it fires every
 * frame. With it, it fires each time the accumulated time reaches cooldown. It also tracks the
 * total hold time, which resets on release.
 */
using UnityEngine;
using UnityEngine.UI;

public class PressedButton : Button
{
    [Header("Pressed Button")]
    [Tooltip("Cooldown for button in seconds")]
    public float cooldown = 0.1f;
    public bool useCooldown = true;

    private float timer;
    private float totalTimer;

    public void Update()
    {
        if (!useCooldown)
        {
            if (IsPressed())
                WhilePressed();
            return;
        }
        timer += Time.deltaTime;
        if (IsPressed())
        {

            totalTimer += Time.deltaTime;
            // Since the timer resets on release, the first repeat comes one cooldown after the
            // press; at 60 fps, 0.1 s is about every 6 or 7 frames.
            if (timer >= cooldown)
            {
                WhilePressed();
                timer = 0;
            }
        }
        else
        {
            timer = 0;
            totalTimer = 0;
        }

    }

    /// <summary>
    /// calls click method in cooldown interval while button is pressed
    /// </summary>
    public void WhilePressed()
    {
        onClick.Invoke();
    }

    public float GetTotalTimePressed()
    {
        return totalTimer;
    }

}
