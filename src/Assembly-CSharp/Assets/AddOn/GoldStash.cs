/*
 * Keeps a count of coins in a stash. Coins and gold sacks dropped into its trigger are absorbed,
 * and coins are given back one at a time, either as a spawned coin the player picks up or as a
 * coin fed into a gold sack the player carries. When m_bank is set, every change to the count is
 * mirrored into the village CoinsBank. Each change ends in UpdateRenderer, which redraws the pile
 * sprite, refreshes the bank text and raises OnStashUpdate, so listeners always receive the count
 * after the change.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using System;
using TMPro;
using UnityEngine;

public class GoldStash : MonoBehaviour, ISpecialPickup, ISpecialEquip
{
    [SerializeField] private SpriteRenderer m_coinRenderer;
    [SerializeField] private PickupItem m_coin;
    [SerializeField] private Sprite[] m_allCoinSprites;

    [SerializeField] private TMP_Text m_dummyText;

    [SerializeField] private bool m_allowDrop;
    [SerializeField] private bool m_allowPickup = true;
    [SerializeField] private bool m_bank;

    private int m_count;

    public bool AllowDrop
    {
        get { return m_allowDrop; }
        set { m_allowDrop = value; }
    }

    private const string m_coinTag = "Coin";

    public Action<int> OnStashUpdate;

    public bool AllowPickup
    {
        get { return m_allowPickup; }
        set { m_allowPickup = value; }
    }

    public int Count
    {
        get { return m_count; }
        // Setting Count directly redraws and notifies but leaves CoinsBank untouched, unlike the
        // drop and pickup paths.
        set 
        {
            m_count = value;
            UpdateRenderer();
        }
    }

    public bool AllowPriorityEquip => false;

    /// <summary>
    /// Runs only while drops are allowed. A Coin-tagged object counts as one coin and is destroyed,
    /// while a gold sack keeps existing but is emptied into the stash.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!m_allowDrop)
            return;
        
        if (collision.CompareTag(m_coinTag))
        {
            Destroy(collision.gameObject);
            m_count++;
            
            if(m_bank)
                DataManager.Instance.VillageData.CoinsBank++;
            
            UpdateRenderer();
        }
        else if(collision.TryGetComponent(out GoldSack gS))
        {
            // The sack's gold is read before it is zeroed, so a sack holding 5 adds 5 to the
            // stash, and also to the bank when banking.
            int count = gS.CurrentGold;
            gS.SetCoins(0);
            m_count += count;
            
            if(m_bank)
                DataManager.Instance.VillageData.CoinsBank += count;
            
            UpdateRenderer();
        }
    }

    public void UpdateRenderer()
    {
        // The sprite index is the count minus one, capped at the last sprite. With 5 sprites, 3
        // coins shows sprite 2, 8 coins shows sprite 4, and 0 or fewer shows nothing.
        if (m_count > 0 && m_count <= m_allCoinSprites.Length)
        { 
            m_coinRenderer.sprite = m_allCoinSprites[m_count - 1];
        }
        else if(m_count > m_allCoinSprites.Length)
        {
            m_coinRenderer.sprite = m_allCoinSprites[m_allCoinSprites.Length - 1];
        }
        else
        {
            m_coinRenderer.sprite = null;
        }

        if (m_bank)
        {
            m_dummyText.text = DataManager.Instance.VillageData.CoinsBank.ToString();
        }

        OnStashUpdate?.Invoke(m_count);
    }

    public bool Pickup()
    {
        if(m_count <= 0 || !m_allowPickup)
            return false;

        // The coin is spawned 3 units left of the stash inside the current room and handed
        // straight to the player's pick-up action.
        var coin = Instantiate(m_coin, transform.position + Vector3.left * 3f, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
        GameManager.Instance.Player.Actions.PickUp(coin);
        m_count--;
        
        if (m_bank)
            DataManager.Instance.VillageData.CoinsBank--;
        
        UpdateRenderer();
        return true;
    }

    public bool Equip(Character c) 
    {
        if (c.Stats.CharacterType != CharacterTypes.Player)
            return false;

        if (m_count <= 0 || !m_allowPickup)
            return false;

        Player player = GameManager.Instance.Player;

        // Acts only when the player has a gold sack in the hand slot or the second hand. The first
        // sack with room is chosen, checking the weapon slot, then the hand sack, then the
        // second-hand sack.
        if (player.Stats.CurrentGoldSack != null || player.Stats.ItemInSecondHand?.GetComponent<GoldSack>() != null)
        {
            var sack = (GoldSack)null;

            // Check if the weapon slot is a gold sack and needs a coin
            if(player.Stats.CurrentWeapon.TryGetComponent(out GoldSack weaponSack) && weaponSack.CurrentGold < weaponSack.MaxGold)
            {
                sack = weaponSack;
            }
            // Check if current GoldSack in hand slot is not full
            else if (player.Stats.CurrentGoldSack != null && player.Stats.CurrentGoldSack.CurrentGold < player.Stats.CurrentGoldSack.MaxGold)
            {
                sack = player.Stats.CurrentGoldSack;
            }
            // Check is the Item in second hand is a gold sack and needs a gold coin
            else if (player.Stats.ItemInSecondHand != null && player.Stats.ItemInSecondHand.TryGetComponent(out GoldSack secondSack) && secondSack.CurrentGold < secondSack.MaxGold)
            {
                sack = secondSack;
            }
            else
            {
                return false;
            }

            // Outside the coin-use animation phase, a hidden spawned coin goes through the
            // player's gold-coin pickup and the sack is marked not lootable. During that phase the
            // coin is added to the sack directly.
            if (!player.Components.Animator.GetAnimationBool("UseCoinPhase"))
            {
                var gC = Instantiate(m_coin, transform.position + Vector3.left * 3f, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                gC.gameObject.SetActive(false);
                player.Actions.PickupGoldCoin(sack, gC.gameObject, false);

                sack.GetComponentInChildren<GoldSackSpecialItem>().Lootable = false;

                m_count--;
                if (m_bank)
                    DataManager.Instance.VillageData.CoinsBank--;
            }
            else
            {
                // A direct add needs at least two free places. With MaxGold 10, a sack at 8 takes
                // the coin, but at 9 the call fails and the stash keeps the coin.
                if (sack.CurrentGold < sack.MaxGold - 1)
                {
                    sack.AddCoin(1);
                    m_count--;
                    if (m_bank)
                        DataManager.Instance.VillageData.CoinsBank--;
                }
                else
                    return false;
            }

            UpdateRenderer();
            return true;
        }      

        return false;
    }
}
