/*
 * Refills a tile grid from its generator cells after each turn and picks the colors of the new
 * tiles. InitializeGenerators, called from the constructor, records each generator cell, registers
 * falling-tile generators, counts the colors already on the board and loads drop-rate tables from
 * GamePrefs. GravityRefill then counts the refillable cells stacked above each generator, may
 * reserve one slot for a falling tile, and builds a tween for each new sprite. Color choice is
 * weighted: colors whose share of all counted tiles falls under a threshold get an override
 * chance, and the other colors share the rest.
 */
using System.Collections.Generic;
using UnityEngine;
using Util;
using Util.Tweens;

namespace Game
{
    public class GeneratorController
    {
        private const int ADD_TILE_COLORGEN_AMOUNT = 1;
        private const int MIN_REFILLS_FOR_WEIGHT = 1;
        private const int NoTileType = -1;
        private const int GeneratorTile = 23;
        private const int MoldTile = 24;
        private const int FallingTileTypeId = 37;

        private List<int> generators;

        //for tracking weak colors for weighted tile generation
        private int totalColorsGenerated;
        /// <summary>
        /// Number of GravityRefill calls so far; weighting starts once it reaches
        /// MIN_REFILLS_FOR_WEIGHT.
        /// </summary>
        private int totalRefills;
        /// <summary>
        /// Maps a color index to the number of tiles counted, including tiles present when the
        /// generators were set up. totalColorsGenerated holds the sum and is the divisor for each
        /// color's share.
        /// </summary>
        private Dictionary<int, int> tileColorsGenerated;
        private TileGrid tileGrid;

        // Percentages are base-ten percentage values i.e. 2 colors would be 50% gen chance for each color
        // So the Key is the number of colors, and the value is a list of percentages for each color of that number of colors in order of color appearance 
        private Dictionary<int, List<float>> tileDropBasePercentages; 
        /// <summary>
        /// Keyed by the number of weak colors. Each list is indexed by numColors - weakCount - 1
        /// and gives the chance that every weak color gets.
        /// </summary>
        private Dictionary<int, List<float>> tileDropOverridePercentages; 

        /// <summary>
        /// Default weak-share thresholds, one per color count, starting at two colors.
        /// </summary>
        public static readonly float[] DefaultWeakColorThresholds =
        {
            0.40f,
            0.23f,
            0.15f,
            0.10f,
            0.07f,
            0.05f,
            0.04f,
            0.03f,
            0.02f,
            0.01f,
        };
        
        // The amount at which a color total amount will be determined to be weak, and override drop rates will be allocated 
        private List<float> weakTileColorThresholds; 

        /// <summary>
        /// Maps a color index to its chance, in the range 0 to 1, of being picked for the next
        /// weighted tile. It is reset to the defaults or rewritten with overrides on each weighted
        /// pick.
        /// </summary>
        private Dictionary<int, float> currentDropRates;
        /// <summary>
        /// The slice [from, to] of the range 0 to 1 that is assigned to one color when picking by
        /// drop rate.
        /// </summary>
        public class TileGenChanceRange
        {
            public float from;
            public float to;

            public TileGenChanceRange(float from, float to)
            {
                this.from = from;
                this.to = to;
            }
        }
        
        public GeneratorController(TileGrid tileGrid)
        {
            this.tileGrid = tileGrid;
            this.tileColorsGenerated = new Dictionary<int, int>();
            InitializeGenerators();
        }

