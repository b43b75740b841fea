/*
 * Declares tutorial kinds, hand modes and tutorial node kinds. TutorialType and TutorialNodeType
 * carry explicit contiguous values, 0 to 20 and 0 to 14, so each member's integer stays the same
 * whatever its position. HandMode is implicit, with GameWorld as 0.
 */
using Game.Tiles;
using UnityEngine;

namespace Game.Tutorial
{
    // Tutorial Types
    public enum TutorialType
    {
        /// <summary>
        /// None is 0, so a default-initialized TutorialType reads as None.
        /// </summary>
        None                            = 00,
        InitialMatchingTutorial         = 01,
        UseTwoCharacters                = 02,
        UseThreeCharacters              = 03,
        PowerUpSwapper                  = 04,
        PowerUpJoker                    = 05,
        PowerUpSuperClean               = 06,
        BlockerTile                     = 07,
        GrimeTile                       = 08,
        MoldTile                        = 09,
        FirstTimeStreet                 = 10,
        FirstTimeLevelSelect            = 11,
        FirstTimeLevelSelectGoals       = 12,
        OutOfEnergy                     = 13,
        SecretMission                   = 14,
        StarIntro                       = 15,
        FirstHouseItem                  = 16,
        NewHouse                        = 17,
        NewStreak                       = 18,
        Debug                           = 19,
        /// <summary>
        /// Gifting continues the run at 20, one past Debug, so the next tutorial kind would take
        /// 21.
        /// </summary>
        Gifting = 20,
    }

    public enum HandMode
    {
        GameWorld,
        UI,
    }

    public enum TutorialNodeType
    {
        // Universal Node Types
        InfoText                        = 00,
        InfoAnimation                   = 01,

        // Specific Node Types
        HandActivation                  = 02,
        ShowBooster                     = 03,
        BoosterHandActivation           = 04,
        Delay                           = 05,
        UIFocus                         = 06,
        UIFocusHide                     = 07,
        InfoTextNoTap                   = 08,
        TapZoneNode                     = 09,
        TileFocus                       = 10,
        TileFocusHide                   = 11,
        NumberOverlay                   = 12,
        NumberOverlayHide               = 13,
        /// <summary>
        /// GiftingNode is 14, the highest node value, so a new node kind would take 15. Reusing a
        /// value would make two node kinds compare equal.
        /// </summary>
        GiftingNode                     = 14,
    }
}
