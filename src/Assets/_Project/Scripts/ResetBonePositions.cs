/*
 * Sets the world rotation of each listed bone to zero and writes one log line per bone. World
 * rather than local rotation is used, so bones under a rotated parent end up unrotated in the
 * scene; position and scale stay as they are.
 */
using UnityEngine;
using LuckyTower.CharacterSystem;

/// <summary>
/// zets the rotation of a ragdoll back to normal
/// </summary>
public class ResetBonePositions : MonoBehaviour
{
    [SerializeField]
    private GameObject[] m_bonesToReset;

    public GameObject[] BonesToReset { get => m_bonesToReset; set => m_bonesToReset = value; }

    public void ResetPos() {
        foreach (var bone in BonesToReset)
        {
            bone.transform.rotation = Quaternion.Euler(0, 0, 0);
            Debug.Log("ResetBonePositions");
        }
    }
}
