/*
 * Every save, settings and input file path is built once under the streaming assets folder, in the
 * static constructor, and exposed as a public static string. Local files sit under
 * SaveFiles/LocalFiles, shared files under SaveFiles/CloudFiles, and game and village data under a
 * per-profile subfolder of CloudFiles. SetProfile rebuilds only the three profile-dependent paths,
 * so it must run before those paths are read for a new profile. Strings that were copied out
 * earlier keep the old profile.
 */
using System.IO;
using UnityEngine;

public static class FilePaths
{
    private const string c_steamFolderName = "SaveFiles";
    private const string c_localFolderName = "LocalFiles";
    private const string c_cloudFolderName = "CloudFiles";
    private const string c_inputFolderName = "Input";
    private const string c_loggingDataFileName = "LoggingData";
    private const string c_achievementDataFileName = "AchievementData";
    private const string c_globalSettingsFileName = "GlobalSettings";
    private const string c_gameDataFileName = "GameData";
    private const string c_audioSettingsFileName = "AudioSettings";
    private const string c_cameraSettingsFileName = "CameraSettings";
    private const string c_locaDataBaseFileName = "LocaDatabase";
    private const string c_uiTextsFileName = "UITexts";
    private const string c_inventorySaveFileName = "PlayerInventory";
    private const string c_keyboardSaveName = "saveInput";
    private const string c_controllerSaveName = "saveInputController";
    private const string c_headRoomItemSaveName = "lockedItems";
    private const string c_hintsSaveFileName = "ingameClues";
    private const string c_frameTextFileName = "FrameText";
    private const string c_steamName = "Steam";
    private const string c_epicName = "Epic";
    private const string c_dummyName = "Dummy";

    private const string c_ltuExtension = ".ltu";
    private const string c_jsonExtension = ".json";
    private const string c_txtExtension = ".txt";
    private const string c_csvExtension = ".csv";

    /// <summary>
    /// The platform's directory separator, such as a backslash on Windows. Static field
    /// initializers run in order before the static constructor, so this is set before the paths
    /// below use it.
    /// </summary>
    private static string c_separator = Path.DirectorySeparatorChar.ToString();
    /// <summary>
    /// These paths have no streaming assets root, unlike the ones built in the static constructor;
    /// on Windows, DialogueAssets is CSVs\Dialogues.
    /// </summary>
    public static string DialogueAssets = "CSVs" + c_separator + "Dialogues";
    public static string JoystickList = "CSVs" + c_separator + "InputMapping" + c_separator + "RewiredControllers";
    public static string JoystickButtons = "CSVs" + c_separator + "InputMapping" + c_separator + "RewiredControllerElementIdentifiers";

    /// <summary>
    /// These fields are filled in by the static constructor before any member of the class is first
    /// used.
    /// </summary>
    public static string FrameText;
    public static string AudioSettings;
    public static string CameraSettings;
    public static string LocaDatabaseStream;
    /// <summary>
    /// The constructor gives this field the same file path as LocaDatabaseStream.
    /// </summary>
    public static string LocaDatabaseBuild;

    public static string SoundMaterialLibrary;

    public static string LoggingData;
    public static string SteamAchievementData;
    public static string EpicAchievementData;
    public static string DummyAchievementData;
    public static string GlobalSettings;
    public static string IngameClues;
    /// <summary>
    /// InputFolder is the folder itself; the four paths after it add a file name inside it with no
    /// extension.
    /// </summary>
    public static string InputFolder;
    public static string InputMap;
    public static string InputBehaviour;
    public static string ActionMap;
    public static string InputLayout;
    /// <summary>
    /// Ends with a separator, unlike InputFolder, which does not.
    /// </summary>
    public static string ProfileFolderPath;

    /// <summary>
    /// These depend on the current profile and are rebuilt by SetProfile.
    /// </summary>
    public static string GameData;
    public static string VillageData;

    public static string VillageDataBackup;
    private const string c_villageDataFileName = "VillageData";
    private const string c_villageDataBackupName = "VillageDataBackup";

    public static string InputKeyboard;
    public static string InputController;

    public static string HeadRoomLockedItems;

    private const string c_soundMaterialFileName = "SoundMaterialCombinations";

    /// <summary>
    /// Starts as PROFILE_ONE, the same text as that enum member's name, so the profile paths point
    /// at that profile until SetProfile is called.
    /// </summary>
    private static string m_currentProfile = "PROFILE_ONE";

