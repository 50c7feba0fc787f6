namespace Kitty.Analytics
{
    /// <summary>
    /// How the game ran (GAME_STATS), sent on level up: the level and the lowest, highest and average frames per second
    /// measured while the level-up popup was shown, and the memory in use.
    /// </summary>
    public class GameStatsTracking : AnalyticsTracking
    {
        // AnalyticsConsts names no key for the highest rate.
        private const string MAX_FPS = "max_fps";

        public GameStatsTracking(int level, float minFps, float maxFps, float avgFps)
            : base(AnalyticsConsts.Hooks.GAME_STATS)
        {
            AddCommonData();
            SetData(AnalyticsConsts.DataTypes.LEVEL_CD, level);
            SetData(AnalyticsConsts.DataTypes.GAME_STATS_MIN_FPS, minFps);
            SetData(MAX_FPS, maxFps);
            SetData(AnalyticsConsts.DataTypes.GAME_STATS_AVG_FPS, avgFps);
            SetData(AnalyticsConsts.DataTypes.GAME_STATS_MEM, System.GC.GetTotalMemory(false));
        }
    }
}
