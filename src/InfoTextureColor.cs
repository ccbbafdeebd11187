using UnityEngine;

/// <summary>
/// Trieda na reprezentaciu dvojice textura farba
/// </summary>
public class InfoTextureColor : MonoBehaviour {

    public Texture texture;
    public Color color;
    public UnityEngine.UI.Image image;
}
