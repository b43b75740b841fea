/*
 * Declares goal kinds with explicit values 0 through 18, contiguous and unique, so each goal's
 * integer stays the same whatever its position in the list.
 */
namespace Game.Goals
{
    public enum GoalType
    {
        ClearTiles                      = 00,
        ClearHiders                     = 01,
        /// <summary>
        /// Because every value is written out, removing this member would leave a gap at 2 rather
        /// than shift the later values down.
        /// </summary>
        F12Debug                        = 02,
        FindTreasure                    = 03,
        BreakCages                      = 04,
        ClearMold                       = 05,
        BringDownFallingTiles           = 06,
        CompleteLevelWithMovesLeft      = 07,
        NFullTrainMatches               = 08,
        NFullTrainMatchesInRow          = 09,
        UseNModifiers                   = 10,
        CompleteLevelInNSeconds         = 11,
        ClearTilesOfType                = 12,
        ActivateNItemsInOneMove         = 13,
        CleanNTilesOnAveragePerMove     = 14,
        CompleteLevelWithNCleanersLeft  = 15,
        UseNCleaners                    = 16,
        CleanOrAvoidSpecificTileColors  = 17,
        ScorePoints                     = 18,
    }
}
