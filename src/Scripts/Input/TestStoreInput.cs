/*
 * Rewired user data store that keeps controller maps, input behaviors and a small layout record as
 * JSON files under paths from FilePaths. Initialization reads the layout record; a coroutine then
 * waits for the GameManager and loads the keyboard, mouse and every joystick map, marking each
 * active or inactive from the remembered keyboard layout. Saving writes the layout record and, for
 * each map, its JSON plus the list of action ids that existed at save time, so a later load can
 * add default bindings for actions created since. Update switches the selected controller scheme
 * when input arrives from a different controller type.
 */
using System.Collections;
using System.Collections.Generic;
using LuckyTower;
using LuckyTower.CharacterSystem;
using Rewired;
using Rewired.Data;
using Rewired.Interfaces;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Persisted with JsonUtility, which writes the SerializeField private fields. Loading sets those
/// fields directly, so the setter's layout logic does not run on load.
/// </summary>
[System.Serializable]
public class LayoutSave
{
    public enum KeyboardLayout {KeyOnly, KeyMouse}

    [SerializeField]
    private ControllerType m_activeController;
    /// <summary>
    /// Also remembers the last keyboard-side layout: Keyboard gives KeyOnly, Mouse gives KeyMouse,
    /// and Joystick leaves it unchanged. For example, setting Mouse then Joystick keeps KeyMouse,
    /// which Update and LoadControllerData use when falling back from the pad.
    /// </summary>
    public ControllerType ActiveController { get { return m_activeController; } 
        set
        {
            if (value != ControllerType.Joystick)
                LastKeyboardLayout = value == ControllerType.Keyboard ? KeyboardLayout.KeyOnly : KeyboardLayout.KeyMouse;

            m_activeController = value; 
        } 
    }

    [SerializeField]
    private KeyboardLayout m_lastKeyboardLayout;
    public KeyboardLayout LastKeyboardLayout { get { return m_lastKeyboardLayout; } private set { m_lastKeyboardLayout = value; } }

}

public class TestStoreInput : UserDataStore, IControllerMapStore
{
    private Coroutine m_loading;
    /// <summary>
    /// True while the load coroutine is pending; Load starts no second one in the meantime.
    /// </summary>
    public bool Loading { get { return m_loading != null; } }

    private LayoutSave m_layoutSave;
    public LayoutSave LayoutSave { get { return m_layoutSave; } set { m_layoutSave = value; } }


    private List<int> m_allActionIds = null;
    /// <summary>
    /// Ids of every Rewired action, built on first access and cached for the object's lifetime.
    /// </summary>
    public List<int> AllActionIds
    {
        get
        {
            if (m_allActionIds != null) return m_allActionIds;
            else
            {
                List<int> ids = new List<int>();
                IList<InputAction> actions = ReInput.mapping.Actions;
                for (int i = 0; i < actions.Count; i++)
                {
                    ids.Add(actions[i].id); ;
                }
                m_allActionIds = ids;
                return ids;
            }

        }
    }

