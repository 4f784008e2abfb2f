using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using Xunit;

namespace LuckyTower.Tests
{
    public class SaveDataTests : GameTest
    {
        [Fact]
        public void GameDataSavedThroughFileReadWriteIsReadBackWithTheSameValues()
        {
            var data = new GameData();
            data.SetValues(false, false, 7, 123.5f, GameData.SceneName.Village, new PlayerInventory(), new List<int> { 0, 3 }, new List<int> { 2 });

            data.Save();
            GameData loaded = FileReadWrite.ReadBinaryFile<GameData>(FilePaths.GameData);

            Assert.StartsWith(GameTest.DataFolder, FilePaths.GameData);
            Assert.Equal(7, loaded.RunCounter);
            Assert.Equal(123.5f, loaded.PlayTime);
            Assert.False(loaded.FirstRun);
            Assert.Equal(GameData.SceneName.Village, loaded.StartScene);
            Assert.Equal(new List<int> { 0, 3 }, loaded.UnlockedHaircuts);
            Assert.Equal(new List<int> { 2 }, loaded.RemovedHaircuts);
        }
    }
}
