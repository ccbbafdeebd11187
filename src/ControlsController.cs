/*
 * Lets the player cycle through the control schemes, wrapping at both ends, shows the scheme's
 * name and saves the index to PlayerPrefs. ClickRenderLineScript and ControlsGUI read the static
 * actualControlsIndex, where 0 means dragging and 1 means buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControlsController : MonoBehaviour
 {
 
     public string[] options;
     public static int actualControlsIndex;
     public Text text;
 
     private void OnEnable() {
         // Reads the saved choice each time the menu is enabled; a missing key gives 0.
         actualControlsIndex = PlayerPrefs.GetInt(PlayerPrefsConstants.SELECTED_CONTROLS);
         SetUpControls();
     }
 
     void SetUpControls() {
         text.text = options[actualControlsIndex];
     }
 
     public void NextOptionClick() {
         actualControlsIndex++;
         if (actualControlsIndex >= options.Length) {
             actualControlsIndex = 0;
         }
         SetUpControls();
         SaveControls();
     }
 
     public void PreviousOptionClick() {
         actualControlsIndex--;
         if (actualControlsIndex < 0) {
             actualControlsIndex = options.Length - 1;
         }
         SetUpControls();
         SaveControls();
     }
 
     private void SaveControls() {
         PlayerPrefs.SetInt(PlayerPrefsConstants.SELECTED_CONTROLS, actualControlsIndex);
     }
 }