    private string m_allActionIdsString = null;
    /// <summary>
    /// Comma-joined AllActionIds; for example, ids 0, 3 and 7 give "0,3,7". SaveControllerMap
    /// writes this text beside each map.
    /// </summary>
    public string AllActionIdsString
    {
        get
        {
            if (!string.IsNullOrEmpty(m_allActionIdsString)) return m_allActionIdsString;
            else
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                List<int> allIds = AllActionIds;
                for (int i = 0; i < allIds.Count; i++)
                {
                    if (i > 0) sb.Append(",");
                    sb.Append(allIds[i]);
                }
                m_allActionIdsString = sb.ToString();
                return m_allActionIdsString;
            }

        }
    }

    private void Update()
    {
        if(UIManager.Instance.MenuOpen)
        {
            return;
        }
        
        // Applies when a joystick is connected and the last used controller's type differs from
        // the stored one. Leaving a pad selects scheme 1 if the last keyboard layout was KeyMouse,
        // or 0 for KeyOnly; switching to a pad selects 2. A keyboard/mouse mismatch selects
        // nothing but still refreshes the graphics.
        if(ReInput.controllers.joystickCount > 0 && UIManager.Instance.InputHandler.GetLastActiveController() != null 
            && UIManager.Instance.InputHandler.GetLastActiveController().type != LayoutSave.ActiveController)
        {
            if (LayoutSave.ActiveController == ControllerType.Joystick)
            {
                if (m_layoutSave.LastKeyboardLayout == LayoutSave.KeyboardLayout.KeyMouse)
                    UIManager.Instance.InputHandler.SelectController(1);
                else
                    UIManager.Instance.InputHandler.SelectController(0);
            }
            else if (UIManager.Instance.InputHandler.GetLastActiveController().type == ControllerType.Joystick)
            {
                UIManager.Instance.InputHandler.SelectController(2);
            }


            UIManager.Instance.InputHandler.UpdateGraphics();
            return;
        }

        // With no joystick left but the pad still stored as active, falls back to the remembered
        // keyboard scheme the same way.
        if(ReInput.controllers.joystickCount == 0 && UIManager.Instance.InputHandler.GetLastActiveController() != null && LayoutSave.ActiveController == ControllerType.Joystick)
        {
            if (m_layoutSave.LastKeyboardLayout == LayoutSave.KeyboardLayout.KeyMouse)
                UIManager.Instance.InputHandler.SelectController(1);
            else
                UIManager.Instance.InputHandler.SelectController(0);

            UIManager.Instance.InputHandler.UpdateGraphics();
        }
    }

    /// <summary>
    /// Deferred through WaitForGameManager, because outside scene index 1 LoadControllerData needs
    /// GameManager's player.
    /// </summary>
    public override void Load()
    {
        Debug.Log("Load input");
        if (m_loading == null)
        {
            m_loading = StartCoroutine(WaitForGameManager(() =>
            {
                LoadPlayerData(0);
            }));
        }
    }

    /// <summary>
    /// Reading the layout first matters: LoadControllerData decides from it which keyboard and
    /// mouse maps are active.
    /// </summary>
    public void Load(bool loadLayout)
    {
        if (loadLayout) LoadLayout();
        Load();
    }

    public override void LoadControllerData(int playerId, ControllerType controllerType, int controllerId)
    {
        // Scene build index 1 uses Rewired player 0 directly. Elsewhere it needs an initialized
        // GameManager and uses its player's input, returning early otherwise.
        Rewired.Player player = ReInput.players.GetPlayer(0);
        if (SceneManager.GetActiveScene().buildIndex != 1)
        {
            if (!GameManager.Instance.Initialized)
            {
                return;
            }
            player = GameManager.Instance.Player.PlayerInput;
        }

        if (player == null) return;
        Controller controller = ReInput.controllers.GetController(controllerType, controllerId);
        if (controller == null) return;

        IList<InputMapCategory> mapCategories = ReInput.mapping.MapCategories;
        for (int i = 0; i < mapCategories.Count; i++)
        {
            InputMapCategory mapCategory = mapCategories[i];
            if (!mapCategory.userAssignable) continue;
            // Loads every layout of every user-assignable category: the saved file if present,
            // otherwise Rewired's saved-or-default map.
            IList<InputLayout> layouts = ReInput.mapping.MapLayouts(controller.type);
            for (int j = 0; j < layouts.Count; j++)
            {
                InputLayout layout = layouts[j];
                ControllerMap map = LoadControllerMap(controller.identifier, mapCategory.id, layout.id);
                if (map == null)
                {
                    map = ReInput.mapping.GetControllerMapInstanceSavedOrDefault(0, controller, mapCategory.id, layout.id);
                }

                if (map != null)
                {
                    player.controllers.maps.RemoveMap(controller.type, controller.id, map.id);
                    bool active = false;
                    // Active flag: joysticks are always active. KeyOnly activates only keyboard
                    // layout 2; KeyMouse activates keyboard layout 1 and every mouse map. For
                    // example, with KeyMouse, keyboard layouts 1 and 2 load as active and inactive
                    // respectively.
                    if(controller.type != ControllerType.Joystick)
                    {
                        if (m_layoutSave.LastKeyboardLayout == LayoutSave.KeyboardLayout.KeyOnly)
                        {
                            if (controller.type == ControllerType.Keyboard && layout.id == 2)
                                active = true;
                        }
                        else if (m_layoutSave.LastKeyboardLayout == LayoutSave.KeyboardLayout.KeyMouse)
                        {
                            if ((controller.type == ControllerType.Keyboard && layout.id == 1) || controller.type == ControllerType.Mouse)
                                active = true;
                        }

                    }
                    else if (controller.type == ControllerType.Joystick)
                        active = true;
                    player.controllers.maps.AddMap(controller, map, active);
                }
            }
        }
    }

    /// <summary>
    /// Reads a saved map from "&lt;InputMap&gt;_&lt;type&gt;_&lt;hardware
    /// guid&gt;_&lt;category&gt;_&lt;layout&gt;.json". Returns null when the file is missing or
    /// empty or yields no map, so the caller falls back to a default map.
    /// </summary>
    private ControllerMap LoadControllerMap(ControllerIdentifier controllerIdentifier, int categoryId, int layoutId)
    {
        string GetControllerMapXml(ControllerIdentifier controllerIdentifier2, int categoryId2, int layoutId2)
        {
            string path = string.Format("{0}_{1}_{2}_{3}_{4}.json", FilePaths.InputMap, controllerIdentifier2.controllerType, controllerIdentifier2.hardwareTypeGuid, categoryId2, layoutId2);
            if (!System.IO.File.Exists(path)) return null;
            return System.IO.File.ReadAllText(path);
        }

        // Reads the comma-separated action ids saved beside the map. A missing or empty file gives
        // an empty list, and non-numeric entries are skipped.
        List<int> GetControllerMapKnownActionIds(ControllerIdentifier controllerIdentifier2, int categoryId2, int layoutId2)
        {
            List<int> ids = new List<int>();

            string path = string.Format("{0}_{1}_{2}_{3}_{4}.json", FilePaths.ActionMap, controllerIdentifier2.controllerType, controllerIdentifier2.hardwareTypeGuid, categoryId2, layoutId2);
            if (!System.IO.File.Exists(path)) return ids;
            string data = System.IO.File.ReadAllText(path);
            if (string.IsNullOrEmpty(data)) return ids;
            string[] strValues = data.Split(',');
            for (int i = 0; i < strValues.Length; i++)
            {
                int value;
                if (string.IsNullOrEmpty(strValues[i]) || !int.TryParse(strValues[i], out value)) continue;
                ids.Add(value);
            }
            return ids;
        }

        // Copies default bindings for actions absent from the saved id list into the loaded map,
        // skipping any that would conflict. For example, a saved "0,1,2" with current actions 0,
        // 1, 2 and 5 adds the default bindings of action 5. An empty known list adds nothing.
        void AddDefaultMappingsForNewActions(ControllerIdentifier controllerIdentifier2, ControllerMap controllerMap, List<int> knownActionIds)
        {
            if (controllerMap == null || knownActionIds == null) return;
            if (knownActionIds == null || knownActionIds.Count == 0) return;
            ControllerMap defaultMap = ReInput.mapping.GetControllerMapInstance(controllerIdentifier2, controllerMap.categoryId, controllerMap.layoutId);
            if (defaultMap == null) return;
            List<int> newActionIds = new List<int>();
            foreach (int id in AllActionIds)
            {
                if (knownActionIds.Contains(id)) continue;
                newActionIds.Add(id);
            }
            if (newActionIds.Count == 0) return;
            foreach (ActionElementMap aem in defaultMap.AllMaps)
            {
                if (!newActionIds.Contains(aem.actionId)) continue;
                if (controllerMap.DoesElementAssignmentConflict(aem)) continue;
                ElementAssignment assignment = new ElementAssignment(
                    controllerMap.controllerType,
                    aem.elementType,
                    aem.elementIdentifierId,
                    aem.axisRange,
                    aem.keyCode,
                    aem.modifierKeyFlags,
                    aem.actionId,
                    aem.axisContribution,
                    aem.invert);
                ActionElementMap cm = controllerMap.CreateElementMap(assignment);
            }
        }

        string xml = GetControllerMapXml(controllerIdentifier, categoryId, layoutId);
        if (string.IsNullOrEmpty(xml)) return null;
        ControllerMap map = ControllerMap.CreateFromJson(controllerIdentifier.controllerType, xml);
        if (map == null) return null;
        List<int> knownActionIds = GetControllerMapKnownActionIds(controllerIdentifier, categoryId, layoutId);
        AddDefaultMappingsForNewActions(controllerIdentifier, map, knownActionIds);
        return map;
    }

    public override void LoadControllerData(ControllerType controllerType, int controllerId)
    {
        LoadControllerData(0, controllerType, controllerId);
    }
    
    /// <summary>
    /// Imports each of the player's behaviors from "&lt;InputBehaviour&gt;_&lt;id&gt;.json", the
    /// name SaveInputBehavior writes. The loop stops at the first behavior without a file, leaving
    /// it and all later ones unchanged.
    /// </summary>
    public override void LoadInputBehavior(int playerId, int behaviorId)
    {
        string GetInputBehaviorXml(int behaviourId)
        {
            string path = string.Format("{0}_{1}.json", FilePaths.InputBehaviour, behaviourId);
            if (!System.IO.File.Exists(path)) return null;
            return System.IO.File.ReadAllText(path);
        }


        Rewired.Player player = ReInput.players.GetPlayer(playerId);
        if (player == null) return;
        IList<InputBehavior> behaviors = ReInput.mapping.GetInputBehaviors(player.id);
        for (int i = 0; i < behaviors.Count; i++)
        {
            string xml = GetInputBehaviorXml(behaviors[i].id);
            if (xml == null || xml == string.Empty) return;
            behaviors[i].ImportJsonString(xml);
        }
    }

    /// <summary>
    /// A stored layout file replaces the record as is. Without one, ActiveController is set to
    /// Mouse, which through the setter also makes LastKeyboardLayout KeyMouse.
    /// </summary>
    public void LoadLayout()
    {
        if (System.IO.File.Exists(FilePaths.InputLayout))
        {
            m_layoutSave = JsonUtility.FromJson<LayoutSave>(System.IO.File.ReadAllText(FilePaths.InputLayout));
            return;
        }

        if(m_layoutSave == null)
        {
            m_layoutSave = new LayoutSave();
            
        }

        m_layoutSave.ActiveController = ControllerType.Mouse;
    }

    /// <summary>
    /// Loads keyboard 0, mouse 0 and every joystick the player owns, then applies the player's
    /// layout manager once all maps are in.
    /// </summary>
    public override void LoadPlayerData(int playerId)
    {
        IList<InputBehavior> behaviors = ReInput.mapping.GetInputBehaviors(playerId);

        LoadControllerData(playerId, ControllerType.Keyboard, 0);
        LoadControllerData(playerId, ControllerType.Mouse, 0);
        Rewired.Player player = ReInput.players.GetPlayer(playerId);
        foreach (Joystick joystick in player.controllers.Joysticks)
        {
            LoadControllerData(playerId, ControllerType.Joystick, joystick.id);
        }
        player = ReInput.players.GetPlayer(playerId);
        if (player == null) return;
        player.controllers.maps.layoutManager.Apply();
    }

    public override void Save()
    {
        // The folder must exist before the WriteAllText calls, which fail on a missing directory.
        System.IO.Directory.CreateDirectory(FilePaths.InputFolder);
        SavePlayerData(0);
        Debug.Log("Saved input");
    }

    public override void SaveControllerData(int playerId, ControllerType controllerType, int controllerId)
    {
    }

    public override void SaveControllerData(ControllerType controllerType, int controllerId)
    {
    }


    public override void SaveInputBehavior(int playerId, int behaviorId)
    {
        InputBehavior behavior = ReInput.mapping.GetInputBehavior(playerId, behaviorId);
        System.IO.File.WriteAllText(string.Format("{0}_{1}.json", FilePaths.InputBehaviour, behaviorId), behavior.ToJsonString());
    }

    public void SaveLayout()
    {
        System.IO.File.WriteAllText(FilePaths.InputLayout, JsonUtility.ToJson(m_layoutSave));
    }

    public override void SavePlayerData(int playerId)
    {
        // GetSaveData(true) limits the data to user-assignable maps, matching what
        // LoadControllerData restores. The layout record is saved alongside them.
        PlayerSaveData playerSaveData = ReInput.players.GetPlayer(playerId).GetSaveData(true);
        SaveLayout();
        foreach (ControllerMapSaveData cmsd in playerSaveData.AllControllerMapSaveData)
        {
            SaveControllerMap(cmsd.map);
        }
    }

    /// <summary>
    /// Both files share one name pattern. The second stores the action ids known now, which the
    /// next load compares against to find new actions.
    /// </summary>
    private void SaveControllerMap(ControllerMap controllerMap)
    {
        System.IO.File.WriteAllText(
            string.Format("{0}_{1}_{2}_{3}_{4}.json", FilePaths.InputMap, controllerMap.controllerType, controllerMap.controller.hardwareTypeGuid, controllerMap.categoryId, controllerMap.layoutId),
            controllerMap.ToJsonString()
            );

        System.IO.File.WriteAllText(
        string.Format("{0}_{1}_{2}_{3}_{4}.json", FilePaths.ActionMap, controllerMap.controllerType, controllerMap.controller.hardwareTypeGuid, controllerMap.categoryId, controllerMap.layoutId),
        AllActionIdsString
        );

    }

    protected override void OnControllerConnected(ControllerStatusChangedEventArgs args)
    {
        Debug.Log("connected controller");
        // Reloads every controller's maps so the new one gets its bindings; this is ignored if a
        // load is already pending.
        Load();
    }

    protected override void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        Debug.Log("disconnected controller");
    }

    protected override void OnInitialize()
    {
        Debug.Log("Load input");
        Load(true);
    }

    /// <summary>
    /// Outside scene index 1, waits until GameManager is initialized; in scene 1 it waits just one
    /// frame. After the callback it clears m_loading so later Load calls can start again.
    /// </summary>
    private IEnumerator WaitForGameManager(System.Action callBack)
    {
        if (SceneManager.GetActiveScene().buildIndex != 1)
        {
            yield return new WaitUntil(() => GameManager.Instance.Initialized);
        }
        else
        {
            yield return null;
        }

        callBack();

        m_loading = null;
    }
}
