/*
 * Turns a line typed into a TextMeshPro input field into a call on one of the listed cheat
 * commands. Submit is hooked to the field's submit event and passes the line to Execute, which
 * splits it, looks up the first word with FindCommand and hands the rest to that command's
 * Process. Each result goes to the optional output text and to the debug log, and the field is
 * emptied for the next line.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace LuckyTower
{
    /// <summary>
    /// The cheat console (UIManager.ToggleCheatConsole opens and closes it). A submitted line is split into words:
    /// the first names a CheatCommand of the list, the others are handed to its Process.
    /// </summary>
    public class CheatConsoleBehaviour : MonoBehaviour
    {
        #region Serialized Fields
        [SerializeField]
        private TMP_InputField m_inputField;
        [SerializeField, Tooltip("Shows the answer to the last command; optional")]
        private TMP_Text m_outputText;
        [SerializeField]
        private List<CheatCommand> m_commands = new List<CheatCommand>();
        #endregion

        #region Private Fields
        private bool m_open;
        #endregion

        #region Properties
        public bool Open { get => m_open; set => m_open = value; }
        public TMP_InputField InputField { get => m_inputField; set => m_inputField = value; }
        public List<CheatCommand> Commands => m_commands;
        #endregion

        #region Unity Functions
        private void Awake()
        {
            // Subscribed here and removed in OnDestroy, so a destroyed console leaves no listener
            // on the field.
            if (m_inputField != null)
                m_inputField.onSubmit.AddListener(Submit);
        }

        private void OnDestroy()
        {
            if (m_inputField != null)
                m_inputField.onSubmit.RemoveListener(Submit);
        }
        #endregion

        #region Commands
        /// <summary>Runs the typed line, clears the field and keeps it focused for the next line.</summary>
        public void Submit(string line)
        {
            bool success = Execute(line);

            if (m_inputField != null)
            {
                m_inputField.text = string.Empty;
                // Refocuses only while the console counts as open, so a closed console does not
                // take the input focus back.
                if (m_open)
                    m_inputField.ActivateInputField();
            }

            if (!success)
                DebugX.LogWarning("Cheat console: could not run \"" + line + "\"");
        }

        /// <summary>Finds the command named by the first word and processes the other words. False if none matched or it failed.</summary>
        public bool Execute(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return false;

            // Runs of spaces and tabs count as one gap: " give  gold 50 " gives the name "give"
            // and the arguments {"gold", "50"}. words always has at least one entry, since blank
            // lines returned above.
            string[] words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string commandName = words[0];
            string[] args = new string[words.Length - 1];
            Array.Copy(words, 1, args, 0, args.Length);

            CheatCommand command = FindCommand(commandName);
            if (command == null)
            {
                SetOutput("Unknown command: " + commandName);
                return false;
            }

            bool result = command.Process(args);
            SetOutput((result ? "Done: " : "Failed: ") + line);
            return result;
        }

        public CheatCommand FindCommand(string commandName)
        {
            foreach (CheatCommand command in m_commands)
            {
                // Case is ignored and null entries are skipped; if two commands share a name, the
                // earlier one in the list always wins.
                if (command != null && string.Equals(command.Name, commandName, StringComparison.OrdinalIgnoreCase))
                    return command;
            }
            return null;
        }

        private void SetOutput(string text)
        {
            if (m_outputText != null)
                m_outputText.text = text;
            DebugX.Log("Cheat console: " + text);
        }
        #endregion
    }
}
