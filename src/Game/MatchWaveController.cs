/*
 * Groups matches into waves keyed by the depth of each match's root, and runs end-of-wave work
 * when the depth changes or EndMatchWave is called. AddMatchToCurrentWave closes the previous wave
 * and opens another whenever a match arrives with a different depth. EndMatchWave fires the wave's
 * callbacks and lets every match in it clear neighboring background items. If any item is cleared,
 * the wave is ended again. currentWaveEnding marks that clearing as under way, so a match added
 * meanwhile does not end the wave a second time.
 */
using Game.Tiles;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Game
{
    public class MatchWaveController
    {
        /// <summary>
        /// Depth key of the wave being filled; -1 means no wave has started since the last Reset.
        /// </summary>
        private int currentMatchWave;
        private Dictionary<int, MatchWave> matchWaves;
        /// <summary>
        /// True from the start of CheckForTriggeredItems until EndMatchWave finishes.
        /// </summary>
        private bool currentWaveEnding;

        public MatchWaveController()
        {
            Reset();
        }

        public void Reset()
        {
            currentMatchWave = -1;
            currentWaveEnding = false;
            if(matchWaves == null)
            {
                matchWaves = new Dictionary<int, MatchWave>();
            }
            else
            {
                matchWaves.Clear();
            }
        }

        public bool MatchWaveInProgress()
        {
            return currentMatchWave > -1;
        }

        private void BeginMatchWave(MatchInfo matchInfo)
        {
            // The depth itself is the key, so a depth seen earlier reopens its existing wave,
            // keeping its matches and callbacks.
            currentMatchWave = matchInfo.matchRoot.depth;
            if (!matchWaves.ContainsKey(currentMatchWave)) { 
                matchWaves.Add(currentMatchWave, new MatchWave());
            }
        }

        public void AddMatchToCurrentWave(MatchInfo matchInfo)
        {
            // Contains compares against every match already in the wave, so a repeat of the same
            // MatchInfo is dropped.
            if (MatchWaveInProgress() && matchWaves[currentMatchWave].matchInfos.Contains(matchInfo))
            {
                //Prevent duplicate matchs from being added. Could happen if a null move is created where a swap occurs.
                return;
            }
            // A match at a new depth closes the old wave first, except while that wave's triggered
            // items are being cleared.
            if (currentMatchWave != matchInfo.matchRoot.depth)
            {
                if (!currentWaveEnding)
                {
                    EndMatchWave();
                }
                BeginMatchWave(matchInfo);
            }

            // Ensures the entry exists even when the depth already equals currentMatchWave but no
            // wave was created for it.
            if (!matchWaves.ContainsKey(currentMatchWave))
            {
                BeginMatchWave(matchInfo);
            }
            matchWaves[currentMatchWave].matchInfos.Add(matchInfo);
        }

        public MatchWave GetCurrentMatchWave()
        {
            if (MatchWaveInProgress())
            {
                return matchWaves[currentMatchWave];
            }
            return null;
        }

        /// <summary>
        /// Returns the depth key of the current wave, or -1 when none, not a number of waves.
        /// </summary>
        public int GetCurrentMatchWaveCount()
        {
            return currentMatchWave;
        }

        public void AddCallbackForCurrentWave(UnityAction<MatchWave> onCompleteCallback)
        {
            // With no wave open, the callback is dropped silently.
            if (!matchWaves.ContainsKey(currentMatchWave))
            {
                return;
            }
            MatchWave wave = matchWaves[currentMatchWave];
            wave.OnMatchWaveCompleted += onCompleteCallback;
        }

        public void EndMatchWave()
        {
            if (!MatchWaveInProgress())
            {
                return;
            }
            // Reached through the first match's grid; emptying this set lets the next pass trigger
            // the same cells again.
            if (matchWaves[currentMatchWave].matchInfos.Count > 0)
            {
                matchWaves[currentMatchWave].matchInfos[0].tileGrid.levelSection.itemsClearedThisWave.Clear();
            }

            if (matchWaves[currentMatchWave].OnMatchWaveCompleted != null)
            {
                matchWaves[currentMatchWave].OnMatchWaveCompleted.Invoke(matchWaves[currentMatchWave]);
            }
            CheckForTriggeredItems(currentMatchWave);
            currentWaveEnding = false;
        }

        private void CheckForTriggeredItems(int matchWave)
        {
            // Iterates a copy, so matches added to the wave while items clear do not alter the
            // loop.
            List<MatchInfo> matchInfos = new List<MatchInfo>();
            foreach (MatchInfo info in matchWaves[matchWave].matchInfos)
            {
                matchInfos.Add(info);
            }
            currentWaveEnding = true;
            bool waveEnded = false;
            if (matchInfos.Count > 0)
            {
                foreach (MatchInfo match in matchInfos)
                {
                    if(TriggerClearedItemsOnTileGrid(match))
                    {
                        waveEnded = true;
                    }
                }
            }
            // Any cleared block ends the wave again, recursing while each pass clears at least one
            // block.
            if (waveEnded)
            {
                EndMatchWave();
            }
        }

        /// <summary>
        /// Trigger any cleared items by a match. This will clear items in neighboring tiles around a match if they're suppose to be
        /// cleared when neighboring tiles are matched.
        /// </summary>
        public bool TriggerClearedItemsOnTileGrid(MatchInfo match)
        {
            TileGrid tileGrid = match.tileGrid;
            BgLayer backgroundLayer = tileGrid.levelSection.backgroundLayer;
            // Root position with the grid offset added; rootTileIndex subtracts the offset again,
            // giving matchRoot.x + matchRoot.y * width in the same local indexing as matchIndices.
            int matchRootX = match.matchRoot.x + match.tileGrid.offsetX;
            int matchRootY = match.matchRoot.y + match.tileGrid.offsetY;
            int rootTileIndex = matchRootX - tileGrid.offsetX + (matchRootY - tileGrid.offsetY) * tileGrid.width;
            bool blocksCleared = false;

            foreach (int tileIndex in match.matchIndices)
            {
                // The root tile, and every tile of a Blob match, never triggers neighbors.
                if (tileIndex != rootTileIndex && match.type != MatchInfo.MatchType.Blob)
                {
                    // Example: width 8, offsets (2, 3), index 19 gives x = 2 + 3 = 5 and y = 3 + 2
                    // = 5.
                    int x = tileGrid.offsetX + tileIndex % tileGrid.width;
                    int y = tileGrid.offsetY + tileIndex / tileGrid.width;

                    BgBlock bgBlock = backgroundLayer.GetClearableItemBlockAt(x, y);
                    if (bgBlock != null)
                    {
                        int tilesIndexForBg = (x + y * backgroundLayer.width);
                        // Add returns false for a cell already triggered since the last
                        // EndMatchWave, so each background cell clears at most once per pass.
                        if (tileGrid.levelSection.itemsClearedThisWave.Add(tilesIndexForBg))
                        {
                            // The trigger records the offset root position and a depth one past
                            // the match root.
                            int triggerDepth = match.matchRoot.depth + 1;
                            bgBlock.trigger = new ParentTrigger(matchRootX, matchRootY, triggerDepth);
                            bgBlock.OnClear();
                            blocksCleared = true;
                        }
                    }
                }
            }
            return blocksCleared;
        }
    }
}