        /// <summary>
        /// Scans every cell once by flat index (row * width + column). The falling-tile controller
        /// is created first because falling-tile generator cells are registered with it during the
        /// scan.
        /// </summary>
        public void InitializeGenerators()
        {
            int total = tileGrid.width * tileGrid.height;
            MatchLogic matchLogic = tileGrid.levelSection.sectionController.matchLogic;
            GamePrefs gamePrefs = matchLogic.gamePrefs;
            generators = new List<int>();
            totalColorsGenerated = 0;
            totalRefills = 0;
            
            if (tileGrid.levelSection.fallingTileController == null) {
                tileGrid.levelSection.fallingTileController = new FallingTileController(tileGrid.levelSection, tileGrid);
            }

            for (int i = 0; i < total; i++)
            {
                int tileType = tileGrid.GetTileAtIdx(i);
                bool isGenerator = tileType == GeneratorTile;
                bool isFTGenerator = FallingTileController.IsFTGenerator(tileGrid, i);

                // Plain generator cells and falling-tile generators both become refill sources.
                // Each index is visited once, so no generator is added twice.
                if (isGenerator || isFTGenerator)
                {
                    //add to generator list
                    generators.Add(i);
                }

                if (isFTGenerator) {
                    tileGrid.levelSection.fallingTileController.AddFTGenerator(tileGrid, i, tileType);
                }

                // Empty cells (-1) also pass this test, but UpdateTileColorGenAmounts ignores
                // negative ids, so only real colors are counted.
                if (tileType < gamePrefs.numColors)
                {
                    //add to normal tile count
                    UpdateTileColorGenAmounts(tileType, ADD_TILE_COLORGEN_AMOUNT);
                }
            }

            //initialize normal tiles to 0, otherwise key not found errors later
            for (int i = 0; i < gamePrefs.numColors; i++)
            {
                // Counts from the scan are kept; only colors that did not appear on the board are
                // added, with a count of zero.
                if (!tileColorsGenerated.ContainsKey(i))
                {
                    this.tileColorsGenerated.Add(i, 0);
                }
            }
            
            InitDropRatesAndWeakThresholdsFromGamePrefs();
        }

        private void InitDefaultDropRatesAndWeakThresholds()
        {
            tileDropBasePercentages = new Dictionary<int, List<float>>();
            tileDropOverridePercentages = new Dictionary<int, List<float>>();
            weakTileColorThresholds = new List<float>();
            currentDropRates = new Dictionary<int, float>();

            MatchLogic matchLogic = tileGrid.levelSection.sectionController.matchLogic;
            GamePrefs gamePrefs = matchLogic.gamePrefs;
            
            int max = App.StaticGameData.CharacterColorPresetCfg.globalPerLevelColorPresetCount;

            for (int i = 1; i < max; i++)
            {
                int colorCount = i + 1;
                
                tileDropBasePercentages.Add(colorCount, new List<float>());

                for(int j = 0; j <= i; j++)
                {
                    float percent = ((float)1 / (float)colorCount);
                    tileDropBasePercentages[colorCount].Add(percent);
                }

                int key = i;
                
                List<float> overridePercentages = new List<float>(); 

                for (int j = i; j < gamePrefs.numColors; j++)
                {
                    overridePercentages.Add(((1f /  (float) (j+1)) + (1f / (((float) (j+1)) *3f))));
                }
                tileDropOverridePercentages.Add( key, overridePercentages);
                
                float weakThreshold;
                if ((i-1) < DefaultWeakColorThresholds.Length)
                {
                    weakThreshold = DefaultWeakColorThresholds[i - 1];
                }
                else
                {
                    weakThreshold = DefaultWeakColorThresholds[DefaultWeakColorThresholds.Length-1];
                }
                
                weakTileColorThresholds.Add(weakThreshold);
            }
            
            SetCurrentDropRatesToDefaults();
        }

        private void DebugPrintWeakColors(List<int> weakColors)
        {
            string printString = "Weak color: ";

            bool printedAColor = false;
            for (int i = 0; i < weakColors.Count; i++)
            {
                printedAColor = true;
                printString += " color: " + weakColors[i] + " ";
            }
            
            if (!printedAColor)
            {
                printString += " none.";
            }

            Debug.Log(printString);
        }
        
        private void DebugPrintCurrentDropRates()
        {
            if (currentDropRates == null) return;

            string printString = "Cur color drop rates: ";

            {
                int max = App.StaticGameData.CharacterColorPresetCfg.globalPerLevelColorPresetCount;
                for (int i = 0; i < max; i++)
                {
                    if (currentDropRates.ContainsKey(i))
                    {
                        printString += "(" + i + "): " + currentDropRates[i] * 100 + "% ";
                    }
                }
            }

            Debug.Log(printString);
        }

