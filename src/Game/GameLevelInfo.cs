/*
 * Holds plain data for playing levels: a grid position paired with an overlay layer, one level's
 * preferences, cached level info and loader sections, and an ordered list of those level records
 * with an active ID that starts at 0.
 */
using System.Collections.Generic;
using LevelDesigner;

namespace Game
{
    public struct ActivatedItemInfo
    {
        public int x;
        public int y;
        public OverlayTileLayer overlayLayer;

        public ActivatedItemInfo(int x, int y, OverlayTileLayer overlayLayer)
        {
            this.x = x;
            this.y = y;
            this.overlayLayer = overlayLayer;
        }
    }

    public class GameLevelInfo
    {
        public GamePrefs gamePrefs;
        public LevelCache.LevelInfo levelInfo;
        public List<LevelLoaderLogic.Section> levelLoaderSections;
    }

    public class GameLevelSequence
	{
		public int activeGameLevelID;
		public List<GameLevelInfo> gameLevelInfos;

		public GameLevelSequence()
		{
			gameLevelInfos = new List<GameLevelInfo>();
			activeGameLevelID = 0;
		}
	}

}
