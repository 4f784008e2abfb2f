// The state line that play prints after each command: frame, scene, player position, health, what the player
// holds (weapon hand, second hand) and the current room. "-" where there is no player (menus, films). Where an
// EventSystem has a button selected: the menu, as the open panel and that button (a toggle on/off, a slider's value).
using System.Globalization;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace LuckyTower.Play
{
    public static class State
    {
        public static string Line()
        {
            string scene = SceneManager.GetActiveScene().name;
            // FindObjectOfType rather than GameManager.Instance: that one logs a warning where there is none.
            GameManager game = Object.FindObjectOfType<GameManager>();
            Player player = game != null && game.Player != null ? game.Player : Player.CurrentPlayer;
            string position = "-", health = "-", holds = "-", room = "-";
            if (player != null)
            {
                Vector3 p = player.transform.position;
                position = "(" + p.x.ToString("0.00", CultureInfo.InvariantCulture) + ", " + p.y.ToString("0.00", CultureInfo.InvariantCulture) + ")";
                if (player.Stats != null)
                {
                    health = player.Stats.Health + "/" + player.Stats.MaximumHealth;
                    holds = ItemName(player.Stats.HasWeapon ? player.Stats.CurrentWeapon : null) + ", " + ItemName(player.Stats.ItemInSecondHand);
                }
            }
            if (game != null && game.CurrentRoom != null) room = game.CurrentRoom.name;
            string line = "[frame " + Time.frameCount + "] scene " + scene + " | player " + position + " | health " + health
                + " | holds " + holds + " | room " + room;
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            CanvasGroup panel = selected != null ? selected.GetComponentInParent<CanvasGroup>() : null;
            if (panel != null && panel.alpha == 0f) selected = null;   // the pause menu while hidden (its resume button selected)
            if (selected == null) return line;
            // A toggle says whether it is on, a slider its value.
            string value = selected.TryGetComponent(out UnityEngine.UI.Toggle toggle) ? (toggle.isOn ? " on" : " off")
                : selected.TryGetComponent(out UnityEngine.UI.Slider slider) ? " " + slider.value.ToString(CultureInfo.InvariantCulture) : "";
            return line + " | menu " + selected.transform.parent.name + "/" + selected.name + value;
        }

        static string ItemName(Component item)
        {
            return item != null ? item.name.Replace("(Clone)", "") : "-";
        }
    }
}
