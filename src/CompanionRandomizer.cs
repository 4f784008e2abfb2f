/*
 * Rolls and applies a random look and voice for a companion character, and saves and restores its
 * helmet, armor and a few status effects. On Awake a RandoData is rolled only if none was
 * assigned, then applied to the Character taken from the CharacterAnimator on the same object.
 * RandoData holds plain indexes and a color, so the same companion can be rebuilt later from a
 * stored copy. The Get methods copy the live character's gear and statuses into RandoDataInstance,
 * and ApplyRandoDataInstance pushes everything back, ending with the Set methods that re-equip
 * gear and re-add statuses.
 */
using System;
using System.Collections.Generic;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.Village;
using UnityEngine;
using Character = LuckyTower.CharacterSystem.Character;

public class CompanionRandomizer : MonoBehaviour
{
    [SerializeField] private EnableRandomObject m_eyeRand;
    [SerializeField] private EnableRandomObject m_mouthRand;
    [SerializeField] private SpriteRandomizer m_faceRand;
    [SerializeField] private SpriteRandomizer m_sweatFaceRand;
    [SerializeField] private SpriteRandomizer m_noseRand;
    [SerializeField] private ReplaceColor m_replaceColor;
    [SerializeField] private ColorRandomizer m_hairColorRand;
    /// <summary>
    /// Child counts that CreateList uses when building the emotion lists. They must not exceed the
    /// number of children under the chosen eye, pupil and mouth objects, or GetChild will throw.
    /// m_hairCount is the exclusive upper bound for the random hair style index.
    /// </summary>
    private int m_hairCount = 3;
    private int m_eyeCount = 6;
    private int m_pupilCount = 4;
    private int m_mouthCount = 4;
    private Character m_character;
    /// <summary>
    /// Names that a rolled Mood indexes into. With one entry, Random.Range(0, 1) always returns 0,
    /// so every companion gets this name.
    /// </summary>
    private readonly List<LocaDatabase.Characters> m_randos = new List<LocaDatabase.Characters>
    {
        LocaDatabase.Characters.Excito
    };
    
    
    /// <summary>
    /// Snapshot of one companion, serialized with MessagePack keyed by member name. Every int is an
    /// index into the matching randomizer or list, so it only makes sense against the same prefab
    /// setup.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class RandoData
    {
        private int m_mood;
        private int m_pitch;
        private int m_face;
        private int m_hair;
        private int m_eyes;
        private int m_nose;
        private int m_mouth;
        private int m_skinTone;
        private Color m_hairColor;
        private ItemData m_helmet;
        private ItemData m_armor;
        private List<Status> m_statusEffects = new List<Status>();
        private int m_height;

        public RandoData()
        {
        }

        /// <summary>
        /// The status list is rebuilt so that a later Clear or Add on one copy does not change the
        /// other.
        /// </summary>
        public RandoData(RandoData other)
        {
            m_mood = other.Mood;
            m_pitch = other.Pitch;
            m_face = other.Face;
            m_hair = other.Hair;
            m_eyes = other.Eyes;
            m_nose = other.Nose;
            m_mouth = other.Mouth;
            m_skinTone = other.SkinTone;
            m_hairColor = other.HairColor;
            m_armor = other.Armor;
            m_helmet = other.Helmet;
            m_statusEffects = new List<Status>(other.StatusEffects);
            m_height = other.Height;
        }
        
        public int Mood { get => m_mood; set => m_mood = value; }
        public int Pitch { get => m_pitch; set => m_pitch = value; }
        public int Face { get => m_face; set => m_face = value; }
        public int Hair { get => m_hair; set => m_hair = value; }
        public int Eyes { get => m_eyes; set => m_eyes = value; }
        public int Nose { get => m_nose; set => m_nose = value; }
        public int Mouth { get => m_mouth; set => m_mouth = value; }
        public int SkinTone { get => m_skinTone; set => m_skinTone = value; }
        public Color HairColor { get => m_hairColor; set => m_hairColor = value; }
        public ItemData Helmet { get => m_helmet; set => m_helmet = value; }
        public ItemData Armor { get => m_armor; set => m_armor = value; }
        public List<Status> StatusEffects { get => m_statusEffects; set => m_statusEffects = value; }
        public int Height { get => m_height; set => m_height = value; }

    }

    public RandoData RandoDataInstance
    {
        get { return m_randoDataInstance; }
        set { m_randoDataInstance = value; }
    }
    private RandoData m_randoDataInstance;

    /// <summary>
    /// The Character is looked up first because both rolling and applying use it. Data assigned
    /// before this runs is kept, so a restored companion looks as it did; otherwise a new set is
    /// rolled.
    /// </summary>
    void Awake()
    {
        m_character = GetComponent<CharacterAnimator>().Character;
        if (m_randoDataInstance == null)
        {
            RandomizeCompanion();
        }

        ApplyRandoDataInstance();
    }

