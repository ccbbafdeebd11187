/*
 * Small helpers the scene builders use to make game objects and UI elements in code.
 */
using UnityEngine;
using UnityEngine.UI;

public static class Ui
{
    /// <summary>
    /// A new object under the parent; an inactive one gets its fields wired before Awake runs.
    /// </summary>
    public static GameObject Object(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    public static Text Label(string name, Transform parent, string text = "")
    {
        var label = Object(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    public static InputField Field(string name, Transform parent, string text = "")
    {
        var field = Object(name, parent).AddComponent<InputField>();
        field.text = text;
        return field;
    }

    public static Button Button(string name, Transform parent, string caption)
    {
        var button = Object(name, parent).AddComponent<Button>();
        Label("Text", button.transform, caption);
        return button;
    }

    public static Image Image(string name, Transform parent)
    {
        return Object(name, parent).AddComponent<Image>();
    }

    public static Toggle Toggle(string name, Transform parent, string caption, bool isOn = false)
    {
        var toggle = Object(name, parent).AddComponent<Toggle>();
        Label("Text", toggle.transform, caption);
        toggle.isOn = isOn;
        return toggle;
    }

    /// <summary>
    /// A window as the menu opens it: an inactive holder (the part that is shown and hidden) and
    /// its "Window" child, the rect the menu keeps on its window stack.
    /// </summary>
    public static RectTransform Window(string name, Transform parent)
    {
        return (RectTransform)Object("Window", Object(name, parent, false).transform).transform;
    }

    /// <summary>A blank sprite in place of missing art, named so `show` tells which one is shown.</summary>
    public static Sprite Placeholder(string name)
    {
        return new Sprite { name = name };
    }

    /// <summary>Sets a private [SerializeField] field, as the inspector does.</summary>
    public static void Serialized(Component component, string field, object value)
    {
        component.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(component, value);
    }
}
