// The profiles as the main menu chooses them (Play, then a profile button): what a profile's game reached stays with that
// profile, the profile last chosen is the one loaded on the next start, and an unreadable village file starts afresh.
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// freshProfile deletes profile one. prepare also deletes profiles two and three before the
    /// scenes are registered, so all three profiles start empty.
    /// </summary>
    public class ProfileDataTests : SceneTest
    {
        public ProfileDataTests() : base(freshProfile: true, prepare: () => { ForgetProfile(FilePaths.Profiles.PROFILE_TWO); ForgetProfile(FilePaths.Profiles.PROFILE_THREE); })
        {
        }

        /// <summary>Profile one is the last profile again (the other tests' games start on it); profiles two and three go.</summary>
        public override void Dispose()
        {
            // Profile one is set back before base.Dispose runs, and the folders of profiles two
            // and three are deleted only after it.
            DataManager.Instance.SetProfile(FilePaths.Profiles.PROFILE_ONE);
            base.Dispose();
            ForgetProfile(FilePaths.Profiles.PROFILE_TWO);
            ForgetProfile(FilePaths.Profiles.PROFILE_THREE);
        }

        /// <summary>
        /// The profile folder is streamingAssets/SaveFiles/CloudFiles/&lt;enum name&gt;, the same
        /// layout that ForgetProfileOne spells out for PROFILE_ONE.
        /// </summary>
        static string Folder(FilePaths.Profiles profile) => Path.Combine(Application.streamingAssetsPath, "SaveFiles", "CloudFiles", profile.ToString());

        static void ForgetProfile(FilePaths.Profiles profile)
        {
            // The delete is recursive, and a folder that does not exist is skipped.
            if (Directory.Exists(Folder(profile))) Directory.Delete(Folder(profile), true);
        }

        /// <summary>Play, right along the profile buttons to the profile, Submit: the menu chooses it.</summary>
        void ChooseProfile(FilePaths.Profiles profile)
        {
            Type("Submit");   // Play
            // The buttons are stepped right (int)profile - 1 times, so profiles one to three must
            // have the values 1 to 3. For example, PROFILE_TWO gives a single Right and
            // PROFILE_ONE gives none.
            for (int i = 1; i < (int)profile; i++) Type("Right");
            Type("Submit");
            Assert.Equal(profile, DataManager.Instance.CurrentProfile);
        }

        [Fact]
        public void WhatAProfileReachedStaysWithItAndTheLastProfileIsLoadedOnTheNextStart()
        {
            BootToMainMenu();
            ChooseProfile(FilePaths.Profiles.PROFILE_TWO);
            SceneManager.LoadScene("VillageScene");   // in the game the tower's exit door loads it: the profile's game starts there from now on
            RunUntil(() => SceneManager.GetActiveScene().name == "VillageScene" && GameManager.Instance != null && GameManager.Instance.Initialized, 120, "the village loads");
            EngineLoop.Reset();   // quit; play starts again

            BootToMainMenu();
            // After the restart the menu already holds profile two, the last one chosen, and that
            // profile's game starts in the village.
            Assert.Equal(FilePaths.Profiles.PROFILE_TWO, DataManager.Instance.CurrentProfile);
            Assert.Equal(GameData.SceneName.Village, DataManager.Instance.GameData.StartScene);
            ChooseProfile(FilePaths.Profiles.PROFILE_ONE);
            // Profile one's start scene is not the village, so what profile two reached did not
            // carry over to it.
            Assert.NotEqual(GameData.SceneName.Village, DataManager.Instance.GameData.StartScene);
            AssertNoExceptions();
        }

        [Fact]
        public void AnUnreadableVillageFileStartsFromNewValues()
        {
            BootToMainMenu();
            // The file name comes from FilePaths.VillageData, placed inside profile three's
            // folder.
            string village = Path.Combine(Folder(FilePaths.Profiles.PROFILE_THREE), Path.GetFileName(FilePaths.VillageData));   // profile three's village file, unreadable
            Directory.CreateDirectory(Path.GetDirectoryName(village));
            // Three arbitrary bytes are written where the village file goes. The folder is created
            // first because the prepare step deleted it.
            File.WriteAllBytes(village, new byte[] { 0xC1, 0x00, 0xFF });

            ChooseProfile(FilePaths.Profiles.PROFILE_THREE);
            Assert.NotNull(DataManager.Instance.VillageData);
            // Non-null village data with CoinsBank at 0 shows that new values took the place of
            // the unreadable file.
            Assert.Equal(0, DataManager.Instance.VillageData.CoinsBank);
            AssertNoExceptions();
        }
    }
}