    /// <summary>
    /// Each index comes from the int overload of Random.Range, whose upper bound is exclusive: a
    /// face randomizer with 5 sprites gives 0 to 4. Gear and statuses stay empty here and are only
    /// filled by the Get methods.
    /// </summary>
    private void RandomizeCompanion()
    {
        var data = new RandoData();
        var mood = UnityEngine.Random.Range(0, m_randos.Count);
        var pitch = UtilityFunctions.RandomEnumValue<LuckyTower.CharacterSystem.Pitches>();
        var hair = UnityEngine.Random.Range(0, m_hairCount);
        var hairColor = m_hairColorRand.GetRandomColor();
        var eyes = UnityEngine.Random.Range(0, m_eyeRand.Objects.Count);
        var mouth = UnityEngine.Random.Range(0, m_mouthRand.Objects.Count);
        var face = UnityEngine.Random.Range(0, m_faceRand.SpriteCount);
        var nose = UnityEngine.Random.Range(0, m_noseRand.SpriteCount);
        var skin = UnityEngine.Random.Range(0, m_replaceColor.MaterialVariants.Length);
        
        data.Mood = mood;
        data.Pitch = (int) pitch;
        data.Hair = hair;
        data.HairColor = hairColor;
        data.Face = face;
        data.Eyes = eyes;
        data.Mouth = mouth;
        data.Nose = nose;
        data.SkinTone = skin;

        m_randoDataInstance = data;
    }

    /// <summary>
    /// Needs m_character from Awake and a non-null RandoDataInstance.
    /// </summary>
    public void ApplyRandoDataInstance()
    {
        m_character.CharacterName = m_randos[m_randoDataInstance.Mood];
        m_character.Stats.IsRandoCompanion = true;
        m_character.Sounds.ChangePitch((LuckyTower.CharacterSystem.Pitches)m_randoDataInstance.Pitch);
        m_character.Components.Animator.SetHairStyle(m_randoDataInstance.Hair, false);
        m_hairColorRand.SetColor(m_randoDataInstance.HairColor);
        m_character.Components.ColorReplacer.HairColor = m_randoDataInstance.HairColor;
        
        // EnableObjects activates the chosen eye variant and returns it. Its children 1 to
        // m_eyeCount (1 to 6 by default) become the eye emotion frames; child 0 is skipped because
        // it holds the pupils used on the next lines.
        var eyes = m_eyeRand.EnableObjects(m_randoDataInstance.Eyes);
        m_character.Components.Animator.EyesEmotion = CreateList(eyes, 1, m_eyeCount + 1);
        var pupils = eyes.transform.GetChild(0).gameObject;
        // Pupils use children 0 to 3 of that first child, and mouths use children 0 to 3 of the
        // enabled mouth.
        m_character.Components.Animator.PupilsEmotion = CreateList(pupils, 0, m_pupilCount);
        
        var mouth = m_mouthRand.EnableObjects(m_randoDataInstance.Mouth);
        m_character.Components.Animator.MouthEmotion = CreateList(mouth, 0, m_mouthCount);
        
        m_replaceColor.RandomizeMaterial(m_randoDataInstance.SkinTone);
        m_faceRand.SpriteNumber = m_randoDataInstance.Face;
        m_noseRand.SpriteNumber = m_randoDataInstance.Nose;

        SetRandoHelmetArmor();
        SetRandoStatusEffects();
        
    }

    /// <summary>
    /// Snapshots the current armor and helmet so SetRandoHelmetArmor can rebuild them: item ID,
    /// remaining armor value, price tag flag and the weapon statuses as ints. A missing piece is
    /// stored as null, and the character's slot is set to the nude item.
    /// </summary>
    public void GetRandoHelmetArmor()
    {
        
        if (m_character.Stats.HasArmor)
        {
            m_randoDataInstance.Armor = new ItemData();
            m_randoDataInstance.Armor.ID = m_character.Stats.ArmorItem.ItemID;
            m_randoDataInstance.Armor.Value = m_character.Stats.CurrentArmorInstance.CurrentArmorValue;
            m_randoDataInstance.Armor.PriceTag =m_character.Stats.ArmorItem.HasPriceTag;
            m_randoDataInstance.Armor.Status = new List<int>();
            foreach (var status in m_character.Stats.ArmorItem.ItemWeapon.CurrentStatus)
            {
                m_randoDataInstance.Armor.Status.Add((int) status);
            }
        }
        else
        {
            m_character.Stats.CurrentArmor = m_character.Stats.NudeArmorItem;
            m_randoDataInstance.Armor = null;
        }
        
        if (m_character.Stats.HasHelmet)
        {
            m_randoDataInstance.Helmet = new ItemData();
            m_randoDataInstance.Helmet.ID = m_character.Stats.HelmetItem.ItemID;
            m_randoDataInstance.Helmet.Value = m_character.Stats.CurrentHelmetInstance.CurrentArmorValue;
            m_randoDataInstance.Helmet.PriceTag = m_character.Stats.HelmetItem.HasPriceTag;
            m_randoDataInstance.Helmet.Status = new List<int>();
            foreach (var status in m_character.Stats.HelmetItem.ItemWeapon.CurrentStatus)
            {
                m_randoDataInstance.Helmet.Status.Add((int) status);
            }
        }
        else
        {
            m_character.Stats.CurrentHelmet = m_character.Stats.NudeHelmetItem;
            m_randoDataInstance.Helmet = null;
        }
    }

