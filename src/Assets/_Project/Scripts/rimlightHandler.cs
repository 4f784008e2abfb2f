/*
 * At start, finds the active object named rimlight and puts its sprite texture into the _MainTex
 * slot of alphaMaterial. The material is changed directly, so every renderer sharing it sees the
 * new texture.
 */
using UnityEngine;

/// <summary>
/// this code maps a material onto a picked up ragdoll to create a resizeable mask for the rimlight effect
/// </summary>
public class rimlightHandler : MonoBehaviour
{

    public Material alphaMaterial;

    // Start is called before the first frame update
    void Start()
    {
        Texture2D mainImage = GameObject.Find("rimlight").GetComponent<SpriteRenderer>().sprite.texture;
        alphaMaterial.SetTexture("_MainTex", mainImage);
    }
}
