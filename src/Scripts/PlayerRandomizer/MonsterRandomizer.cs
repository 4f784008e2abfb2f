/*
 * Builds a monster's face and gear, and reads them back into a MonsterData. On Awake it rolls
 * random chin, nose and mouth sprite indices, unless a MonsterData was already assigned. It then
 * applies that data: it sets the sprites, spawns copies of the armor, helmet and weapon from the
 * item library, and adds status effects. The public Get methods go the other way, copying the
 * character's current equipment and statuses into the same MonsterData instance. That instance is
 * a MessagePack object, so it can round-trip through serialization. LootObjects is a separate
 * inspector struct that picks a random drop amount.
 */
using LuckyTower.Items;
using LuckyTower.Village;
using MessagePack;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    [Serializable]
    public class MonsterRandomizer : MonoBehaviour
    {
        [SerializeField]
        SpriteRandomizer m_noseRand;
        [SerializeField]
        SpriteRandomizer m_chinRand;
        [SerializeField]
        SpriteRandomizer m_mouthRand;

        /// <summary>
        /// Fetched in Awake; every Get and Set method below dereferences it, so they only work once
        /// Awake has run.
        /// </summary>
        Character m_character;

        MonsterData m_monsterDataInstance;
        /// <summary>
        /// If this is already non-null when Awake runs, the random roll is skipped and this data is
        /// applied as it stands.
        /// </summary>
        public MonsterData MonsterDataInstance { get => m_monsterDataInstance; set => m_monsterDataInstance = value; }

        void Awake()
        {
            m_character = gameObject.GetComponent<Character>();
            if(MonsterDataInstance == null)
                RandomizeMonster();

            // Runs on both paths, so a freshly rolled monster also goes through the gear and
            // status steps. Its gear slots are null and its status list is empty, so in practice
            // it only gets the nude armor animation.
            ApplyMonsterDataInstance();
        }

        void RandomizeMonster()
        {
            MonsterData monsterData = new MonsterData();
            // The int overload of Random.Range excludes the maximum, so a SpriteCount of 4 gives
            // an index from 0 to 3.
            int chinAmount = UnityEngine.Random.Range(0, m_chinRand.SpriteCount);
            int noseAmount = UnityEngine.Random.Range(0, m_noseRand.SpriteCount);
            int mouthAmount = UnityEngine.Random.Range(0, m_mouthRand.SpriteCount);

            monsterData.ChinIndex = chinAmount;
            monsterData.MouthIndex = mouthAmount;
            monsterData.NoseIndex = noseAmount;

            m_monsterDataInstance = monsterData;
        }

        public void ApplyMonsterDataInstance()
        {
            // The order is face sprites, then armor and helmet, then weapon, then statuses; all of
            // them read m_monsterDataInstance, which must be non-null here.
            m_chinRand.SpriteNumber = m_monsterDataInstance.ChinIndex;
            m_noseRand.SpriteNumber = m_monsterDataInstance.NoseIndex;
            m_mouthRand.SpriteNumber = m_monsterDataInstance.MouthIndex;

            SetMonsterHelmetArmor();
            SetMonsterWeapons();
            SetMonsterStatusEffects();
        }

        /// <summary>
        /// Temp slots win over the items in Stats, so a non-null WeaponFrontTemp is stored even if
        /// HasWeapon is false. Only one weapon fits in the data: with two held items a coin flip
        /// picks slot 0 or 1, and the other is not recorded. With none, Weapon keeps whatever it
        /// held before.
        /// </summary>
        public void GetMonsterWeapons()
        {
            List<PickupItem> items = new List<PickupItem>();
            if (m_character.Stats.HasWeapon || m_character.Utilities.WeaponFrontTemp != null)
                items.Add(m_character.Utilities.WeaponFrontTemp == null ? m_character.Stats.WeaponItem : m_character.Utilities.WeaponFrontTemp);

            if (m_character.Stats.HasSecondItem || m_character.Utilities.WeaponBackTemp != null)
                items.Add(m_character.Utilities.WeaponBackTemp == null ? m_character.Stats.ItemInSecondHand : m_character.Utilities.WeaponBackTemp);

            if (items.Count == 0)
                return;

            if (items.Count == 1) //Only 1 item so see what it is and set it for Monster
                m_monsterDataInstance.Weapon = GetWeaponStats(items[0]);
            else if (items.Count == 2) //Pick which one to get stats from
                m_monsterDataInstance.Weapon = GetWeaponStats(items[UtilityFunctions.CoinFlip() ? 0 : 1]);
        }

        /// <summary>
        /// Value is filled by the first matching component: Armor or Helmet give their current
        /// armor value, GoldSack its gold, and MagicLampSpecialItem 1 when usable, else 0. Any
        /// other item keeps the default Value. SetMonsterWeapons decodes the same chain in the same
        /// order.
        /// </summary>
        ItemData GetWeaponStats(PickupItem item)
        {
            ItemData weaponData = new ItemData();
            weaponData.ID = item.ItemID;
            weaponData.Name = item.ItemName;

            if (item.TryGetComponent(out Armor armor))
                weaponData.Value = armor.CurrentArmorValue;
            else
			{
                if (item.TryGetComponent(out Helmet helmet))
                    weaponData.Value = helmet.CurrentArmorValue;
                else
				{
                    if (item.TryGetComponent(out GoldSack goldsack))
                        weaponData.Value = goldsack.CurrentGold;
                    else
					{
                        if (item.TryGetComponent(out MagicLampSpecialItem magicLamp))
                            weaponData.Value = magicLamp.Usable == true ? 1 : 0;
                    }
                }
            }

            // A hive anywhere in the item's children puts its bee count into BonusValue;
            // SetMonsterWeapons does not read BonusValue back.
            if (item.GetComponentInChildren<HiveSpecialItem>() != null)
                weaponData.BonusValue = item.GetComponentInChildren<HiveSpecialItem>().BeeCount;

            weaponData.PriceTag = item.HasPriceTag;
            weaponData.Status = new List<int>();
            // Status enums are stored as their int values, and SetMonsterWeapons casts them back,
            // so reordering the Status enum changes what saved data means.
            foreach (LuckyTower.CharacterSystem.Status effect in item.ItemWeapon.CurrentStatus) { weaponData.Status.Add((int)effect); }
            return weaponData;
        }

        /// <summary>
        /// Armor and Helmet are written only when equipped, so on a fresh instance an unequipped
        /// slot stays null, which SetMonsterHelmetArmor treats as nothing to spawn. Unequipped
        /// slots also set the character's current piece to the nude item.
        /// </summary>
        public void GetMonsterHelmetArmor()
        {
            if (m_character.Stats.HasArmor)
            {
                m_monsterDataInstance.Armor = new ItemData();
                //Save Armor ID into data.
                m_monsterDataInstance.Armor.ID = m_character.Stats.ArmorItem.ItemID;
                // The value comes from the live equipped instance, so wear taken since equipping
                // is kept.
                m_monsterDataInstance.Armor.Value = m_character.Stats.CurrentArmorInstance.CurrentArmorValue;
                m_monsterDataInstance.Armor.PriceTag = m_character.Stats.ArmorItem.HasPriceTag;
                m_monsterDataInstance.Armor.Status = new List<int>();
                foreach (LuckyTower.CharacterSystem.Status effect in m_character.Stats.ArmorItem.ItemWeapon.CurrentStatus) { m_monsterDataInstance.Armor.Status.Add((int)effect); }
            }
            else
                m_character.Stats.CurrentArmor = m_character.Stats.NudeArmorItem;

            if (m_character.Stats.HasHelmet)
            {
                m_monsterDataInstance.Helmet = new ItemData();
                //Save Helmet ID into data.
                m_monsterDataInstance.Helmet.ID = m_character.Stats.HelmetItem.ItemID;
                m_monsterDataInstance.Helmet.Value = m_character.Stats.CurrentHelmetInstance.CurrentArmorValue;
                m_monsterDataInstance.Helmet.PriceTag = m_character.Stats.HelmetItem.HasPriceTag;
                m_monsterDataInstance.Helmet.Status = new List<int>();
                foreach (LuckyTower.CharacterSystem.Status effect in m_character.Stats.HelmetItem.ItemWeapon.CurrentStatus) { m_monsterDataInstance.Helmet.Status.Add((int)effect); }
            }
            else
                m_character.Stats.CurrentHelmet = m_character.Stats.NudeHelmetItem;
        }

        /// <summary>
        /// Only Drunk, Gold and Weird are copied. They are appended to the existing list, which is
        /// not cleared first.
        /// </summary>
        public void GetMonsterStatusEffects()
        {
            if (m_character.StatusEffects.CurrentStatus.Contains(Status.Drunk))
                m_monsterDataInstance.StatusEffects.Add(Status.Drunk);
            if (m_character.StatusEffects.CurrentStatus.Contains(Status.Gold))
                m_monsterDataInstance.StatusEffects.Add(Status.Gold);
            if (m_character.StatusEffects.CurrentStatus.Contains(Status.Weird))
                m_monsterDataInstance.StatusEffects.Add(Status.Weird);
        }

        /// <summary>
        /// A null data entry or an ID of 0 means no item. A missing armor switches the animator to
        /// the nude armor, while a missing helmet changes nothing.
        /// </summary>
        void SetMonsterHelmetArmor()
        {
            ItemLibrary library = GameManager.Instance.ItemLibrary;

            if (m_monsterDataInstance.Armor != null && m_monsterDataInstance.Armor.ID != 0) //Only spawn in an item if the ID number is not 0.
            {
                PickupItem newArmorItem = library.GetItem(m_monsterDataInstance.Armor.ID);
                // Unity's bool conversion on the library result is false for null or destroyed
                // objects, so an unknown ID spawns nothing.
                if (newArmorItem)
                {
                    // Equipping a fresh copy leaves the library's prefab untouched.
                    newArmorItem = Instantiate(newArmorItem);
                    m_character.Actions.EquipArmor(newArmorItem.GetComponent<Armor>());
                    m_character.Stats.CurrentArmorInstance.Initialize(); //Reapply value.
                    // The saved value is assigned after Initialize, so it is the value left on the
                    // equipped instance.
                    m_character.Stats.CurrentArmorInstance.CurrentArmorValue = m_monsterDataInstance.Armor.Value;

                    foreach (int effect in m_monsterDataInstance.Armor.Status)
                        newArmorItem.ItemWeapon.AddEffect((Status)effect);
                    if(m_monsterDataInstance.Armor.PriceTag)
                        newArmorItem.AddPriceTag(-1);
                }
            }
            else
                m_character.Components.Animator.SwitchArmorAnimation(m_character.Stats.NudeArmorItem);

            if (m_monsterDataInstance.Helmet != null && m_monsterDataInstance.Helmet.ID != 0)
            {
                PickupItem newHelmetItem = library.GetItem(m_monsterDataInstance.Helmet.ID);
                if(newHelmetItem)
                {
                    newHelmetItem = Instantiate(newHelmetItem);
                    m_character.Actions.EquipHelmet(newHelmetItem.GetComponent<Helmet>());
                    m_character.Stats.CurrentHelmetInstance.Initialize(); //Reapply value.
                    m_character.Stats.CurrentHelmetInstance.CurrentArmorValue = m_monsterDataInstance.Helmet.Value;

                    foreach (int effect in m_monsterDataInstance.Helmet.Status)
                        newHelmetItem.ItemWeapon.AddEffect((Status)effect);
                    if (m_monsterDataInstance.Helmet.PriceTag)
                        newHelmetItem.AddPriceTag(-1);

                    // The helmet's hive gets RandomCount off and BeeCount 0 whatever was saved for
                    // it.
                    if (newHelmetItem.GetComponentInChildren<HiveSpecialItem>() != null) //Special Case for Bee/Hive Helmet
                    {
                        HiveSpecialItem hive = newHelmetItem.GetComponentInChildren<HiveSpecialItem>();
                        hive.RandomCount = false;
                        hive.BeeCount = 0;
                    }
                }
            }
        }

        void SetMonsterWeapons()
        {
            // A null Weapon means none was recorded, so nothing is spawned or picked up.
            if (m_monsterDataInstance.Weapon == null)
                return;

            PickupItem item = GameManager.Instance.ItemLibrary.GetItem(m_monsterDataInstance.Weapon.ID);
            if (item != null)
            {
                item = Instantiate(item);

                // Mirrors GetWeaponStats. For example, a saved Value of 1 on a magic lamp makes it
                // usable, and any other value makes it unusable. A gold sack gets its coins set
                // from Value.
                if (item.TryGetComponent(out Armor armor))
                {
                    armor.Initialize();
                    armor.CurrentArmorValue = m_monsterDataInstance.Weapon.Value;
                }
                else
                {
                    if (item.TryGetComponent(out Helmet helmet))
                    {
                        helmet.Initialize();
                        helmet.CurrentArmorValue = m_monsterDataInstance.Weapon.Value;
                    }
                    else
                    {
                        if (item.TryGetComponent(out GoldSack goldsack))
                        {
                            goldsack.Initialize();
                            goldsack.SetCoins(m_monsterDataInstance.Weapon.Value);
                        }
                        else
						{
                            if (item.TryGetComponent(out MagicLampSpecialItem magicLamp))
                            {
                                magicLamp.InitializeSpecialItem();
                                magicLamp.Usable = m_monsterDataInstance.Weapon.Value == 1;
                            }
                        }
                    }
                }

                // Any SpecialItem in the children is initialized after the per-type setup above.
                if (item.GetComponentInChildren<SpecialItem>() != null)
                    item.GetComponentInChildren<SpecialItem>().InitializeSpecialItem();

                // An ID of 0 still reaches this point if the library returns an item for it; it is
                // picked up and the hands are swapped afterwards.
                m_character.Actions.PickUp(item); 
                if(m_monsterDataInstance.Weapon.ID == 0) //If nothing, swap back to weapon.
                    m_character.Actions.SwapItemsInHand(false);

                // Effects and the price tag are added to the spawned copy after pickup, not to the
                // library item.
                foreach (int effect in m_monsterDataInstance.Weapon.Status)
                    item.ItemWeapon.AddEffect((LuckyTower.CharacterSystem.Status)effect);
                if(m_monsterDataInstance.Weapon.PriceTag)
                    item.AddPriceTag(-1);
            }
        }

        /// <summary>
        /// Reapplies the saved statuses in list order; duplicates in the list are each passed to
        /// AddStatusEffect.
        /// </summary>
        void SetMonsterStatusEffects()
        {
            foreach (Status effect in m_monsterDataInstance.StatusEffects)
                m_character.StatusEffects.AddStatusEffect(effect);
        }

        /// <summary>
        /// Touches only the three face sprites; gear, statuses and m_monsterDataInstance are left
        /// unchanged.
        /// </summary>
        public void SetValues(MonsterData data)
        {
            m_noseRand.SpriteNumber = data.NoseIndex;
            m_chinRand.SpriteNumber = data.ChinIndex;
            m_mouthRand.SpriteNumber = data.MouthIndex;
        }

        /// <summary>
        /// Returns only the face indices. Helmet, Armor and Weapon are null, and StatusEffects is a
        /// new empty list.
        /// </summary>
        public MonsterData GetData()
        {
            return new MonsterData()
            {
                NoseIndex   = m_noseRand.SpriteNumber,
                ChinIndex   = m_chinRand.SpriteNumber,
                MouthIndex  = m_mouthRand.SpriteNumber,
            };
        }
    }

    /// <summary>
    /// With keys taken from member names, renaming a public property changes its serialized key,
    /// and existing data stops mapping onto it.
    /// </summary>
    [MessagePackObject(true)]
    public class MonsterData
    {
        int m_noseIndex;
        int m_chinIndex;
        int m_mouthIndex;

        ItemData m_helmet;
        ItemData m_armor;
        ItemData m_weapon;

        /// <summary>
        /// Initialized so GetMonsterStatusEffects can add to a new instance without a null check.
        /// </summary>
        List<Status> m_statusEffects = new List<Status>();

        public int NoseIndex { get => m_noseIndex; set => m_noseIndex = value; }
        public int ChinIndex { get => m_chinIndex; set => m_chinIndex = value; }
        public int MouthIndex { get => m_mouthIndex; set => m_mouthIndex = value; }
        public ItemData Helmet { get => m_helmet; set => m_helmet = value; }
        public ItemData Armor { get => m_armor; set => m_armor = value; }
        public ItemData Weapon { get => m_weapon; set => m_weapon = value; }
        public List<Status> StatusEffects { get => m_statusEffects; set => m_statusEffects = value; }

        public MonsterData() { }

        //Copy Constructor
        public MonsterData(MonsterData other)
        {
            // A shallow copy: the ItemData objects and the StatusEffects list are shared with the
            // source, so adding a status through one instance shows up in the other.
            m_noseIndex = other.NoseIndex;
            m_chinIndex = other.ChinIndex;
            m_mouthIndex = other.MouthIndex;
            m_armor = other.Armor;
            m_helmet = other.Helmet;
            m_weapon = other.Weapon;
            m_statusEffects = other.StatusEffects;
        }
    }

    //LootObjects
    [System.Serializable]
    public struct LootObjects
    {
        [SerializeField]
        [MinMaxSlider(1, 20)]
        Vector2 m_amountRange;
        [SerializeField]
        List<Utilities.WeightedElement<GameObject>> m_object;

        /// <summary>
        /// Rerolled on every read: a float in the range is rounded, so the end values get
        /// half-width spans. For a range of 1 to 3, values below 1.5 give 1, values up to 2.5 give
        /// 2, and the rest give 3, so 2 comes up about half the time.
        /// </summary>
        public int Amount => Mathf.RoundToInt(UnityEngine.Random.Range(m_amountRange.x, m_amountRange.y));
        public List<Utilities.WeightedElement<GameObject>> Object => m_object;
    }
}
