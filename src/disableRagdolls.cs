/*
 * Holds two name strings and has no behaviour.
 */
using UnityEngine;

public class disableRagdolls : MonoBehaviour
{
    readonly string c_doorToDoom = "doorToDoom";
    readonly string c_Monster = "Monster";
}