        private void DebugPrintColorAmountsGenerated(bool percentage)
        {
            string printString = "Color amounts:";

            {
                int max = App.StaticGameData.CharacterColorPresetCfg.globalPerLevelColorPresetCount;
                for (int i = 0; i < max; i++)
                {
                    if (tileColorsGenerated.ContainsKey(i))
                    {
                        string value = percentage ? ((float) tileColorsGenerated[i] / totalColorsGenerated * 100).ToString() + "%" : tileColorsGenerated[i].ToString();
                        printString += " (" + i + "): " + value;
                    }
                }
            }

            Debug.Log(printString);
        }

        /// <summary>
        /// Copies the tables from GamePrefs. Base lists are keyed by color count, starting at 2 for
        /// list index 0. Override lists are keyed by weak-color count, starting at 1 for index 0.
        /// Example: gp.tileDropBasePercentages[1] becomes the rates for a 3-color level.
        /// </summary>
        private void InitDropRatesAndWeakThresholdsFromGamePrefs()
        {
            MatchLogic matchLogic = tileGrid.levelSection.sectionController.matchLogic;
            GamePrefs gp = matchLogic.gamePrefs;

            weakTileColorThresholds = new List<float>();
            weakTileColorThresholds.AddRange(gp.weakTileColorThresholds);

            tileDropBasePercentages = new Dictionary<int, List<float>>();

            for(int i = 0; i < gp.tileDropBasePercentages.Count; i++)
            {
                // +2 because the list doesn't include the default 1 color
                tileDropBasePercentages.Add( (i+2), gp.tileDropBasePercentages[i]);
            }
            
            tileDropOverridePercentages = new Dictionary<int, List<float>>();

            for(int i = 0; i < gp.tileDropOverridePercentages.Count; i++)
            {
                tileDropOverridePercentages.Add((i+1), gp.tileDropOverridePercentages[i]);
            }
            
            currentDropRates = new Dictionary<int, float>();
            
            SetCurrentDropRatesToDefaults();
        }

        /// <summary>
        /// A one-color level gets color 0 at 100 percent. Otherwise the base list for numColors
        /// must exist, or the lookup throws. Example: a 3-color base list [0.3, 0.3, 0.4] gives
        /// colors 0, 1 and 2 chances of 0.3, 0.3 and 0.4.
        /// </summary>
        private void SetCurrentDropRatesToDefaults()
        {
            MatchLogic matchLogic = tileGrid.levelSection.sectionController.matchLogic;
            GamePrefs gp = matchLogic.gamePrefs;
            
            currentDropRates.Clear();

            if (gp.numColors==1)
            {
                currentDropRates.Add(0, 1.0f);
            }
            else
            {
                List<float> newDropRates = tileDropBasePercentages[gp.numColors];

                int dropCount = newDropRates.Count;

                for (int i = 0; i < dropCount; i++)
                {
                    currentDropRates.Add(i, newDropRates[i]);
                }
            }
        }

