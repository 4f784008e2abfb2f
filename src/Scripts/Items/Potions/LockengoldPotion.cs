/*
 * A potion with no status that only players can drink. Outside the Village it removes a worn
 * helmet and sets the hair style to -1, then leaves an empty bottle in place of the deactivated
 * potion.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.Potions
{
    public class LockengoldPotion : PuzzlePotion
    {
        [SerializeField] ParticleSystem m_hairFX;

        protected override void Start()
        {
            // Setting None before base.Start keeps the base class from registering its break-time
            // area effect.
            PotionStatusEffect = Status.None;
            base.Start();
        }

        public override bool Use(Character character)
        {
            if (character.CharacterName == LocaDatabase.Characters.Monkey)
            {
                return false;
            }

            character.Actions.StartDrinkPotionAnimation(this);
            return true;
        }

        public override PickupItem DrinkPotion(Character c)
        {
            // Remove Hair and Helmet
            if (c.Stats.CharacterType != CharacterTypes.Player)
            {
                // Non-player drinkers get null back: no bottle is spawned and the potion stays
                // active.
                return null;
            }
            if (GameManager.Instance.SceneName != GameData.SceneName.Village)
            {
                if (c.Stats.HasHelmet)
                {
                    c.Actions.UnequipHelmet();
                }
                c.Components.Animator.SetHairStyle(-1, false);
            }


            // Spawn Bottle
            GameObject bottle = Instantiate(m_emptyBottle);
            bottle.transform.position = transform.position;

            // Deactivate Potion
            gameObject.SetActive(false);
            return bottle.GetComponent<PickupItem>();
        }

        public void PlayFX()
        {
            m_hairFX.Play();
        }
    }
}
