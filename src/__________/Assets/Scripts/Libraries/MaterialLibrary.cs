/*
 * Holds two materials set in the inspector and exposes each through a read-only property.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MaterialLibrary", menuName = "Lucky Tower/Libraries/MaterialLibrary")]
public class MaterialLibrary : ScriptableObject
{
    [SerializeField]
    private Material m_testMaterial;

    [SerializeField]
    private Material m_anotherTestMaterial;

    public Material TestMaterial => m_testMaterial;
    public Material AnotherTestMaterial => m_anotherTestMaterial;
}