        /// <summary>
        /// Returns null when no sprite needs to move, so callers must check the result before
        /// running it. totalRefills is incremented only after every tile of this call has been
        /// picked, so the first call never uses weighting.
        /// </summary>
        public MultiTweener GravityRefill()
        {
            //all tweens this turn, to be run by a single multitweener
            var tweens = new List<Tweener>();

            // Gravity refill works by first counting the empty tiles above each generator. More empty tiles = more falling tiles.
            var tileColumnsToFallCounts = new Dictionary<int, int>();
            
            foreach (int i in generators)
            {
                // Example: with width 8, generator index 10 gives column 2 and row 1. If rows 2
                // and 3 can be refilled and row 4 cannot, the count is 2.
                int columnIdx = i % tileGrid.width;
                int generatorRowIdx = i / tileGrid.width;
                tileColumnsToFallCounts.Add(i, 0);

                //find empty tiles in stack
                for (int j = generatorRowIdx; j < tileGrid.height - 1; j++)
                {
                    int nextRowIdx = j + 1;
                    
                    // The scan stops at the top row (j < height - 1) or at the first cell that
                    // cannot be refilled. Mold and blocker cells count as refillable, and
                    // GravityRefillInterval later skips them without giving them a new tile.
                    if (TileCanBeRefilled(columnIdx, nextRowIdx))
                    {
                        tileColumnsToFallCounts[i]++;
                    }
                    else
                    {
                        // break at first non-empty tile, so rest of the tiles are falling
                        break;
                    }
                }
            }

            // Falling tiles get their generated types in a list per generator; -1 means a regular tile still has to be generated.
            var generatedTileRefillTypes = new Dictionary<int, List<int>>();

            foreach (int key in tileColumnsToFallCounts.Keys)
            {
                generatedTileRefillTypes.Add(key, new List<int>());
                
                for(int i = 0; i < tileColumnsToFallCounts[key] ; i++)
                {
                    generatedTileRefillTypes[key].Add(-1);
                }
            }
            
            // Handle FTs separately
            if (tileGrid.levelSection.fallingTileController != null) {
                // Only generators with at least one refillable cell are offered to
                // ShouldGenerateFT, which returns the chosen generator through generator_i.
                int generator_i = -1;
                List<int> generator_js = new List<int>();

                // FT generation needs to take place before weighted refill
                foreach (int gIdx in tileColumnsToFallCounts.Keys)
                {
                    if (tileColumnsToFallCounts[gIdx] > 0)
                    {
                        generator_js.Add(gIdx);
                    }
                }
                
                bool shouldGenerateFT = tileGrid.levelSection.fallingTileController.ShouldGenerateFT(tileGrid, generator_js, out generator_i);
                
                //check for special cases
                if (shouldGenerateFT) {
                    if(generatedTileRefillTypes[generator_i].Count > 0) {
                        // Slot 0 is the cell directly above the generator, so the falling tile
                        // takes the first placeholder there instead of a weighted color.
                        generatedTileRefillTypes[generator_i][0] = FallingTileTypeId;
                    }
                }
            }
            
            // Now generate the tiles for all generators and their refill columns
            foreach (int generator_idx in tileColumnsToFallCounts.Keys)
            {
                int tilePositionIndexI = generator_idx % tileGrid.width; // horizontal position
                int tilePositionIndexJ = generator_idx / tileGrid.width; // vertical position

                if (tileColumnsToFallCounts[generator_idx] > 0)
                {
                    tweens.AddRange(GravityRefillInterval(tilePositionIndexI, tilePositionIndexJ, generatedTileRefillTypes[generator_idx]));
                }
            }

            totalRefills++;   

            if(tweens.Count > 0) {
                return new MultiTweener(tweens);
            }
            return null;
        }

