/*
 * A one-shot lamp that releases a djinn when it hits the ground. Use is refused for Monkey, for
 * Monster and for a spent lamp. Otherwise it registers a ground-hit listener and makes the
 * character let go of the item. On impact the listener spawns the djinn in the current room,
 * passes on the wish counter and visuals, shakes the camera and destroys the lamp. An unusable
 * lamp, which is always the case in the village scene, is shown in its spent look by DisableLamp.
 */
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Items
{
    public class MagicLampSpecialItem : SpecialItem
    {
        [SerializeField] Djinn m_djinn;
        bool m_usable = true;
        /// <summary>
        /// Handed to each spawned djinn, so the wish count carries over from the lamp to the djinn.
        /// </summary>
        int m_newWishCounter = 0;
        Djinn.DjinnData m_djinnVisualData;

        [SerializeField] GameObject[] m_bottleFX;
        [SerializeField] GameObject m_bottleSprite;

        [SerializeField] GameObject m_usedFX;
        [SerializeField] Material m_usedBottleMaterial;

        UnityAction HitGroundAction = null;

        public bool Usable
        {
            get
            {
                return m_usable;
            }
            set
            {
                m_usable = value;
            }
        }

        public int NewWishCounter
        {
            get
            {
                return m_newWishCounter;
            }
            set
            {
                m_newWishCounter = value;
            }
        }

        public Djinn.DjinnData DjinnVisualData
        {
            get
            {
                return m_djinnVisualData;
            }
            set
            {
                m_djinnVisualData = value;
            }
        }

        protected override void Start()
        {
            base.Start();
            if(GameManager.Instance.SceneName == GameData.SceneName.Village)
            {
                m_usable = false;
            }

            // Applies the spent look to any lamp already marked unusable, not only to lamps in the
            // village.
            if (!m_usable)
            {
                DisableLamp();
            }
        }

        public void DisableLamp()
        {
            m_usedFX.SetActive(true);
            foreach (GameObject bottleFX in m_bottleFX)
            {
                bottleFX.SetActive(false);
            }
            m_bottleSprite.GetComponent<SpriteRenderer>().material = m_usedBottleMaterial;
        }

        public override bool Use(LuckyTower.CharacterSystem.Character character)
        {
            if(character.CharacterName == LocaDatabase.Characters.Monkey || character.CharacterName == LocaDatabase.Characters.Monster || m_usable == false)
            {
                return false;
            }

            base.Use(character);

            // Removing the earlier listener stops repeated uses before landing from spawning more
            // than one djinn.
            if(HitGroundAction != null)
            {
                HitGroundEvent.RemoveListener(HitGroundAction);
            }

            HitGroundAction = () =>
            {
                Djinn djinn = Instantiate(m_djinn, transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                djinn.NewWishCounter = m_newWishCounter;
                djinn.SetVisuals(DjinnVisualData);

                CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.MagicLampGroundHit, 0, 0, 0, gameObject);

                // The listener removes itself before destroying the lamp, so it fires only once.
                HitGroundEvent.RemoveListener(HitGroundAction);
                Destroy(m_parentItem.gameObject);
            };

            HitGroundEvent.AddListener(HitGroundAction);

            // These flags are set before EquipWeapon(null, ...) empties the weapon hand, which is
            // the step that lets the lamp fall and reach HitGroundEvent.
            character.Actions.ThrowItem = false;
            character.Actions.AddRandomDropVector = true;
            character.Actions.EquipWeapon(null, false, true);

            return true;
        }
    }
}
