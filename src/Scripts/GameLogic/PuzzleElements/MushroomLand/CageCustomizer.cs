/*
 * When the cage is picked up, invokes the DamageEvent of a Damagable beneath it. Nothing happens
 * if VonWanstHeadManager reports InHead.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using UnityEngine;

public class CageCustomizer : MonoBehaviour
{
    void Start()
    {
        GetComponent<PickupItem>().OnPickupEvent += (Character c) => 
        {
            ReleaseContent();
        };
    }

    void ReleaseContent()
    {
        VonWanstHeadManager manager = VonWanstHeadManager.Instance;

        if (manager.InHead)
        {
            return;
        }

        Damagable damagable = GetComponentInChildren<Damagable>();

        damagable.DamageEvent?.Invoke();
    }
}