        /// <summary>
        /// i is the column and generatorTilePositionJ is the generator's row. Slot j of refillInfo
        /// fills the cell at row generatorTilePositionJ + 1 + j. A -1 slot gets a weighted color, a
        /// FallingTileTypeId slot gets a falling tile, and mold or blocker cells keep their type.
        /// </summary>
        private List<Tweener> GravityRefillInterval(int i, int generatorTilePositionJ, List<int> refillInfo)
        {
            int refillSize = refillInfo.Count;
            List<Tweener> tweensToAdd = new List<Tweener>();
            MatchLogic matchLogic = tileGrid.levelSection.sectionController.matchLogic;
            GamePrefs gamePrefs = matchLogic.gamePrefs;

            //generate tiles for this interval
            for (int j = 0; j < refillSize; j++)
            {
                const int indexOffsetToPreventColumnShift = 1;

                int rowsAboveGeneratorTile = generatorTilePositionJ + indexOffsetToPreventColumnShift + j;
                int tileIdx = i + (rowsAboveGeneratorTile * tileGrid.width);

                int currentTileType = tileGrid.GetTileAtIdx(tileIdx);
                
                bool isMoldTile = currentTileType == MoldTile || MoldTileController.IsMold(currentTileType);
                bool isBlockerTile = TileGridResources.IsBlockerTile(currentTileType);
                
                // These cells were counted in the refill run but keep their content, so they get
                // no new type and no tween.
                bool wasTileGeneratedAlready = isMoldTile || isBlockerTile; 
                
                if (!wasTileGeneratedAlready)
                {
                    int newTileType;
                    // Passed to the gravity tween as the spawn distance. Regular tiles use the
                    // refill size; falling tiles replace it with their measured distance.
                    var spawnDistanceOffsetAsMultiplier = refillSize;

                    Util.PooledSprite sprite = tileGrid.GetTileSprite(tileIdx);

                    int xGridPosition = tileGrid.offsetX + i;
                    int yGridPosition = tileGrid.offsetY + rowsAboveGeneratorTile;

                    if (refillInfo[j] == FallingTileTypeId)
                    {
                        // handle FT tile generation
                        newTileType = FallingTileTypeId;
                        tileGrid.SetTile(tileIdx, newTileType, false);

                        // Due to the setting of a new tile type and position, the PooledSprite must be re-spawned.
                        if (sprite == null) {
                            tileGrid.UpdateTileSprite(tileIdx, newTileType);
                            sprite = tileGrid.GetTileSprite(tileIdx);
                        }

                        // reposition the sprite relative to the slime
                        SlimeBehavior slimeBehavior = tileGrid.levelSection.slimeBehavior;
                        // The falling tile starts from the slime's transform: its world position
                        // plus its rotated geometry offset. From there it moves column * tileSize
                        // along the sprite's right axis and (generator row + 1) * tileSize against
                        // its up axis.
                        var slimeBehaviWorldPosition = slimeBehavior.transform.position + (slimeBehavior.transform.rotation * slimeBehavior.GetSlimeGeometryOffset());
                        var targetPosition =  slimeBehaviWorldPosition + (sprite.transform.right * (i * TileGridResources.tileSize));
                        targetPosition -= sprite.transform.up * ((generatorTilePositionJ + 1) * TileGridResources.tileSize);
                        sprite.transform.position = targetPosition;
                        
                        var targetTileGridPosition = tileGrid.levelSection.WorldPositionForTile(xGridPosition, yGridPosition, false);
                        var differenceVec = sprite.transform.position - targetTileGridPosition;

                        // The distance from that start to the target grid cell, in whole tiles and
                        // truncated; for example, 2.7 tiles of travel gives 2.
                        spawnDistanceOffsetAsMultiplier = (int) (differenceVec.magnitude / TileGridResources.tileSize);
                    }
                    else
                    {
                        // handle typical tile generation
                        newTileType = GetWeightedRandomColorTile();
                        tileGrid.SetTile(tileIdx, newTileType, false);
                        tileGrid.levelSection.slimeBehavior.SetRefillTile(tileIdx, i, newTileType); // used for background refill color considerations

                        // Only ids below numColors feed the counts used to find weak colors.
                        if (newTileType < gamePrefs.numColors) {
                            UpdateTileColorGenAmounts(newTileType, ADD_TILE_COLORGEN_AMOUNT);
                        }

                        if (sprite != null)
                        {
                            // Starts the sprite refillSize + 1 rows away from its target row.
                            // Example: generator row 1, refillSize 2 and j 0 give a start of
                            // offsetY - 1 and a target row of offsetY + 2.
                            int yPos = tileGrid.offsetY + generatorTilePositionJ - refillSize + j;
                            sprite.transform.position = tileGrid.levelSection.WorldPositionForTile(xGridPosition, yPos, false);
                        }
                    }
                    
                    // Cells with no sprite still get their new type but produce no tween.
                    if (sprite != null) {
                        tileGrid.UpdateTileSprite(tileIdx, newTileType);

                        tweensToAdd.Add(tileGrid.GetTileGravityTween(sprite.transform, xGridPosition, yGridPosition, spawnDistanceOffsetAsMultiplier));
                    }
                }
            }

            return tweensToAdd;
        }

