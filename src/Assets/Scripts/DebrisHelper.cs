/*
 * Empty MonoBehaviour with no fields or methods, so attaching it adds no behaviour.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

public class DebrisHelper : MonoBehaviour
{

}
