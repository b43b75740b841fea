namespace Game
{
    /// <summary>
    /// Secret mission kinds as the level designer lists them. The values follow
    /// GlobalPerLevelPrefs.SecretMissionGoal one for one, so a stored mission number casts to
    /// either enum.
    /// </summary>
    public static class SecretMission
    {
        public enum SecretMissionGoals
        {
            NOTHING,
            GOLDEN_HEART,
            CLEAR_FIXED_NUMBER_OF_TILES_OF_TYPE,
            COMPLETE_LVL_WITH_N_MOVES_LEFT,
            MAKE_N_FULL_TRAIN_MATCHES,
            MAKE_N_FULL_TRAIN_MATCHES_IN_A_ROW,
            USE_N_MODIFIERS,
            COMPLETE_LVL_IN_N_SECONDS,
            CLEAR_ALL_TILES_OF_TYPE,
            ACTIVATE_N_ITEMS_IN_1_MOVE,
            CLEAN_N_TILES_PER_MOVE_ON_AVERAGE,
            COMPLETE_LVL_WITH_N_CLEANERS_LEFT,
            USE_N_CLEANERS,
            CLEAN_OR_AVOID_TILE_COLORS
        }
    }
}
