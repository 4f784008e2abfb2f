/*
 * Converts an item lying in the scene into a serializable record and back again. GetData reads the
 * item's ID, name, price tag, weapon statuses and transform. It also reads one type-specific
 * number from the first helmet, armor, gold sack, coin, magic lamp or shield component it finds,
 * plus a bee count when a hive is present. SpawnItem looks the prefab up by Name in the game's
 * item library, instantiates it, reapplies the statuses and calls Init. It then writes the saved
 * numbers back through the same ordered type checks, which is what sends Value back into the kind
 * of component it came from.
 */
using MessagePack;
using System.Collections.Generic;
using UnityEngine;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;

namespace LuckyTower.Village
{
    /// <summary>
    /// The true argument makes MessagePack key each public property by its name, so renaming a
    /// property changes the stored key and old saves would no longer fill it.
    /// </summary>
    [MessagePackObject(true)]
    public class ItemData
    {
        private int m_id;
        private string m_name;
        /// <summary>
        /// One number whose meaning depends on the item type: armor value, gold amount, coin value,
        /// shield value, or 1 or 0 for whether a magic lamp is usable.
        /// </summary>
        private int m_value;
        /// <summary>
        /// Kept apart from Value because the hive check runs outside the type chain, so one item
        /// can carry both numbers.
        /// </summary>
        private int m_bonusValue;

        /// <summary>
        /// Status effects stored as their integer enum values, converted back with a cast on spawn.
        /// </summary>
        List<int> m_status = new List<int>();

        private bool m_priceTag;
        /// <summary>
        /// Position and Rotation are world space, while Scale is captured from localScale.
        /// </summary>
        private Vector3 m_position;
        private Quaternion m_rotation;
        private Vector3 m_scale;

        public int ID { get { return m_id; } set { m_id = value; } }
        public string Name { get { return m_name; } set { m_name = value; } }
        public int Value { get { return m_value; } set { m_value = value; } }
        public int BonusValue { get { return m_bonusValue; } set { m_bonusValue = value; } }
        public List<int> Status { get { return m_status; } set { m_status = value; } }
        public bool PriceTag { get { return m_priceTag; } set { m_priceTag = value; } }
        public Vector3 Position { get { return m_position; } set { m_position = value; } }
        public Quaternion Rotation { get { return m_rotation; } set { m_rotation = value; } }
        public Vector3 Scale { get { return m_scale; } set { m_scale = value; } }

        public static ItemData GetData(PickupItem item)
        {
            var itemData = new ItemData();
            itemData.ID = item.ItemID;
            itemData.Name = item.ItemName;
            itemData.PriceTag = item.HasPriceTag;
            // A fresh list, so statuses are never appended to a list left over from a constructor
            // or an earlier call.
            itemData.Status = new List<int>();
            // Only the first matching branch sets Value, so an item with both a Helmet and an
            // Armor component stores the helmet's armor value.
            if (item.TryGetComponent<Helmet>(out var helmet))
            {
                itemData.Value = helmet.CurrentArmorValue;
            }
            else if (item.TryGetComponent<Armor>(out var armor))
            {
                itemData.Value = armor.CurrentArmorValue;
            }
            else if (item.TryGetComponent<GoldSack>(out var sack))
            {
                itemData.Value = sack.CurrentGold;
            }
            else if (item.GetComponentInChildren<CoinSpecialItem>() != null)
            {
                itemData.Value = item.GetComponentInChildren<CoinSpecialItem>().CurrentValue;
            }
            else if (item.TryGetComponent<MagicLampSpecialItem>(out var lamp))
            {
                // A usable lamp is stored as 1 and an unusable one as 0.
                itemData.Value = lamp.Usable ? 1 : 0;
            }
            else if (UtilityFunctions.TryGetComponentInChildren(item.gameObject, out ShieldSpecialItem shieldSpecial))
            {
                itemData.Value = shieldSpecial.Value;
            }
            if (item.GetComponentInChildren<HiveSpecialItem>() != null)
            {
                itemData.BonusValue = item.GetComponentInChildren<HiveSpecialItem>().BeeCount;
            }

            // Caches the Weapon component on the item as well as reading its current statuses from
            // it.
            item.ItemWeapon = item.GetComponent<Weapon>();
            foreach (Status status in item.ItemWeapon.CurrentStatus)
            {
                itemData.Status.Add((int)status);
            }

            itemData.Position = item.transform.position;
            itemData.Rotation = item.transform.rotation;
            itemData.Scale = item.transform.localScale;
            return itemData;
        }

        public static PickupItem SpawnItem(ItemData item, Transform posRot = null, GameObject parent = null)
        {
            // An unknown name yields null without instantiating anything, so callers must handle a
            // null result.
            if (GameManager.Instance.ItemLibrary.GetItem(item.Name) == null)
            {
                return null;
            }
            PickupItem newItem;
            // Without posRot, the saved world position, rotation and local scale are restored;
            // with posRot, its position and rotation are used and the prefab's own scale is kept.
            if (posRot == null)
            {
                newItem = Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem(item.Name), item.Position, item.Rotation, parent.transform);
                newItem.transform.localScale = item.Scale;
            }
            else
            {
                newItem = Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem(item.Name), posRot.transform.position, posRot.transform.rotation, parent.transform);
            }
            // Statuses are reapplied before Init, each cast back from int, with 0 passed as
            // AddEffect's second argument.
            foreach(var status in item.Status)
            {
                newItem.ItemWeapon.AddEffect((Status)status, 0);
            }
            newItem.Init();
            if (item.PriceTag)
            {
                newItem.AddPriceTag(-1);
            }

            // Same order of checks as GetData, so a saved Value returns to the same kind of
            // component that produced it.
            if (newItem.TryGetComponent<Helmet>(out var helmet))
            {
                helmet.CurrentArmorValue = item.Value;
            }
            else if (newItem.TryGetComponent<Armor>(out var armor))
            {
                armor.CurrentArmorValue = item.Value;
            }
            else if (newItem.TryGetComponent<GoldSack>(out var sack))
            {
                // The sack's special item and the sack itself are initialized before SetCoins
                // writes the saved amount.
                sack.GetComponentInChildren<GoldSackSpecialItem>().InitializeSpecialItem();
                sack.Initialize();
                sack.SetCoins(item.Value);
            }
            else if (newItem.GetComponentInChildren<CoinSpecialItem>() != null)
            {
                CoinSpecialItem coinSpecial = newItem.GetComponentInChildren<CoinSpecialItem>();
                coinSpecial.InitializeSpecialItem();
                coinSpecial.CurrentValue = item.Value;
                coinSpecial.OnGround = true;
            }
            else if (newItem.TryGetComponent<MagicLampSpecialItem>(out var lamp))
            {
                lamp.InitializeSpecialItem();
                // Only exactly 1 makes the lamp usable; a saved 0, or any other number such as 2,
                // leaves it unusable.
                lamp.Usable = item.Value == 1;
            }
            else if (UtilityFunctions.TryGetComponentInChildren(newItem.gameObject, out ShieldSpecialItem shieldSpecial))
            {
                shieldSpecial.InitializeSpecialItem();
                shieldSpecial.Value = item.Value;
            }
            if (newItem.GetComponentInChildren<HiveSpecialItem>() != null)
            {
                HiveSpecialItem hive = newItem.GetComponentInChildren<HiveSpecialItem>();
                hive.InitializeSpecialItem();
                // RandomCount is switched off before BeeCount receives the saved BonusValue.
                hive.RandomCount = false;
                hive.BeeCount = item.BonusValue;
            }
            return newItem;
        }
    }
}