        /// <summary>
        /// A random tile is always drawn from GamePrefs first. It is returned only before the first
        /// refill has finished or on one-color levels. Otherwise the result comes from
        /// currentDropRates after they are adjusted for weak colors.
        /// </summary>
        private int GetWeightedRandomColorTile()
        {
            MatchLogic matchLogic = tileGrid.levelSection.sectionController.matchLogic;
            GamePrefs gamePrefs = matchLogic.gamePrefs;
            
            int retTile = gamePrefs.GenerateRandomTile();
            
            //how many refills before we start checking percentage
            if(totalRefills < MIN_REFILLS_FOR_WEIGHT || gamePrefs.numColors <= 1)
            {
                return retTile;
            }

            // Make list of weak color keys
            var weakColors = new List<int>();
            
            // Set int for number of weak colors and non-weak colors
            int weakColorNum = 0;
            int normalColorNum = 0;
            
            // Generate Percentages of each color
            foreach (KeyValuePair<int, int> colorGen in tileColorsGenerated)
            {
                int key = colorGen.Key;
                int value = colorGen.Value;
                
                // When nothing has been counted yet, 0/0 is NaN and the comparison below is false,
                // so no color is marked weak.
                float colorPercent = (float) value / totalColorsGenerated;

                if(colorPercent < weakTileColorThresholds[gamePrefs.numColors - 2]) //-2 because we want the index - 2 colors is index 0 etc
                {
                    // Example: on a 3-color level threshold index 1 is used, and a color with 5 of
                    // 100 tiles is weak when that threshold is above 0.05.
                    weakColors.Add(key);
                }
            }

            weakColorNum = weakColors.Count;
            normalColorNum = gamePrefs.numColors - weakColorNum;
            
            // With no weak colors the base rates come back. If every color is weak, the rates from
            // the previous pick stay in effect.
            if(weakColorNum == 0) {
                SetCurrentDropRatesToDefaults();
            } else if(weakColorNum == gamePrefs.numColors) { //this shouldn't be happening - thresholds are too high
                Debug.LogWarning("Weak color count is equal to level's color count. This shouldn't be happening - weak thresholds are too high!");
            } else {
                // Example: with 3 colors and only color 2 weak, idx is 1 and the override is
                // tileDropOverridePercentages[1][1]. If that value is 0.5, the two normal colors
                // share the remaining 0.5 in proportion to their base rates. With base rates of
                // 1/3 each, each gets (1/3) / (2/3) * 0.5 = 0.25, so the rates become 0.25, 0.25
                // and 0.5.
                int idx = gamePrefs.numColors - weakColorNum - 1;
                float overrideColorChance = tileDropOverridePercentages[weakColorNum][ idx ];
                float normalColorsTotalChance = 1.0f - (overrideColorChance * weakColorNum);
                float totalDefaultsOfNonOverrides = 0.0f;

                for(int i = 0; i < gamePrefs.numColors; i++)
                {
                    if(!weakColors.Contains(i))
                    {
                        totalDefaultsOfNonOverrides += tileDropBasePercentages[gamePrefs.numColors][i];
                    }
                }
                
                for(int i = 0; i < gamePrefs.numColors; i++)
                {
                    float prevValue = currentDropRates[i];
                    
                    if(weakColors.Contains(i))
                    {
                        currentDropRates[i] = overrideColorChance;
                    }
                    else
                    {
                        var normalizedNonOverrideColorChance = tileDropBasePercentages[gamePrefs.numColors][i] / totalDefaultsOfNonOverrides;
                        float newDrop = normalizedNonOverrideColorChance * normalColorsTotalChance;
                        currentDropRates[i] = newDrop;
                    }
                }
            }
            
            return GetTileIdForCurrentDropPercentages();
        }