    /// <summary>
    /// Only Drunk, Gold and Weird are kept. The list is cleared first so repeated calls don't add
    /// duplicates.
    /// </summary>
    public void GetRandoStatusEffects()
    {
        m_randoDataInstance.StatusEffects.Clear();
        if (m_character.StatusEffects.CurrentStatus.Contains(Status.Drunk))
        {
            m_randoDataInstance.StatusEffects.Add(Status.Drunk);
        }
        if (m_character.StatusEffects.CurrentStatus.Contains(Status.Gold))
        {
            m_randoDataInstance.StatusEffects.Add(Status.Gold);
        }
        if (m_character.StatusEffects.CurrentStatus.Contains(Status.Weird))
        {
            m_randoDataInstance.StatusEffects.Add(Status.Weird);
        }
    }

    /// <summary>
    /// Rebuilds gear from the stored ItemData. A null entry or ID 0 means nothing to equip, and an
    /// ID the library doesn't return is skipped without error. Each piece is a new instance of the
    /// library prefab, and the saved armor value is written after Initialize, so that saved value
    /// is the one that remains.
    /// </summary>
    private void SetRandoHelmetArmor()
    {
        var itemLibrary = GameManager.Instance.ItemLibrary;
        if (m_randoDataInstance.Armor != null && m_randoDataInstance.Armor.ID != 0)
        {
            var item = itemLibrary.GetItem(m_randoDataInstance.Armor.ID);

            if (item)
            {
                m_character.Actions.EquipArmor(UnityEngine.Object.Instantiate(item.gameObject).GetComponent<Armor>()
                    , false, false);
                m_character.Stats.CurrentArmorInstance.Initialize();
                m_character.Stats.CurrentArmorInstance.CurrentArmorValue = m_randoDataInstance.Armor.Value;
                // From here item refers to the equipped instance, not the library prefab, so
                // statuses and the price tag land on the worn copy.
                item = m_character.Stats.CurrentArmorInstance.GetComponent<PickupItem>();
                foreach (var status in m_randoDataInstance.Armor.Status)
                {
                    item.ItemWeapon.AddEffect((Status) status, 0);
                }

                if (m_randoDataInstance.Armor.PriceTag)
                {
                    item.AddPriceTag(-1);
                }
                
            }
        }
        else
        {
            // With no armor stored, both the armor and the helmet animations are reset to the nude
            // items.
            m_character.Components.Animator.SwitchArmorAnimation(m_character.Stats.NudeArmorItem);
            m_character.Components.Animator.SwitchHelmetAnimation(m_character.Stats.NudeHelmetItem);
        }
        
        if (m_randoDataInstance.Helmet != null && m_randoDataInstance.Helmet.ID != 0)
        {
            var item = itemLibrary.GetItem(m_randoDataInstance.Helmet.ID);

            if (item)
            {
                m_character.Actions.EquipHelmet(UnityEngine.Object.Instantiate(item.gameObject).GetComponent<Helmet>()
                    , false, false);
                m_character.Stats.CurrentHelmetInstance.Initialize();
                m_character.Stats.CurrentHelmetInstance.CurrentArmorValue = m_randoDataInstance.Helmet.Value;
                item = m_character.Stats.CurrentHelmetInstance.GetComponent<PickupItem>();
                foreach (var status in m_randoDataInstance.Helmet.Status)
                {
                    item.ItemWeapon.AddEffect((Status) status, 0);
                }

                if (m_randoDataInstance.Helmet.PriceTag)
                {
                    item.AddPriceTag(-1);
                }
                
                // A restored hive helmet gets a fixed bee count of zero instead of a random one.
                if (item.GetComponentInChildren<HiveSpecialItem>() != null)
                {
                    var hiveSpec = item.GetComponentInChildren<HiveSpecialItem>();
                    hiveSpec.RandomCount = false;
                    hiveSpec.BeeCount = 0;
                }
            }
        }
        
    }

    private void SetRandoStatusEffects()
    {
        foreach (var status in m_randoDataInstance.StatusEffects)
        {
            m_character.StatusEffects.AddStatusEffect(status);
        }
    }

    /// <summary>
    /// Collects children start through end-1 of parent. For example, start 1 and end 7 return
    /// children 1 to 6.
    /// </summary>
    private static List<GameObject> CreateList(GameObject parent, int start, int end)
    {
        var list = new List<GameObject>();
        for (int i = start; i < end; i++)
        {
            list.Add(parent.transform.GetChild(i).gameObject);
        }

        return list;
    }
}
