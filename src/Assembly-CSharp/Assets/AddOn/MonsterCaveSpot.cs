/*
 * Holds a monster animation state chosen in the inspector, plus a fixed "Blend" parameter name and
 * a maximum blend of 2, all exposed as read-only properties.
 */
using LuckyTower;
using UnityEngine;

public class MonsterCaveSpot : MonoBehaviour
{
    [SerializeField] private AnimationState m_anim;
    private string m_blendParam = "Blend";
    private int m_maxBlend = 2;

    public int MaxBlend => m_maxBlend;
    public string BlendParam => m_blendParam;
    public AnimationState Anim => m_anim;

    public enum AnimationState
    {
        None,
        Monster_01,
        Monster_02,
        Monster_03,
        Monster_04,
        Monster_05,
    }
}