        /// <summary>
        /// Lays the rates end to end over the range 0 to 1 in dictionary enumeration order and
        /// stores each range at its color key, so the keys must run from 0 to Count - 1. A uniform
        /// draw picks the first range that contains it. A shared boundary goes to the lower index,
        /// and a draw past the end of the last range (when the rates sum to less than 1) returns 0.
        /// Example: rates 0.25, 0.25 and 0.5 give the ranges [0, 0.25], [0.25, 0.5] and [0.5, 1],
        /// and a draw of 0.3 returns 1.
        /// </summary>
        private int GetTileIdForCurrentDropPercentages()
        {
            int ret = 0;

            // filling a list of ranges for 0 -> 1 so that we can use value to see what percentage range it falls into
            List<TileGenChanceRange> dropRateRanges = new List<TileGenChanceRange>();

            for (int i = 0; i < currentDropRates.Keys.Count; i++)
            {
                dropRateRanges.Add(new TileGenChanceRange(0, 0));
            }

            float r = 0.0f;

            foreach(KeyValuePair<int, float> kvp in currentDropRates)
            {
                var key = kvp.Key;
                float value = kvp.Value;
                
                dropRateRanges[key].from = r;
                dropRateRanges[key].to = r + value;
                r = dropRateRanges[key].to;
            }

            var percentage = UnityEngine.Random.Range(0f, 1f);
            
            for (int i = 0; i < dropRateRanges.Count; i++)
            {
                TileGenChanceRange range = dropRateRanges[i];
                
                if(range.from <= percentage && range.to >= percentage) {
                    ret = i;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// i is the column and j is the row within this grid. An empty cell counts only if it is
        /// inside the level's grid shape, so a run stops at a gap outside that shape. Mold and
        /// blocker cells count whatever their position.
        /// </summary>
        private bool TileCanBeRefilled(int i, int j)
        {
            int tileType = tileGrid.GetTileAtIdx(i + j * tileGrid.width);

            bool isMoldTile = tileType == MoldTile || MoldTileController.IsMold(tileType);
            bool isBlockerTile = TileGridResources.IsBlockerTile(tileType);
            
            bool isTileEmpty = tileType == NoTileType;
            bool isGridSquareAndEmpty = tileGrid.levelSection.IsTileGridSquare(tileGrid.offsetX + i, tileGrid.offsetY + j) && isTileEmpty;
            return isGridSquareAndEmpty || isMoldTile || isBlockerTile;
        }
        
        /// <summary>
        /// Ids outside the range 0 to globalPerLevelColorPresetCount - 1, such as -1 for an empty
        /// cell, change nothing.
        /// </summary>
        private void UpdateTileColorGenAmounts(int tileTypeID, int amount)
        {
            int max = App.StaticGameData.CharacterColorPresetCfg.globalPerLevelColorPresetCount;

            if (tileTypeID < max && tileTypeID >= 0)
            {
                if (!tileColorsGenerated.ContainsKey(tileTypeID))
                {
                    //shouldn't happen, but check for safety
                    tileColorsGenerated.Add(tileTypeID, 0);
                }

                tileColorsGenerated[tileTypeID] += amount;
                totalColorsGenerated += amount;
            }
        }

        /// <summary>
        /// Resizes the list to one threshold per color count from 2 up to
        /// globalPerLevelColorPresetCount, which is that count minus 1 entries. It trims from the
        /// end or repeats the last entry. Example: with 6 colors, a list of 7 loses 2 entries and a
        /// list of 3 gains 2 copies of its last value. Padding needs at least one existing entry.
        /// </summary>
        public static void CheckWeakTileThresholdPrefInconsistencies(ref List<float> weakThresholds)
        {
            int expectedSize = App.StaticGameData.CharacterColorPresetCfg.globalPerLevelColorPresetCount;

            if (weakThresholds.Count >= expectedSize)
            {
                int numToRemove = weakThresholds.Count - expectedSize + 1;
                weakThresholds.RemoveRange(weakThresholds.Count - numToRemove, numToRemove);
            }
            else if (weakThresholds.Count + 1 < expectedSize)
            {
                int numToAdd = expectedSize - (weakThresholds.Count + 1);
                for (int i = 0; i < numToAdd; i++)
                {
                    weakThresholds.Add(weakThresholds[weakThresholds.Count - 1]);
                }
            }
        }

        /// <summary>
        /// Brings both lists to totalColors - 1 entries. Base entry k is for k + 2 colors and must
        /// hold k + 2 values; missing values become 1 / (k + 2) and extra values are cut from the
        /// end. Example: with 4 colors, a 3-color entry of [0.5] becomes [0.5, 0.333, 0.333].
        /// </summary>
        public static void CheckTileDropRatePrefInconsistencies(ref List<List<float>> tileDropBasePercentages, ref List<List<float>> tileDropOverridePercentages)
        {
            int totalColors = App.StaticGameData.CharacterColorPresetCfg.globalPerLevelColorPresetCount;
            int maxRateAmounts = totalColors - 1;

            AdjustDropPercentageListSize(maxRateAmounts, ref tileDropBasePercentages);

            for (int dropKeyValue = 0; dropKeyValue < tileDropBasePercentages.Count; dropKeyValue++)
            {
                int expectedCount = dropKeyValue + 2;
                int actualCount = tileDropBasePercentages[dropKeyValue].Count;
                
                for (int listIndex = 0; listIndex < expectedCount; listIndex++)
                {
                    if (listIndex >= actualCount)
                    {
                        tileDropBasePercentages[dropKeyValue].Add(1f / expectedCount);
                    }
                }

                if (actualCount > expectedCount)
                {
                    int deltaCount = actualCount - expectedCount;
                    tileDropBasePercentages[dropKeyValue].RemoveRange(tileDropBasePercentages[dropKeyValue].Count - deltaCount, deltaCount);
                }
            }
            
            //above is for the base rates; below is for override rates
            
            int maxOverridePercentageAmounts = totalColors - 1;
            
            AdjustDropPercentageListSize(maxOverridePercentageAmounts, ref tileDropOverridePercentages);
            
            // Override entry w, stored at index w - 1, is for w weak colors and holds totalColors
            // - w values. This matches the lookup index numColors - w - 1 in
            // GetWeightedRandomColorTile. With 4 colors, one weak color needs 3 values and three
            // weak colors need 1.
            for (int overrideKeyValue = 1; overrideKeyValue <= maxOverridePercentageAmounts; overrideKeyValue++)
            {
                var requiredCount = totalColors - overrideKeyValue;
                var actualCount = tileDropOverridePercentages[overrideKeyValue-1].Count; //-1 to deal with index stuff
                
                for (int listIndex = 0; listIndex < requiredCount; listIndex++)
                {
                    if (listIndex >= actualCount)
                    {
                        tileDropOverridePercentages[overrideKeyValue-1].Add(1f / (float) requiredCount);
                    }
                }

                if (actualCount > requiredCount)
                {
                    int deltaCount = actualCount - requiredCount;
                    tileDropOverridePercentages[overrideKeyValue-1].RemoveRange(tileDropOverridePercentages[overrideKeyValue-1].Count - deltaCount, deltaCount);
                }
            }
        }

        /// <summary>
        /// Appended lists start empty; the caller's loops then fill them to the required length.
        /// </summary>
        private static void AdjustDropPercentageListSize(int validPercentageCount, ref List<List<float>> dropPercentages)
        {
            if (dropPercentages.Count > validPercentageCount)
            {
                int numToRemove = dropPercentages.Count - validPercentageCount;
                dropPercentages.RemoveRange(dropPercentages.Count - numToRemove, numToRemove);
            }
            else if (dropPercentages.Count < validPercentageCount)
            {
                int numToAdd = validPercentageCount - dropPercentages.Count;
                for (int i = 0; i < numToAdd; i++)
                {
                    dropPercentages.Add(new List<float>());
                }
            }
        }
    }
}
