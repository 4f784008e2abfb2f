namespace LuckyTower.Village
{
    /// <summary>
    /// Implemented by everything in the village that writes its state into the save data (VillageManager.SaveAll calls each one).
    /// </summary>
    public interface ISaveHelper
    {
        /// <summary>
        /// Writes the state into the save data.
        /// </summary>
        /// <returns>True if something was saved.</returns>
        bool Save();
    }
}
