using System.IO;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class ProfileDataTests : GameTest
    {
        /// <summary>Profile one is the last profile again (the other tests' games start on it).</summary>
        public override void Dispose()
        {
            DataManager.Instance.SetProfile(FilePaths.Profiles.PROFILE_ONE);
            base.Dispose();
        }

        [Fact]
        public void VillageDataStaysWithItsProfileAndTheLastProfileIsLoadedOnTheNextStart()
        {
            FilePaths.SetProfile(FilePaths.Profiles.PROFILE_TWO);
            FileReadWrite.DeleteFile(FilePaths.VillageData);

            DataManager data = DataManager.Instance;
            data.SetProfile(FilePaths.Profiles.PROFILE_ONE);
            data.VillageData.CoinsBank = 250;
            data.SaveAll();

            data.SetProfile(FilePaths.Profiles.PROFILE_TWO);
            Assert.Equal(0, data.VillageData.CoinsBank);

            FilePaths.SetProfile(FilePaths.Profiles.PROFILE_ONE); // a new start: FilePaths begins at profile one
            EngineLoop.Reset();
            data = DataManager.Instance;
            Assert.Equal(FilePaths.Profiles.PROFILE_TWO, data.CurrentProfile);
            Assert.Equal(0, data.VillageData.CoinsBank);

            data.SetProfile(FilePaths.Profiles.PROFILE_ONE);
            Assert.Equal(250, data.VillageData.CoinsBank);
        }

        [Fact]
        public void AnUnreadableVillageFileStartsFromNewValues()
        {
            FilePaths.SetProfile(FilePaths.Profiles.PROFILE_THREE);
            Directory.CreateDirectory(Path.GetDirectoryName(FilePaths.VillageData));
            File.WriteAllBytes(FilePaths.VillageData, new byte[] { 0xC1, 0x00, 0xFF });

            DataManager data = DataManager.Instance;
            data.SetProfile(FilePaths.Profiles.PROFILE_THREE);

            Assert.NotNull(data.VillageData);
            Assert.Equal(0, data.VillageData.CoinsBank);
        }
    }
}
