/*
 * Gathers the CameraShakeProfile assets into one asset: drunkenness, weapon damage from light up
 * to kill, the hammer guy trap moments, and the anvil and magic lamp ground hits. The Header and
 * Space attributes only group the fields in the inspector. Every property has a setter, so code
 * can swap a profile at run time. Because the asset is shared, that swap is seen by every object
 * that references it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CamShakeLibrary", menuName = "Lucky Tower/Libraries/CamShake Library")]
public class CamShakeLibrary : ScriptableObject
{
    [Header("Character Stats")]
    [SerializeField]
    private CameraShakeProfile m_shakeDrunk;
    [Header("Weapons")]
    [SerializeField]
    private CameraShakeProfile m_shakeLightDamage;
    [SerializeField]
    private CameraShakeProfile m_shakeMediumDamage;
    [SerializeField]
    private CameraShakeProfile m_shakeHeavyDamage;
    [SerializeField]
    private CameraShakeProfile m_shakeSuperHeavyDamage;
    [SerializeField]
    private CameraShakeProfile m_shakeUltraCrazyDamage;
    [SerializeField]
    private CameraShakeProfile m_shakeKillDamage;

    [Header("Traps")]
    [SerializeField]
    private CameraShakeProfile m_shakeHammerGuyClose;
    [SerializeField]
    private CameraShakeProfile m_shakeHammerGuyBreakOut;
    [SerializeField]
    private CameraShakeProfile m_shakeHammerGuySmashWhenExit;

    [Space]
    [SerializeField]
    private CameraShakeProfile m_anvilGroundHit;

    [SerializeField]
    private CameraShakeProfile m_magicLampGroundHit;

    /// <summary>
    /// A profile left unassigned in the inspector comes back as null from its getter.
    /// </summary>
    public CameraShakeProfile ShakeDrunk { get => m_shakeDrunk; set => m_shakeDrunk = value; }
    public CameraShakeProfile ShakeLightDamage { get => m_shakeLightDamage; set => m_shakeLightDamage = value; }
    public CameraShakeProfile ShakeMediumDamage { get => m_shakeMediumDamage; set => m_shakeMediumDamage = value; }
    public CameraShakeProfile ShakeHeavyDamage { get => m_shakeHeavyDamage; set => m_shakeHeavyDamage = value; }
    public CameraShakeProfile ShakeSuperHeavyDamage { get => m_shakeSuperHeavyDamage; set => m_shakeSuperHeavyDamage = value; }
    public CameraShakeProfile ShakeUltraCrazyDamage { get => m_shakeUltraCrazyDamage; set => m_shakeUltraCrazyDamage = value; }
    public CameraShakeProfile ShakeKillDamage { get => m_shakeKillDamage; set => m_shakeKillDamage = value; }
    public CameraShakeProfile ShakeHammerGuyClose { get => m_shakeHammerGuyClose; set => m_shakeHammerGuyClose = value; }
    public CameraShakeProfile ShakeHammerGuyBreakOut { get => m_shakeHammerGuyBreakOut; set => m_shakeHammerGuyBreakOut = value; }
    public CameraShakeProfile ShakeHammerGuySmashWhenExit { get => m_shakeHammerGuySmashWhenExit; set => m_shakeHammerGuySmashWhenExit = value; }
    public CameraShakeProfile AnvilGroundHit { get => m_anvilGroundHit; set => m_anvilGroundHit = value; }
    public CameraShakeProfile MagicLampGroundHit { get => m_magicLampGroundHit; set => m_magicLampGroundHit = value; }
}
