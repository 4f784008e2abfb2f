// The state line that play prints after each command.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LuckyTower.Play
{
    public static class State
    {
        public static string Line()
        {
            return "[frame " + Time.frameCount + "] scene " + SceneManager.GetActiveScene().name;
        }
    }
}
