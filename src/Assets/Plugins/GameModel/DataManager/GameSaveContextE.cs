/*
 * Enumerates the occasions a game save can be attributed to, such as new or continued games, level
 * loads, app pauses and ads.
 */
namespace Assets.Plugins.GameModel
{
    /// <summary>What made the game save itself (logged with the save).</summary>
    public enum GameSaveContextE
    {
        /// <summary>
        /// As the zero value, Default is what an unassigned field of this type holds.
        /// </summary>
        Default,
        NewGameStarted,
        ContinueGameFromMainMenu,
        LevelWasLoaded,
        OnApplicationPauseTrue,
        RunnerResult,
        AdVideo,
        AdBannerWasShowed,
        LaunchBonusController,
        LaunchBonusRewardClick,
        ModelBuildingRadar,
        FacebookAspectAddReward,
        FacebookAllyController,
        FacebookGiftsIncomeRequestDeleted,
        OnPublishToWallAlly,
        OnPublishToWallItem,
    }
}
