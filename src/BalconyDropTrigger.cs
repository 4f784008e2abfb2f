/*
 * When a pickup item enters this trigger, it is recorded in the village data's left or right drop
 * area according to the serialized side. The village data is then saved and the item destroyed. A
 * missing village data file throws before anything is recorded, and a side of None saves without
 * adding anything.
 */
using System.IO;
using LuckyTower;
using UnityEngine;

public class BalconyDropTrigger : MonoBehaviour
{
    [SerializeField] private Position m_position;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.TryGetComponent(out PickupItem p))
        {
            bool check = System.IO.File.Exists(FilePaths.VillageData);
            if (!check)
                throw new System.Exception("Village Data doesn't exist!");
            DebugX.Log(p.ItemName ?? "", DebugX.Team.All, null);
            if (m_position == Position.Left)
            {
                DataManager.Instance.VillageData.DropAreaLeft.Add(LuckyTower.Village.ItemData.GetData(p));
            }
            else if (m_position == Position.Right)
            {
                DataManager.Instance.VillageData.DropAreaRight.Add(LuckyTower.Village.ItemData.GetData(p));
            }
            DataManager.Instance.VillageData.Save();
            Destroy(p.gameObject);
        }
    }

    private enum Position
    {
        None,
        Left,
        Right
    }
}
