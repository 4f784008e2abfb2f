/*
 * Exposes two public actions: one adds a value to the shared Evelius mood counter, the other
 * poisons the current player for a given duration.
 */
using UnityEngine;
using LuckyTower.CharacterSystem;
using LuckyTower;

    public class AudioEvents : MonoBehaviour
    {
        public void AddEveliusMood(int value)
        {
            GameManager.Instance.EveliusMood += value;
        }

        public void PoisonPlayer(int duration)
        {
            GameManager.Instance.Player.StatusEffects.AddStatusEffect(Status.Poisoned, duration);
        }
    }
