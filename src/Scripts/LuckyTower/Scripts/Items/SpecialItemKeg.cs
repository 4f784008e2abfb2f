/*
 * Makes a powder keg usable three ways. Using it equips a fresh copy of m_kegArmor and destroys
 * the keg's pickup object. The first hit it takes stops the fuse of a parent TrapPowderKeg; later
 * hits only replay the pickup animation. When the keg strikes an enemy as a weapon, DestroyTower
 * silences sound and music, plays the exploding-tower video full-screen, removes any respawn
 * bottle and instakills the player.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Traps;
using UnityEngine;
using UnityEngine.Video;

namespace LuckyTower.Items
{
  public class SpecialItemPowderKeg : SpecialItem
  {
    [SerializeField] private bool m_trapKeg;
    [SerializeField] private Armor m_kegArmor;
    private bool m_disabled;

    public override bool Use(Character character)
    {
      // Passing a null parent places the armor copy at the scene root, so it survives Destroy on
      // the keg's pickup object.
      Armor kegArmorInstance = Instantiate(m_kegArmor, null);
      kegArmorInstance.Initialize();
      character.Actions.EquipArmor(kegArmorInstance, true, true);
      Destroy(m_parentItem.gameObject);
      return true;
    }

    protected override void GetHit(PickupItem gotHitFrom)
    {
      base.GetHit(gotHitFrom);
      // The pickup trigger fires on every hit, but m_disabled makes the fuse stop only once.
      m_animator.SetTrigger("pickup");
      if (m_disabled)
      {
        return;
      }

      m_disabled = true;
      if (UtilityFunctions.TryGetComponentInParent(gameObject, out TrapPowderKeg trapPowderKeg))
      {
        trapPowderKeg.StopFuse();
      }
    }

    protected override void EnemyHit(Character c)
    {
      DestroyTower();
    }

    public void DestroyTower()
    {
      AchievementManager.Instance.TrackTowerExplosion();

      GameManager.Instance.Player.Components.DialogueManager.AllowAudio = false;
      // The current sound-design level is saved to PlayerPrefs before it is forced to -80 dB.
      GameManager.Instance.MasterMixer.GetFloat("SounddesignVolume", out float volume);
      PlayerPrefs.SetFloat("soundDesignVolume", volume);
      AudioManager.Instance.StopMusic();
      GameManager.Instance.MasterMixer.SetFloat("SounddesignVolume", -80);
      StartCoroutine(DestroyTowerRoutine());
    }

    private System.Collections.IEnumerator DestroyTowerRoutine()
    {
      // If a video is already playing, the routine does nothing, so the player is not killed and
      // the keg stays.
      if (!CameraManager.Instance.PlayingVideo)
      {
        GameManager.Instance.Player.Stats.AllowMovement = false;
        GameManager.Instance.Player.Utilities.AllowFalling = false;
        GameManager.Instance.Player.Utilities.AllowDeathLine = false;
        Destroy(GameManager.Instance.Player.Components.DialogueManager);
        CameraManager.Instance.PlayingVideo = true;
        VideoPlayer p = CameraManager.Instance.MainVideoPlayer;
        p.clip = GameManager.Instance.VideoLibrary.ExplodingTower;
        p.renderMode = VideoRenderMode.CameraNearPlane;
        p.Prepare();
        // Prepare works asynchronously, so readiness is polled once per frame before Play.
        while (!p.isPrepared)
        {
          yield return null;
        }
        p.Play();
        CameraManager.Instance.PlayingVideo = true;
        while (p.isPlaying)
        {
          yield return null;
        }

        if (GameManager.Instance.RespawnSettings.RespawnBottle)
        {
          // Listeners on the respawn bottle are removed before it is destroyed.
          GameManager.Instance.RespawnSettings.RespawnBottle.gameObject.GetComponentInChildren<RespawnBottleSpecialItem>().RemoveAllListeners();
          Destroy(GameManager.Instance.RespawnSettings.RespawnBottle.gameObject);
        }

        // Respawn settings are reset to default before the instakill, so the player has no respawn
        // point to return to.
        GameManager.Instance.RespawnSettings = default;
        GameManager.Instance.Player.Actions.GetDamaged(1, 0, DamageOnTouch.DamageTypes.Instakill, DamageOnTouch.DamageAnimationTypes.Destruction, GameManager.Instance.gameObject, false);
        Destroy(gameObject);
      }
    }
  }
}
