namespace Garnodor
{
    /// <summary>
    /// The game's progress that analytics events read; the game keeps data up to date.
    /// </summary>
    public static class SaveManager
    {
        public static SaveData data = new SaveData();

        public static int GetMaxUnlockedLevelId()
        {
            return data.maxUnlockedLevelId;
        }

        public static int GetMaxUnlockedStageId()
        {
            return data.maxUnlockedStageId;
        }
    }

    public class SaveData
    {
        public int maxUnlockedLevelId;
        public int maxUnlockedStageId;
        public int lastUnlockingStageId;
    }
}
