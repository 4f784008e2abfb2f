/*
 * Copies the sprite renderer's tint colour into the newColor property of that renderer's own
 * material instance.
 */
using UnityEngine;

/// <summary>
/// sets the color of the stonegolems activate fx material
/// </summary>
public class stoneFXRecolor : MonoBehaviour
{
    public void setMaterialColor()
    {
        GetComponent<SpriteRenderer>().material.SetColor("newColor", GetComponent<SpriteRenderer>().color);
    }
}
