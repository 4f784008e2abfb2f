/*
 * Plain mutable record of a remaining time, a duration, a Unity coroutine handle and a flag.
 */
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.CharacterSystem
{
    public class ActiveStatus
    {
        public float remainingTime;
        public float duration;
        public Coroutine coroutine;
        public bool flag;
        /// <summary>
        /// Only clears the flag; the timing fields and coroutine handle are left unchanged.
        /// </summary>
        public void ResetFlag() => flag = false;
    }
}
