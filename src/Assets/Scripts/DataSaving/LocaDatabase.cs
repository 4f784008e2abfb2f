/*
 * Loads localized dialogue and UI text from a MessagePack binary file, selects the dictionary for
 * the active text language, and picks randomly weighted dialogue lines by building keys in a fixed
 * pattern. SetLanguage reads all languages from disk and must run before any lookup, because
 * SetTextLanguage only points m_keyValuePairs at one of the dictionaries already held in LocaData.
 * The lookup methods build lowercase keys of the form root_index_line and walk the index upward
 * until the first gap. They weight each candidate by its Chance and write the new chances back
 * into that shared dictionary, so a line just picked becomes less likely next time. LocalizedTexts
 * holds one string per language and returns the one that matches the global text setting.
 */
using System.Collections;
using System.Collections.Generic;
using LuckyTower.Utilities;
using MessagePack;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace LuckyTower
{
    /// <summary>
    /// Holds one key-to-line dictionary per language, plus a redirect map and a UI dictionary.
    /// MessagePackObject(true) stores members by name, so renaming a public property changes which
    /// stored value it reads back. Adding a locale needs a property here, a case in
    /// CreateDictionaries and a case in LocalizedTexts.GetText.
    /// </summary>
    [System.Serializable]
    [MessagePackObject(true)]
    public struct LocaDictionaries
    {
        private Dictionary<string, LocaDatabase.TextElement> m_enValuePairs;
        private Dictionary<string, LocaDatabase.TextElement> m_deValuePairs;
        private Dictionary<string, LocaDatabase.TextElement> m_frValuePairs;
        private Dictionary<string, LocaDatabase.TextElement> m_esValuePairs;
        private Dictionary<string, LocaDatabase.TextElement> m_ptValuePairs;
        private Dictionary<string, LocaDatabase.TextElement> m_zhValuePairs;
        private Dictionary<string, LocaDatabase.TextElement> m_ruValuePairs;
        private Dictionary<string, LocaDatabase.TextElement> m_itValuePairs;
        /// <summary>
        /// Maps one dialogue key to another; RedirectKeys follows these entries until it reaches a
        /// key that has none.
        /// </summary>
        private Dictionary<string, string> m_redirectPairs;
        private Dictionary<string, GlobalSettings.LocalizedTexts> m_uiDictionary;

        public Dictionary<string, LocaDatabase.TextElement> EnValuePairs
        {
            get => m_enValuePairs;
            set => m_enValuePairs = value;
        }

        public Dictionary<string, LocaDatabase.TextElement> DeValuePairs
        {
            get => m_deValuePairs;
            set => m_deValuePairs = value;
        }

        public Dictionary<string, LocaDatabase.TextElement> FrValuePairs
        {
            get => m_frValuePairs;
            set => m_frValuePairs = value;
        }

        public Dictionary<string, LocaDatabase.TextElement> EsValuePairs
        {
            get => m_esValuePairs;
            set => m_esValuePairs = value;
        }

        public Dictionary<string, LocaDatabase.TextElement> PtValuePairs
        {
            get => m_ptValuePairs;
            set => m_ptValuePairs = value;
        }

        public Dictionary<string, LocaDatabase.TextElement> ZhValuePairs
        {
            get => m_zhValuePairs;
            set => m_zhValuePairs = value;
        }

        public Dictionary<string, LocaDatabase.TextElement> RuValuePairs
        {
            get => m_ruValuePairs;
            set => m_ruValuePairs = value;
        }

        public Dictionary<string, LocaDatabase.TextElement> ItValuePairs
        {
            get => m_itValuePairs;
            set => m_itValuePairs = value;
        }
        public Dictionary<string, string> RedirectPairs
        {
            get => m_redirectPairs;
            set => m_redirectPairs = value;
        }

        public Dictionary<string, GlobalSettings.LocalizedTexts> UiDictionary
        {
            get => m_uiDictionary;
            set => m_uiDictionary = value;
        }
    }

    [CreateAssetMenu(fileName = "LocaDatabase", menuName = "Lucky Tower/LocaDatabase", order = 0)]
    public class LocaDatabase : ScriptableObject
    {
        /// <summary>
        /// GetFallbackAudio picks one of these at random, so the array needs at least one clip:
        /// Random.Range(0, 0) returns 0, and indexing an empty array throws.
        /// </summary>
        [SerializeField]private AudioClip[] m_fallBackAudios;
        
        [SerializeField]
        private KeyEvents m_keyEventAsset;
        
        private float m_typeMultiplier = 2f;
        private float m_itemMultiplier = 3f;
        /// <summary>
        /// Letters for the variant suffixes of chanced lines: index 0 gives "_a", index 1 gives
        /// "_b", and so on.
        /// </summary>
        private const string m_alphabet = "abcdefghijklmnopqrstuvwxyz";
        /// <summary>
        /// Inserted into keys for lines that are not tied to a specific object, for example
        /// "wanst_idle_generic".
        /// </summary>
        static readonly string m_genericString = "generic";
        private LocaDictionaries m_locaData;
        
        /// <summary>
        /// None has no dictionary of its own; CreateDictionaries and LocalizedTexts.GetText both
        /// fall back to EN for it.
        /// </summary>
        [System.Serializable]public enum Locale { None, EN, DE, FR, ES, PT, ZH, RU, IT}

        /// <summary>
        /// The names of Characters, ObjectType and ActionType members are formatted into lookup
        /// keys through ToString and then lowercased. Renaming a member therefore changes the keys
        /// it can match in the loaded data.
        /// </summary>
        [System.Serializable]
        public enum Characters { None, Wanst, Monster, Hubert, Monkey, Alva, Sobu, Evelius, Excito, Traumato, Grosso, EvilWanst, Ginger, Matty, Janina, Frida, Bojjo, Snorkel, Luggi, Hugo, Armin, Rasmus }
        
        [System.Serializable]
        public enum ObjectType
        {
            None,
            Companion,
            Weapon,
            Item,
            Armor,
            Helmet,
            Ingredient,
            Chest,
            Enemy,
            Potion,
            EnemyCorpse,
        }
        
        [System.Serializable]
        public enum ActionType
        {
            None,
            TopOfTower,
            Idle,
            DeadIdle,
            Busy,
            Encounter,
            Pickup,
            Equip,
            Attack,
            Drop,
            Jump,
            Hit,
            GetHit,
            Death,
            Slide,
            Drink,
            Kill,
            Survived,
            EnterDoor,
            ExitDoor,
            Decoration,
            TurnAway,
            WalkAway,
            TransformBack,
            Money,
            SackFull,
            NoSack,
            Loot,
            DiedOffScreen,
            DiedOnScreen,
            Interrupted,
            Eat,
            IdlePoison,
        }

        /// <summary>
        /// The MessagePack Key numbers 0 to 7 fix each member's position in the binary file, so
        /// changing or reusing a number misreads existing data. Chance works as a selection weight:
        /// a lookup sets it to 0 on the picked line and adds 1 to every candidate that lost. Only
        /// Key, Player and Text carry SerializeField, so Unity keeps just those in assets; the
        /// other fields come from the MessagePack data or from this constructor.
        /// </summary>
        [System.Serializable]
        [MessagePackObject]
        public struct TextElement
        {
            /// <summary>
            /// The wanst argument fills Player. Chance defaults to 5, the same weight as an
            /// untouched generic line.
            /// </summary>
            public TextElement(string key, string text, bool wanst, bool hasEvent, int chance = 5, string fileName = "", string groupName = "", string overrideKey = "")
            {
                m_player = wanst;
                m_hasEvent = hasEvent;
                m_key = key;
                m_text = text;
                m_chance = chance;
                m_fileName = fileName;
                m_groupName = groupName;
                m_overrideKey = overrideKey;
            }

            [SerializeField] private string m_key;

            [Key(0)] public string Key
            {
                get => m_key;
                set => m_key = value;
            }

            [SerializeField] private bool m_player;

            [SerializeField][TextArea] private string m_text;
            
            [Key(1)] public string Text
            {
                get => m_text;
                set => m_text = value;
            }

            [Key(2)] public bool Player
            {
                get => m_player;
                set => m_player = value;
            }

            private string m_fileName;

            private bool m_hasEvent;

            [Key(3)] public bool HasEvent
            {
                get => m_hasEvent;
                set => m_hasEvent = value;
            }

            private int m_chance;

            [Key(4)] public int Chance
            {
                get => m_chance;
                set => m_chance = value;
            }

            [Key(5)] public string FileName
            {
                get => m_fileName;
                set => m_fileName = value;
            }
            
            string m_groupName;
            
            [Key(6)]
            public string GroupName
            {
                get => m_groupName;
                set => m_groupName = value;
            }
            
            /// <summary>
            /// When set, CheckKeysInAddressables uses this value in place of Key to build the audio
            /// address.
            /// </summary>
            private string m_overrideKey;
            
            [Key(7)]
            public string OverrideKey
            {
                get => m_overrideKey;
                set => m_overrideKey = value;
            }
        }

        private Locale m_audioLanguage = Locale.EN;
        public Locale AudioLanguage
        {
            get => m_audioLanguage;
            private set => m_audioLanguage = value;
        }
        
        /// <summary>
        /// This setter assigns only the field and leaves the active dictionary unchanged;
        /// SetTextLanguage also switches m_keyValuePairs.
        /// </summary>
        private Locale m_textLanguage = Locale.EN;
        public Locale TextLanguage
        { 
            get => m_textLanguage;
            set => m_textLanguage = value;
        }
        
        private bool m_subtitles = true;
        public bool Subtitles
        {
            get => m_subtitles;
            set => m_subtitles = value;
        }

        private List<TextElement> m_elements = new List<TextElement>();
        
        public LocaDictionaries LocaData
        {
            get => m_locaData;
            set=> m_locaData = value;
        }

        /// <summary>
        /// These start as empty case-insensitive dictionaries. CreateDictionaries replaces
        /// m_keyValuePairs and m_keyRedirector with the loaded ones, and the lookups in this class
        /// lowercase their keys themselves instead of relying on this comparer.
        /// </summary>
        private Dictionary<string, TextElement> m_keyValuePairs = new Dictionary<string, TextElement>(System.StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, UnityEvent> m_keyEvents = new Dictionary<string, UnityEvent>(System.StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> m_keyRedirector = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, UnityEvent> KeyEvents
        {
            get => m_keyEvents;
            private set => m_keyEvents = value;
        }

        private Dictionary<string, string[]> m_uiDictionary = new Dictionary<string, string[]>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the active language's dictionary itself, not a copy, so a caller's edits change
        /// the loaded data.
        /// </summary>
        public Dictionary<string, TextElement> KeyValuePairs => m_keyValuePairs;

        /// <summary>
        /// Reads the file again on every call, which discards all Chance changes made so far. Audio
        /// is set first, then text. The order matters because CreateDictionaries reads LocaData,
        /// which must already be assigned.
        /// </summary>
        public void SetLanguage(Locale audio = Locale.EN, Locale text = Locale.EN)
        {
            LocaDictionaries dictionaries = FileReadWrite.ReadBinaryFile<LocaDictionaries>(FilePaths.LocaDatabaseBuild);
            LocaData = dictionaries;

            SetAudioLanguage(audio);
            SetTextLanguage(text);
        }

        public void SetAudioLanguage(Locale locale = Locale.EN)
        {
            m_audioLanguage = locale;
        }
        
        /// <summary>
        /// Swaps only references. If this runs before SetLanguage, LocaData is still the default
        /// struct with null dictionaries, and m_keyValuePairs becomes null.
        /// </summary>
        public void SetTextLanguage(Locale locale = Locale.EN)
        {
            m_textLanguage = locale;
            CreateDictionaries(locale);
        }

        /// <summary>
        /// Collects candidates from up to three tiers: character_action_generic,
        /// character_action_objecttype (only when objectType is given) and character_action_key.
        /// Each tier is scanned from index 1 upward using only the first line "_i_1", and the scan
        /// stops at the first missing index. One first line is picked by weight and expanded into
        /// all of its line keys; the method returns null when no tier has an entry.
        /// </summary>
        public string[] GetRandomOnelinerKeys(Characters character, string key, ActionType action, ObjectType objectType = ObjectType.None)
        {
            // For example, Wanst and Pickup give "wanst_pickup_generic", and the first candidate
            // looked up is "wanst_pickup_generic_1_1".
            string triggerKey = $"{character}_{action}_{m_genericString}".ToLower();
            
            List<WeightedElement<TextElement>> elements = new List<WeightedElement<TextElement>>();
            TextElement element;
            int index;
            string keyRoot;
            List<string> keys;

            for (index = 1; index < int.MaxValue; index++)
            {
                string dialogueKey = $"{triggerKey}_{index}_1";
                
                if (!m_keyValuePairs.TryGetValue(dialogueKey, out element))
                {
                    break;
                }

                elements.Add(new WeightedElement<TextElement>(element, element.Chance));
            }

            if (objectType != ObjectType.None)
            {
                triggerKey = $"{character}_{action}_{objectType}".ToLower();
            
                for (index = 1; index < int.MaxValue; index++)
                {
                    string dialogueKey = $"{triggerKey}_{index}_1";
                
                    if (!m_keyValuePairs.TryGetValue(dialogueKey, out element))
                    {
                        break;
                    }
                    elements.Add(new WeightedElement<TextElement>(element, element.Chance * m_typeMultiplier));
                }
            }
            triggerKey = $"{character}_{action}_{key}".ToLower();
            
            for (index = 1; index < int.MaxValue; index++)
            {
                string dialogueKey = $"{triggerKey}_{index}_1";
                
                if (!m_keyValuePairs.TryGetValue(dialogueKey, out element))
                {
                    break;
                }
                elements.Add(new WeightedElement<TextElement>(element, element.Chance * m_itemMultiplier));
            }

            // Returns null here, unlike GetRandomDialogueKeys, which returns an empty array and
            // ends the dialogue.
            if (elements.Count == 0)
            {
                return null;
            }
            
            element = WeightedElement<TextElement>.GetRandomElement(elements);

            // TextElement is a struct, so each changed copy must be written back into the
            // dictionary. For example, chances 5, 5, 5 with the second one picked become 6, 0, 6.
            // The writes go into the loaded language dictionary and last until SetLanguage reads
            // the file again.
            for (int i = 0; i < elements.Count; i++)
            {
                TextElement el = elements[i].Element;
                el.Chance = elements[i].Element.Key == element.Key ? 0 : el.Chance + 1;
                m_keyValuePairs[el.Key] = el;
            }
            
            // Every candidate key ends in "_1", so removing two characters leaves the root:
            // "wanst_pickup_generic_3_1" becomes "wanst_pickup_generic_3". The loop then gathers
            // root_1, root_2 and so on, in order, until the first gap.
            keyRoot = element.Key.Remove(element.Key.Length - 2);
            keys = new List<string>();

            for (index = 1; index < int.MaxValue; index++)
            {
                string chosenKey = $"{keyRoot}_{index}";

                if (!m_keyValuePairs.ContainsKey(chosenKey))
                {
                    break;
                }
                keys.Add(chosenKey);
            }
            
            return keys.ToArray();
        }
        
        /// <summary>
        /// On a miss, TryGetValue leaves the default struct, so the result has a null Key and Text
        /// and a Chance of 0 instead of throwing. The key must not be null, because ToLower is
        /// called on it.
        /// </summary>
        public TextElement GetTextElement(string key)
        {
            TextElement element;
            m_keyValuePairs.TryGetValue(key.ToLower(), out element);
            return element;
        }
        
        /// <summary>
        /// Checks only the first line of the first reply: "intro" looks up "intro_reply_1_1".
        /// </summary>
        public bool HasReply(string key)
        {
            string replyKey = key.ToLower() + "_reply_1_1";
            TextElement element;
            return m_keyValuePairs.TryGetValue(replyKey, out element);
        }
        
        /// <summary>
        /// For each non-empty trigger key, this collects first lines, either plain "{key}_{i}_1" or
        /// a chanced "{key}_{i}_1_a". In generic mode it scans "{key}_generic_{i}_1" instead and,
        /// when an item is given, also the tiers for the item's AudioTrigger type and for its name.
        /// It then picks one first line by weight, updates the chances, and expands the chosen
        /// dialogue into ordered line keys, each of which may choose among letter variants.
        /// </summary>
        public string[] GetRandomDialogueKeys(List<string> keys, int maxIndex = int.MaxValue, bool generic = false, PickupItem item = null)
        {
            string triggerKey = string.Empty;
            List<TextElement> textElements = new List<TextElement>();
            List<WeightedElement<TextElement>> elements = new List<WeightedElement<TextElement>>();
            foreach (var k in keys)
            {
                if(string.IsNullOrEmpty(k))
                    continue;
                
                triggerKey = k.ToLower();
            
                string triggerKeyRoot = triggerKey;
            
                if (!generic)
                {
                    // maxIndex limits only this non-generic scan, and i stops below it: a maxIndex
                    // of 3 considers indexes 1 and 2 at most.
                    for (int i = 1; i < maxIndex; i++)
                    {
                        string dialogueKey = $"{triggerKey}_{i}_1";
                        string chancedKey = $"{triggerKey}_{i}_1_a";
                    
                        TextElement element;
                    
                        // The plain first line is tried before the chanced one. A dialogue whose
                        // first line has variants is therefore found through its "_a" variant.
                        if (m_keyValuePairs.TryGetValue(dialogueKey, out element))
                        {
                            textElements.Add(element);
                        }
                        else if (m_keyValuePairs.TryGetValue(chancedKey, out element))
                        {
                            textElements.Add(element);
                        }
                        else
                        {
                            break;
                        }
                    }

                    for (int i = 0; i < textElements.Count; i++)
                    {
                        elements.Add(new WeightedElement<TextElement>(textElements[i], textElements[i].Chance));
                    }
                }
                else
                {
                    for (int i = 1; i < int.MaxValue; i++)
                    {
                        string dialogueKey = $"{triggerKey}_{m_genericString}_{i}_1";
                        string chancedKey = $"{triggerKey}_{m_genericString}_{i}_1_a";
                    
                        TextElement element;
                    
                        if (m_keyValuePairs.TryGetValue(dialogueKey, out element))
                        {
                            textElements.Add(element);
                        }
                        else if (m_keyValuePairs.TryGetValue(chancedKey, out element))
                        {
                            textElements.Add(element);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // These item tiers are weighted by Chance alone; unlike GetRandomOnelinerKeys,
                    // no multiplier is applied. The type tier looks like "{key}_weapon", and the
                    // item name is lowercased as part of the key.
                    if (item != null && item.GetComponentInChildren<AudioTrigger>() != null)
                    {
                        AudioTrigger trigger = item.GetComponentInChildren<AudioTrigger>();
                        if (trigger.Type != LocaDatabase.ObjectType.None)
                        {
                            triggerKey = $"{triggerKeyRoot}_{trigger.Type}".ToLower();
                            for (int i = 1; i < int.MaxValue; i++)
                            {
                                string dialogueKey = $"{triggerKey}_{i}_1";
                                string chancedKey = $"{triggerKey}_{i}_1_a";

                                TextElement element;

                                if (m_keyValuePairs.TryGetValue(dialogueKey, out element))
                                {
                                    textElements.Add(element);
                                }
                                else if (m_keyValuePairs.TryGetValue(chancedKey, out element))
                                {
                                    textElements.Add(element);
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }

                        triggerKey = $"{triggerKeyRoot}_{item.ItemName}".ToLower();
                        for (int i = 1; i < int.MaxValue; i++)
                        {
                            string dialogueKey = $"{triggerKey}_{i}_1";
                            string chancedKey = $"{triggerKey}_{i}_1_a";

                            TextElement element;

                            if (m_keyValuePairs.TryGetValue(dialogueKey, out element))
                            {
                                textElements.Add(element);
                            }
                            else if (m_keyValuePairs.TryGetValue(chancedKey, out element))
                            {
                                textElements.Add(element);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    for (int i = 0; i < textElements.Count; i++)
                    {
                        elements.Add(new WeightedElement<TextElement>(textElements[i], textElements[i].Chance));
                    }
                }
            }

            // When nothing is found, this logs the first trigger key, ends the player's dialogue
            // through GameManager and returns an empty array.
            if (elements.Count <= 0)
            {
                Debug.LogError($"No keys found for {keys[0]}!");
                GameManager.Instance.Player.Components.DialogueManager.EndDialogue();
                return new string[] { };
            }
            
            TextElement chosenElement = WeightedElement<TextElement>.GetRandomElement(elements);

            for (int i = 0; i < textElements.Count; i++)
            {
                TextElement el = textElements[i];
                el.Chance = textElements[i].Key == chosenElement.Key ? 0 : el.Chance + 1;
                m_keyValuePairs[el.Key] = el;
            }

            // A chosen key ending in a letter carries a variant suffix. For example, "intro_2_1_a"
            // drops four characters and "intro_2_1" drops two, and both leave the root "intro_2".
            // Only single-letter suffixes reduce to the root this way.
            string rootTriggerKey = chosenElement.Key;
            int length = char.IsLetter(rootTriggerKey[rootTriggerKey.Length - 1]) ? 4 : 2;
            string rootKey = chosenElement.Key.Remove(chosenElement.Key.Length - length);
            List<string> rootKeys = new List<string>();

            // Builds the ordered line keys. For each line i, if "{root}_{i}_a" exists, one of the
            // variants a, b, c and so on is chosen by weight and its chance is reset; otherwise
            // the plain line is used. The loop ends at the first line with neither. For example,
            // intro_2_1, intro_2_2_a and intro_2_2_b give intro_2_1 followed by either intro_2_2_a
            // or intro_2_2_b.
            for (int i = 1; i < int.MaxValue; i++)
            {
                // The lists are reused for every line and cleared here, so each variant choice is
                // weighted only by that line's own variants.
                textElements.Clear();
                elements.Clear();

                string dialogueKey = $"{rootKey}_{i}";
                string chancedKey = $"{rootKey}_{i}_a";

                if (m_keyValuePairs.ContainsKey(chancedKey))
                {
                    for (int j = 0; j < int.MaxValue; j++)
                    {
                        string chancedDialogueKey = $"{rootKey}_{i}_{m_alphabet[j]}";
                        TextElement chancedElement;

                        if (!m_keyValuePairs.TryGetValue(chancedDialogueKey, out chancedElement))
                        {
                            break;
                        }
                        textElements.Add(chancedElement);
                    }

                    for (int j = 0; j < textElements.Count; j++)
                    {
                        elements.Add(new WeightedElement<TextElement>(textElements[j], textElements[j].Chance));
                    }
                    
                    TextElement chancedElementRoot = WeightedElement<TextElement>.GetRandomElement(elements);
                    rootKeys.Add(chancedElementRoot.Key);

                    for (int j = 0; j < textElements.Count; j++)
                    {
                        TextElement el = textElements[j];
                        el.Chance = textElements[j].Key == chancedElementRoot.Key ? 0 : el.Chance + 1;
                        m_keyValuePairs[el.Key] = el;
                    }
                }
                else if (m_keyValuePairs.ContainsKey(dialogueKey))
                {
                    rootKeys.Add(dialogueKey);
                }
                else
                {
                    break;
                }
            }
            return rootKeys.ToArray();
        }

        /// <summary>
        /// Wraps a single key in a list and passes the other arguments on unchanged.
        /// </summary>
        public string[] GetRandomDialogueKeys(string key, int maxIndex = int.MaxValue, bool generic = false, PickupItem item = null)
        {
            List<string> keys = new List<string> {key};
            
            return GetRandomDialogueKeys(keys, maxIndex, generic, item);
        }

        /// <summary>
        /// Assigns the same dictionary instances that LocaData holds, since Dictionary is a
        /// reference type. Chance updates and Clear therefore affect LocaData as well. The redirect
        /// map is replaced at the same time.
        /// </summary>
        private void CreateDictionaries(Locale locale = Locale.EN)
        {
            switch (locale)
            {
                case Locale.EN: m_keyValuePairs = LocaData.EnValuePairs;
                    break;
                case Locale.DE: m_keyValuePairs = LocaData.DeValuePairs;
                    break;
                case Locale.FR: m_keyValuePairs = LocaData.FrValuePairs;
                    break;
                case Locale.ES: m_keyValuePairs = LocaData.EsValuePairs;
                    break;
                case Locale.PT: m_keyValuePairs = LocaData.PtValuePairs;
                    break;
                case Locale.ZH: m_keyValuePairs = LocaData.ZhValuePairs;
                    break;
                case Locale.RU: m_keyValuePairs = LocaData.RuValuePairs;
                    break;
                case Locale.IT: m_keyValuePairs = LocaData.ItValuePairs;
                    break;
                default: m_keyValuePairs = LocaData.EnValuePairs;
                    break;
            }

            m_keyRedirector = LocaData.RedirectPairs;
        }
        
        /// <summary>
        /// A coroutine that, for each element, forms the address OverrideKey (or Key when that is
        /// empty) + "_" + the lowercased global audio language; for example, "intro_1_1" with EN
        /// becomes "intro_1_1_en". It waits for each location lookup in turn and counts an address
        /// as found only if the lookup succeeded with at least one location. It releases each
        /// handle, then logs the found and missing totals and the missing addresses. The language
        /// comes from DataManager's GlobalSettings, not from this object's AudioLanguage.
        /// </summary>
        IEnumerator CheckKeysInAddressables(Dictionary<string, TextElement> dict)
        {
            int totalCount = 0;
            int missingCount = 0;
            string missingLines = "";

            foreach (TextElement textElement in dict.Values)
            {
                string key = (string.IsNullOrEmpty(textElement.OverrideKey) ? textElement.Key : textElement.OverrideKey) + "_" + DataManager.Instance.GlobalSettings.AudioLanguage.ToString().ToLower();
                AsyncOperationHandle<IList<IResourceLocation>>
                    validateAddress = Addressables.LoadResourceLocationsAsync(key);
                yield return new WaitUntil(() => validateAddress.Task.IsCompleted);

                bool keyValid = false;
                if (validateAddress.Status.Equals(AsyncOperationStatus.Succeeded))
                {
                    keyValid = validateAddress.Result.Count > 0;
                }

                if (!keyValid)
                {
                    missingCount++;
                    missingLines += key + System.Environment.NewLine;
                }
                else
                {
                    totalCount++;
                }

                Addressables.Release(validateAddress);
            }

            DebugX.Log($"Total Count: {totalCount}");
            DebugX.Log($"Missing Count: {missingCount}");
            DebugX.Log($"{missingLines}");
        }

        /// <summary>
        /// Follows redirects until it reaches a key with no entry: with a→b and b→c, "a" returns
        /// "c", and a key with no entry comes back unchanged. The loop ends only at such a key, so
        /// the map must contain no cycles.
        /// </summary>
        public string RedirectKeys(string key)
        {
            while (m_keyRedirector.TryGetValue(key, out string redirect))
            {
                key = redirect;
            }

            return key;
        }

        public AudioClip GetFallbackAudio()
        {
            int random = Random.Range(0,m_fallBackAudios.Length);
            return m_fallBackAudios[random];
        }
        /// <summary>
        /// m_keyValuePairs is the same object as the active language's dictionary in LocaData.
        /// Clearing it leaves that language without lines until SetLanguage reads the file again.
        /// </summary>
        public void Clear()
        {
            m_elements.Clear();
            m_keyValuePairs.Clear();
        }
    }
    
    /// <summary>
    /// Holds one string per language and is serialized by member name through
    /// MessagePackObject(true).
    /// </summary>
    [MessagePackObject(true)]
    public struct LocalizedTexts
    {
        private string m_enText;
        private string m_deText;
        private string m_frText;
        private string m_esText;
        private string m_ptText;
        private string m_zhText;
        private string m_ruText;
        private string m_itText;

        public string EnText
        {
            get => m_enText;
            set => m_enText = value;
        }

        public string DeText
        {
            get => m_deText;
            set => m_deText = value;
        }

        public string FrText
        {
            get => m_frText;
            set => m_frText = value;
        }

        public string EsText
        {
            get => m_esText;
            set => m_esText = value;
        }

        public string PtText
        {
            get => m_ptText;
            set => m_ptText = value;
        }

        public string ZhText
        {
            get => m_zhText;
            set => m_zhText = value;
        }

        public string RuText
        {
            get => m_ruText;
            set => m_ruText = value;
        }

        public string ItText
        {
            get => m_itText;
            set => m_itText = value;
        }

        /// <summary>
        /// Reads DataManager's GlobalSettings.TextLanguage, not LocaDatabase.TextLanguage. None and
        /// any other unlisted value fall back to English, and a language whose field was never set
        /// returns null.
        /// </summary>
        public string GetText()
        {
            switch (DataManager.Instance.GlobalSettings.TextLanguage)
            {
                case LocaDatabase.Locale.EN: return m_enText;
                case LocaDatabase.Locale.DE: return m_deText;
                case LocaDatabase.Locale.FR: return m_frText;
                case LocaDatabase.Locale.ES: return m_esText;
                case LocaDatabase.Locale.PT: return m_ptText;
                case LocaDatabase.Locale.ZH: return m_zhText;
                case LocaDatabase.Locale.RU: return m_ruText;
                case LocaDatabase.Locale.IT: return m_itText;
                default: return m_enText;
            }
        }
    }
}
