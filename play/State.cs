// The state line that play prints after each command: frame, scene, player position, health, what the player
// holds (weapon hand, second hand) and the current room. "-" where there is no player (menus, films). Where an
// EventSystem has a button selected: the menu, as the open panel and that button (a toggle on/off, a slider's value).
// Last, while the player's interaction window is open and showing: the state it was opened with (the talk prompt, the
// options it waits for). Said() gives the lines that the characters begin to say, as their text boxes show them.
using System.Collections.Generic;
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
            // Falls back to Player.CurrentPlayer when there is no GameManager or its Player is
            // still unset.
            Player player = game != null && game.Player != null ? game.Player : Player.CurrentPlayer;
            string position = "-", health = "-", holds = "-", room = "-";
            if (player != null)
            {
                Vector3 p = player.transform.position;
                // Two decimals in the invariant culture: x 3.456 and y -1 print (3.46, -1.00) on
                // any machine, never with comma decimals.
                position = "(" + p.x.ToString("0.00", CultureInfo.InvariantCulture) + ", " + p.y.ToString("0.00", CultureInfo.InvariantCulture) + ")";
                if (player.Stats != null)
                {
                    health = player.Stats.Health + "/" + player.Stats.MaximumHealth;
                    // The weapon hand shows - while HasWeapon is false, whatever CurrentWeapon
                    // holds.
                    holds = ItemName(player.Stats.HasWeapon ? player.Stats.CurrentWeapon : null) + ", " + ItemName(player.Stats.ItemInSecondHand);
                }
            }
            // The room comes from the GameManager alone, so it can show even where the player part
            // is -.
            if (game != null && game.CurrentRoom != null) room = game.CurrentRoom.name;
            string line = "[frame " + Time.frameCount + "] scene " + scene + " | player " + position + " | health " + health
                + " | holds " + holds + " | room " + room;
            InteractionWindow window = player != null && player.Components != null ? player.Components.InteractionWindow : null;
            // Being open is not enough: a hidden window adds nothing, and the talk part always
            // goes last, after any menu part.
            string talk = window != null && window.IsOpen && window.IsVisible ? " | talk " + window.State : "";
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            // GetComponentInParent checks the selected object itself before its parents, so the
            // nearest CanvasGroup decides; only an alpha of exactly 0 counts as hidden.
            CanvasGroup panel = selected != null ? selected.GetComponentInParent<CanvasGroup>() : null;
            if (panel != null && panel.alpha == 0f) selected = null;   // the pause menu while hidden (its resume button selected)
            if (selected == null) return line + talk;
            // A toggle says whether it is on, a slider its value.
            string value = selected.TryGetComponent(out UnityEngine.UI.Toggle toggle) ? (toggle.isOn ? " on" : " off")
                : selected.TryGetComponent(out UnityEngine.UI.Slider slider) ? " " + slider.value.ToString(CultureInfo.InvariantCulture) : "";
            // The panel named is the selected object's direct parent, not the CanvasGroup: a
            // slider Volume under Audio at 0.75 adds " | menu Audio/Volume 0.75".
            return line + " | menu " + selected.transform.parent.name + "/" + selected.name + value + talk;
        }

        /// <summary>
        /// The last text reported per voice, so text that stays on screen is reported once rather
        /// than after every command.
        /// </summary>
        static readonly Dictionary<CharacterAudioComponents, string> s_shown = new Dictionary<CharacterAudioComponents, string>();

        /// <summary>The lines that characters began to say since the last call, each once as "speaker: text": the text that a
        /// character's text box shows, new or changed since it was last seen.</summary>
        public static List<string> Said()
        {
            var said = new List<string>();
            foreach (CharacterAudioComponents voice in Object.FindObjectsOfType<CharacterAudioComponents>())
            {
                TMPro.TMP_Text box = voice.TextBox;
                // A missing or inactive box counts as no text; its entry is then removed, so the
                // same line shown again later is reported again.
                string text = box != null && box.gameObject.activeInHierarchy ? box.text : null;
                s_shown.TryGetValue(voice, out string shown);
                // Also catches a voice with no entry whose box shows nothing, since both values
                // are null.
                if (text == shown) continue;
                if (string.IsNullOrEmpty(text)) { s_shown.Remove(voice); continue; }
                s_shown[voice] = text;
                // The character that speaks (its speech bubble is its child), or the villager or thing that the voice is on.
                Character speaker = voice.GetComponentInParent<Character>();
                // Name order: the Character above the voice, else the voice's parent, else the
                // voice itself; every (Clone) is dropped, so Guard(Clone) saying Halt gives
                // "Guard: Halt".
                said.Add((speaker != null ? speaker.name : voice.transform.parent != null ? voice.transform.parent.name : voice.name).Replace("(Clone)", "") + ": " + text);
            }
            return said;
        }

        static string ItemName(Component item)
        {
            // A missing item prints -, the same mark as no player.
            return item != null ? item.name.Replace("(Clone)", "") : "-";
        }
    }
}
