/*
 * Declares grid cell kinds, edge kinds, and the louver and barrier states, all with explicit
 * hexadecimal values. BgBlockType runs contiguously from 0x00 to 0x1a, and its trailing comments
 * note a symbol for most members. The louver rotation steps and barrier tiers are likewise
 * contiguous, so their values can be read as ordered counts.
 */
using UnityEngine;

namespace Game.Tiles
{
    public enum BgBlockType
    {
        /// <summary>
        /// Values run without gaps up to 0x1a (26), so a new cell kind would take 0x1b. Reusing an
        /// existing value would make two names compare equal.
        /// </summary>
        EmptySquare                         = 0x00,     // x;
        EmptyBlockingSquare                 = 0x01,     // #;
        TileGridSquare                      = 0x02,     // pos;
        Door                                = 0x03,     // D;
        Dust                                = 0x04,     // d;
        Dirt                                = 0x05,     // m;  -> defeacto grime
        SpawnPoint                          = 0x06,     // S
        LaneStartPoint                      = 0x07,     // L
        LanePath                            = 0x08,     // P
        ItemBomb                            = 0x09,     // ;   -> item
        ItemHBomb                           = 0x0a,     // |   -> item [ARROW_HORIZONTAL]
        ItemVBomb                           = 0x0b,     // -   -> item [ARROW_VERTICAL]
        FloodfillStar                       = 0x0c,     // F
        Hider                               = 0x0d,     // H
        Treasure                            = 0x0e,     // t
        Cage                                = 0x0f,     // c
        Cover                               = 0x10,     // o
        BarrierA                            = 0x11,     // A   -> barrier [light type]
        BarrierB                            = 0x12,     // b   -> barrier [heavy type]
        BlockerA                            = 0x13,     // B   -> blocker [light type]
        BlockerB                            = 0x14,     // K   -> blocker [heavy type]
        Obscurity                           = 0x15,     // q
        BarrierC                            = 0x16,     // C   -> barrier [cover type]
        /// <summary>
        /// The three mold kinds take the consecutive values 0x17, 0x18 and 0x19.
        /// </summary>
        MoldA                               = 0x17,     // z-> mold
        MoldB                               = 0x18,     // Z -> mold
        MoldC                               = 0x19,     // 2 -> mold
        BarrierD                            = 0x1a,     // G   -> barrier [invisible type]
    }

    public enum EdgeBlockType
    {
        Barrier                             = 0x00,
        Louver                              = 0x01
    }

    public enum LouverType
    {
        /// <summary>
        /// None is 0x00, so a default LouverType means no louver.
        /// </summary>
        None                                = 0x00,
        Short                               = 0x01,
        Long                                = 0x02,
        Stopper                             = 0x03
    }

    public enum LouverLight
    {
        White                               = 0x00,
        Red                                 = 0x01,
        Green                               = 0x02
    }

    public enum LouverRotationDirection
    {
        Clockwise                           = 0x00,
        CounterClockwise                    = 0x01
    }

    public enum LouverRotation
    {
        /// <summary>
        /// The four rotations take 0 to 3 in clock-face order, so adding one to a value gives the
        /// next position, e.g. At3 (1) plus one is At6 (2).
        /// </summary>
        At12                                = 0x00,
        At3                                 = 0x01,
        At6                                 = 0x02,
        At9                                 = 0x03,
    }

    public enum BarrierType
    {
        /// <summary>
        /// None is 0. The two unbreakable kinds take 1 and 2, light tiers 1 to 5 span 0x03 to 0x07,
        /// and heavy tiers 1 to 5 span 0x08 to 0x0c. A tier is therefore the value minus 2 for
        /// light and minus 7 for heavy, e.g. HeavyBarrier3 is 0x0a, and 10 − 7 = 3.
        /// </summary>
        None                                = 0x00,
        LightUnbreakable                    = 0x01,
        HeavyUnbreakable                    = 0x02,
        LightBarrier1                       = 0x03,
        LightBarrier2                       = 0x04,
        LightBarrier3                       = 0x05,
        LightBarrier4                       = 0x06,
        LightBarrier5                       = 0x07,
        HeavyBarrier1                       = 0x08,
        HeavyBarrier2                       = 0x09,
        HeavyBarrier3                       = 0x0a,
        HeavyBarrier4                       = 0x0b,
        HeavyBarrier5                       = 0x0c
    }
}