    static FilePaths()
    {
        // Local files: with '/' as separator, FrameText becomes
        // streamingAssetsPath/SaveFiles/LocalFiles/FrameText.txt; the others in this group use
        // .ltu.
        FrameText = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_localFolderName
            + c_separator + c_frameTextFileName + c_txtExtension;
        AudioSettings = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_localFolderName
            + c_separator + c_audioSettingsFileName + c_ltuExtension;
        CameraSettings = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_localFolderName
            + c_separator + c_cameraSettingsFileName + c_ltuExtension;
        LocaDatabaseStream = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_localFolderName
            + c_separator + c_locaDataBaseFileName + c_ltuExtension;
        LocaDatabaseBuild = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_localFolderName 
            + c_separator + c_locaDataBaseFileName + c_ltuExtension;
        SoundMaterialLibrary = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_localFolderName
            + c_separator + c_soundMaterialFileName + c_ltuExtension;
        // Shared files: LoggingData becomes
        // streamingAssetsPath/SaveFiles/CloudFiles/LoggingData.json when '/' is the separator.
        LoggingData = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName + c_separator
            + c_loggingDataFileName + c_jsonExtension;
        // The store name is prefixed to the file name, giving SteamAchievementData.ltu,
        // EpicAchievementData.ltu and DummyAchievementData.ltu side by side in CloudFiles.
        SteamAchievementData = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName 
            + c_separator + c_steamName + c_achievementDataFileName + c_ltuExtension;
        EpicAchievementData = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName 
            + c_separator + c_epicName + c_achievementDataFileName + c_ltuExtension;
        DummyAchievementData = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName 
            + c_separator + c_dummyName + c_achievementDataFileName + c_ltuExtension;
        GlobalSettings = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName 
            + c_separator + c_globalSettingsFileName + c_ltuExtension;
        IngameClues = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName 
            + c_separator + c_hintsSaveFileName + c_jsonExtension;
        InputFolder = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName
            + c_separator + c_inputFolderName;
        InputMap = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName
            + c_separator + c_inputFolderName + c_separator + "inputMap";
        InputBehaviour = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName
            + c_separator + c_inputFolderName + c_separator + "inputBehaviour";
        ActionMap = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName
            + c_separator + c_inputFolderName + c_separator + "inputActions";
        InputLayout = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName
            + c_separator + c_inputFolderName + c_separator + "inputLayout";

        ProfileFolderPath = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator
            + c_cloudFolderName + c_separator;

        // With PROFILE_ONE and '/', this is
        // streamingAssetsPath/SaveFiles/CloudFiles/PROFILE_ONE/GameData.ltu; the village backup
        // sits beside VillageData.ltu in the same profile folder.
        GameData = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName + 
            c_separator + m_currentProfile + c_separator + c_gameDataFileName + c_ltuExtension;
        VillageData = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName +
            c_separator + m_currentProfile + c_separator + c_villageDataFileName + c_ltuExtension;
        VillageDataBackup = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName +
            c_separator + m_currentProfile + c_separator + c_villageDataBackupName + c_ltuExtension;

        // The input saves sit directly in SaveFiles, outside both LocalFiles and CloudFiles, as in
        // SaveFiles/saveInput.json.
        InputKeyboard = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_keyboardSaveName + c_jsonExtension;
        InputController = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_controllerSaveName + c_jsonExtension;
        // Not per profile: lockedItems.ltu sits in CloudFiles, shared by every profile.
        HeadRoomLockedItems = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName +
            c_separator + c_headRoomItemSaveName + c_ltuExtension;
    }

    /// <summary>
    /// Rebuilds the three profile paths from the enum name, so PROFILE_TWO gives
    /// .../CloudFiles/PROFILE_TWO/VillageData.ltu. NONE is accepted too and gives a folder named
    /// NONE. All other paths stay as they are.
    /// </summary>
    public static void SetProfile(Profiles p)
    {
        m_currentProfile = p.ToString();
        GameData = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName +
            c_separator + m_currentProfile + c_separator + c_gameDataFileName + c_ltuExtension;
        VillageData = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName +
            c_separator + m_currentProfile + c_separator + c_villageDataFileName + c_ltuExtension;
        VillageDataBackup = Application.streamingAssetsPath + c_separator + c_steamFolderName + c_separator + c_cloudFolderName +
            c_separator + m_currentProfile + c_separator + c_villageDataBackupName + c_ltuExtension;
    }

    /// <summary>
    /// Member names are also used as folder names through ToString, so renaming a member changes
    /// where that profile's data is read and written.
    /// </summary>
    public enum Profiles
    {
        NONE,
        PROFILE_ONE,
        PROFILE_TWO,
        PROFILE_THREE
    }
}
