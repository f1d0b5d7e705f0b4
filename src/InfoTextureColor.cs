/*
 * Holds a texture, a color and an image set in the inspector for other scripts to read; it has no
 * behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoTextureColor : MonoBehaviour {
    public Texture texture;
    public Color color;
    public Image image;
}
