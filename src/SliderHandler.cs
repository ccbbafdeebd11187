/*
 * When invoked, copies the slider's current value into a text label using the float's default
 * string form.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderHandler : MonoBehaviour {

    public Text valueText;
    public Slider slider;

    public void OnValeuChanged() {
        valueText.text = slider.value.ToString();
    }
}
