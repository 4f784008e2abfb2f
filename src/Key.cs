/*
 * Serializable key code paired with an integer direction, printed as KeyCode(Direction).
 */
using UnityEngine;

[System.Serializable]
public struct Key
{
    public KeyCode KeyCode;
    public int Direction;

    public override string ToString()
    {
        return string.Format("{0}({1})", KeyCode, Direction);
    }
}
