using LuckyTower.CharacterSystem;
using Xunit;

namespace LuckyTower.Tests
{
    public class SaveDataTests : GameTest
    {
        [Fact]
        public void SavedGameDataIsReadBackFromItsFile()
        {
            var data = new GameData { RunCounter = 7, Inventory = new PlayerInventory() };

            data.Save();

            Assert.Equal(7, FileReadWrite.ReadBinaryFile<GameData>(FilePaths.GameData).RunCounter);
        }
    }
}
