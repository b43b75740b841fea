/*
 * Shows match hints while a train path is dragged and clears them as the train moves. On each path
 * change OnTrainLineChanged hides light shafts on tiles no piece covers, spawns or updates shafts
 * under the train's pieces, forwards the path to TMPCharacterManager and plays a hint sound scaled
 * by how many shafts are shown. During movement each step goes to the character manager, then
 * shafts on reached tiles are hidden. Shafts stay tracked until their OnComplete callback removes
 * them, and a PlayerPrefs flag, falling back to base game prefs, switches the previewer on or off.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using App;

namespace Game {
    public class TrainMatchPreviewer  {
        /// <summary>
        /// Tracked light shafts keyed by linear tile index, (x - offsetX) + (y - offsetY) * width.
        /// </summary>
        private Dictionary<int, PreviewerLightShafts> highlightedTiles;

        private LevelSection levelSection;

        /// <summary>
        /// PlayerPrefs key holding 1 for on and 0 for off.
        /// </summary>
        public static readonly string MatchPreviewOnPlayerPrefsKey = "MatchPreviewOn";

        private TMPCharacterManager trainMatchPreviewCharCtrl;

        public TrainMatchPreviewer(LevelSection levelSection)
        {
            this.levelSection = levelSection;
            highlightedTiles = new Dictionary<int, PreviewerLightShafts>();

            trainMatchPreviewCharCtrl = new TMPCharacterManager( levelSection );
        }

        /// <summary>
        /// Forgets all tracked shafts and deactivates the preview characters.
        /// </summary>
        public void Reset()
        {
            highlightedTiles.Clear();
            if ( trainMatchPreviewCharCtrl != null )
            {
                trainMatchPreviewCharCtrl.Reset();
            }
        }

        public TMPCharacterManager TrainMatchPreviewController
        {
            get
            {
                return trainMatchPreviewCharCtrl;
            }
        }

        /// <summary>
        /// Order matters: stale shafts are hidden before current ones are shown again, and the
        /// sound runs last because it counts the updated Shown and Dimmed states.
        /// </summary>
        public void OnTrainLineChanged(PathDotDisplayModule pathline, Train draggedTrain, List< int[] > trainMoves)
        {
            CheckExpiredHighlights(draggedTrain, trainMoves);
            CheckNewHighlights(draggedTrain, trainMoves);

            trainMatchPreviewCharCtrl.OnPathDragUpdate( pathline, draggedTrain, trainMoves );

            PlayAssociatedSound();
        }

        int lastTilesDimmed = 0;
        int lastTilesHighlighted = 0;

        /// <summary>
        /// progress = min(shown * 0.25, 0.74): one shown shaft gives 0.25, two give 0.5, three or
        /// more give 0.74. The event restarts only when the shown count changed; otherwise just its
        /// parameter is updated.
        /// </summary>
        void PlayAssociatedSound()
        {
            int dimmedShafts = 0;
            int highlightedShafts = 0;
            foreach ( var item in highlightedTiles.Values )
            {
                if ( item.Dimmed )
                {
                    dimmedShafts++;
                }

                if ( item.Shown )
                {
                    highlightedShafts++;
                }
            }

            float progress = Mathf.Min(highlightedShafts * 0.25f, 0.74f);

            if ( highlightedShafts != lastTilesHighlighted )
            {
                StaticGameData.FMODManager.GetStaticEvent("event:/In_Game_FX/Tile_Hint").SetParameter("Progress", progress).Start();
            }
            else 
            {
                StaticGameData.FMODManager.GetStaticEvent("event:/In_Game_FX/Tile_Hint").SetParameter("Progress", progress);
            }

            lastTilesHighlighted = highlightedShafts;
            lastTilesDimmed = dimmedShafts;
        }

        /// <summary>
        /// A shaft is kept if its tile is one of the last trainPieces.Count moves; indices before
        /// the path start are skipped when the path is shorter than the train. Without a dragged
        /// train every shaft is hidden. Hidden shafts stay in the map until LightShaftFXCompleted
        /// removes them.
        /// </summary>
        void CheckExpiredHighlights(Train draggedTrain, List< int[] > trainMoves)
        {
            foreach (var item in highlightedTiles)
            {
                // find whether this shaft is desired
                bool found = false;
                if ( draggedTrain != null )
                {
                    for ( int i = 0; i < draggedTrain.trainPieces.Count; i++ )
                    {
                        int idxRev = (trainMoves.Count - 1) - i;
                        if ( idxRev < 0 )
                        {
                            continue;
                        }
                        int[] pos = trainMoves[idxRev];
                        var grid = levelSection.sectionTileGrid;
                        int tileIdx = pos[ 0 ] - grid.offsetX + (pos[ 1 ] - grid.offsetY) * grid.width;
                        if ( tileIdx == item.Key )
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if ( !found )
                {
                    PreviewerLightShafts previewerLightShafts = item.Value;
                    previewerLightShafts.Hide();
                    previewerLightShafts.CancelDim();
                }
            }
        }

        /// <summary>
        /// Piece i pairs with move Count - 1 - i, so piece 0 sits on the last move. tileCoin is the
        /// grid's value under the move and also serves as an index into tileColors.
        /// </summary>
        void CheckNewHighlights(Train draggedTrain, List< int[] > trainMoves)
        {
            // if the train exists, and has a selection we can even begin
            if ( draggedTrain != null )
            {
                for ( int i = 0; i < draggedTrain.trainPieces.Count; i++ )
                {
                    // get last move - index
                    int idxRev = (trainMoves.Count - 1) - i;
                    if ( idxRev < 0 )
                    {
                        continue;
                    }

                    int[] pos = trainMoves[idxRev];
                    var grid = levelSection.sectionTileGrid;
                    int tileIdx = pos[ 0 ] - grid.offsetX + (pos[ 1 ] - grid.offsetY) * grid.width;
                    // grid
                    int tileCoin = levelSection.sectionTileGrid.GetTileAt( pos[ 0 ] - levelSection.sectionTileGrid.offsetX, pos[ 1 ] - levelSection.sectionTileGrid.offsetY );
                    // train
                    TrainPiece trainPiece = draggedTrain.trainPieces[i];
                    int tileSelection = trainPiece.tile;

                    // Pieces with any of these three properties light up whatever the colour
                    // below.
                    bool trueLineBomb = trainPiece.HasSpecialProperty( TrainPiece.SpecialProperties.MatchAnyColor ) || trainPiece.HasSpecialProperty( TrainPiece.SpecialProperties.HorizontalLineBomb ) || trainPiece.HasSpecialProperty( TrainPiece.SpecialProperties.VerticalLineBomb );

                    // check if we need to create a new lightshaft for this specific tileIdx
                    if ( !highlightedTiles.ContainsKey( tileIdx ) )
                    {
                        // For a new tile: a value outside tileColors gets no shaft, a colour match
                        // or one of those pieces gets a shown shaft, and a mismatch gets a dimmed
                        // shaft (delayedReveal).
                        bool belowColor = tileCoin != tileSelection;
                        bool delayedReveal = false;

                        // existing tile below the piece?
                        bool preCheck = (tileCoin < 0 || tileCoin >= TileGridResources.tileColors.Count);
                        if ( preCheck || (belowColor && !trueLineBomb) )
                        {
                            if ( !preCheck && belowColor )
                            {
                                delayedReveal = true;
                            }
                            else 
                            {
                                continue;
                            }
                        }

                        Color light = TileGridResources.tileColors[ tileCoin ];
                        // Spawned at the move's tile coordinates and tinted with the colour of the
                        // grid tile below, not the piece's.
                        GameObject lightShaftFX = (GameObject)FXManager.Get().SpawnPreviewerBillyJeanAt( pos[ 0 ], pos[ 1 ], light );
                        PreviewerLightShafts previewerLightShafts = lightShaftFX.GetComponent<PreviewerLightShafts>();

                        // adjust visual cues on this end
                        if ( !delayedReveal )
                        {
                            previewerLightShafts.ShowUp();
                            previewerLightShafts.CancelDim();
                        }
                        else 
                        {
                            previewerLightShafts.Dim();
                        }

                        highlightedTiles.Add( tileIdx, previewerLightShafts );
                        // Removal from the map happens only through this callback.
                        previewerLightShafts.OnComplete = LightShaftFXCompleted;
                    }
                    // we already have a light shaft for this tile, update its state as necessary
                    else 
                    {
                        // An existing shaft is shown again when the piece now over it matches or
                        // is one of the special pieces; otherwise it is hidden and dimmed.
                        bool isSelection = tileCoin == draggedTrain.trainPieces[i].tile || trueLineBomb;
                        if ( isSelection )
                        {
                            highlightedTiles[tileIdx].ShowUp();
                        }
                        else 
                        {
                            highlightedTiles[tileIdx].Hide();
                            highlightedTiles[tileIdx].Dim();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides and undims every tracked shaft; entries stay in the map until their completion
        /// callbacks fire.
        /// </summary>
        public void CancelAllHighlights()
        {
            List< int > keysToRemove = new List<int>();
            foreach ( KeyValuePair<int, PreviewerLightShafts> item in highlightedTiles )
            {
                PreviewerLightShafts previewerLightShafts = item.Value;
                previewerLightShafts.Hide();
                previewerLightShafts.CancelDim();
            }
        }

        /// <summary>
        /// Searches by value because the shaft doesn't carry its key. -1 means it isn't tracked,
        /// for example after Reset emptied the map; then nothing changes and its callback stays
        /// set.
        /// </summary>
        void LightShaftFXCompleted(PreviewerLightShafts lightShaftFX)
        {
            int keyForLightShaft = -1;

            foreach (KeyValuePair<int, PreviewerLightShafts> item in highlightedTiles )
            {
                if ( item.Value == lightShaftFX )
                {
                    keyForLightShaft = item.Key;
                    break;
                }
            }

            if ( keyForLightShaft != -1 )
            {
                lightShaftFX.OnComplete = null;
                highlightedTiles.Remove( keyForLightShaft );
            }
        }

        public void OnTrainMoveStart()
        {
            trainMatchPreviewCharCtrl.OnTrainMoveStart();
        }

        public void OnTrainMovementUpdate(Train train, List< int[] > trainMoves, int idx)
        {
            // Characters are updated before shafts.
            trainMatchPreviewCharCtrl.OnTrainMovementUpdate(train, trainMoves, idx);
            DisableHighlightsForReachedTiles(train, trainMoves, idx);
        }

        /// <summary>
        /// idx is the move the head has reached and piece i sits on move idx - i, so idx 5 with
        /// three pieces covers moves 5, 4 and 3. For each tracked shaft, a matching or special
        /// piece on its tile hides it, and any piece on its tile cancels its dim.
        /// </summary>
        void DisableHighlightsForReachedTiles(Train train, List< int[] > trainMoves, int idx)
        {
            foreach ( var item in highlightedTiles )
            {
                int tileIdx = item.Key;
                for ( int i = 0; i < train.trainPieces.Count; i++ )
                {
                    TrainPiece trainPiece = train.trainPieces[i];
                    int idxRev = idx - i;
                    if ( idxRev < 0 )
                    {
                        continue;
                    }

                    int[] pos = trainMoves[idxRev];
                    var grid = levelSection.sectionTileGrid;
                    int moveTileIdx = pos[ 0 ] - grid.offsetX + (pos[ 1 ] - grid.offsetY) * grid.width;
                    // grid
                    int tileCoin = levelSection.sectionTileGrid.GetTileAt( pos[ 0 ] - levelSection.sectionTileGrid.offsetX, pos[ 1 ] - levelSection.sectionTileGrid.offsetY );

                    bool trueLineBomb = trainPiece.HasSpecialProperty( TrainPiece.SpecialProperties.MatchAnyColor ) || trainPiece.HasSpecialProperty( TrainPiece.SpecialProperties.HorizontalLineBomb ) || trainPiece.HasSpecialProperty( TrainPiece.SpecialProperties.VerticalLineBomb );

                    // tile was hit?
                    if ( trainPiece.tile == tileCoin || trueLineBomb )
                    {
                        if ( moveTileIdx == tileIdx )
                        {
                            PreviewerLightShafts onTileFX = item.Value;
                            onTileFX.Hide();
                        }
                    }

                    // tile was passed by
                    if ( moveTileIdx == tileIdx )
                    {
                        PreviewerLightShafts onTileFX = item.Value;
                        onTileFX.CancelDim();
                    }
                }
            }
        }

        public Vector3 GetOffsetForLinePathTip()
        {
            return trainMatchPreviewCharCtrl.GetOffsetForLinePathTip();
        }

        /// <summary>
        /// Logs every tracked tile index, separated by spaces.
        /// </summary>
        void DEBUGPrintOutHighlightedTiles()
        {
            string str = string.Empty;
            foreach (var item in highlightedTiles)
            {
                str += (item.Key ) + " ";
            }

            Debug.Log("Tiles: " + str);
        }

        /// <summary>
        /// A stored PlayerPrefs value wins, any non-zero value meaning on; without one the base
        /// game prefs flag decides.
        /// </summary>
        public static bool PreviewerEnabled()
        {
            bool enabled = true;
            if ( PlayerPrefs.HasKey( MatchPreviewOnPlayerPrefsKey ) )
            {
                enabled = PlayerPrefs.GetInt( MatchPreviewOnPlayerPrefsKey ) == 0 ? false : true;
            }
            else 
            {
                enabled = StaticGameData.baseGamePrefs.enableTrainPreviewer;
            }
            return enabled;
        }

        /// <summary>
        /// Writes both the in-memory flag and the PlayerPrefs key and saves at once, so later
        /// PreviewerEnabled calls read the stored value.
        /// </summary>
        public static void EnablePreviewer(bool enable)
        {
            StaticGameData.baseGamePrefs.enableTrainPreviewer = enable;
            PlayerPrefs.SetInt( MatchPreviewOnPlayerPrefsKey, enable ? 1 : 0 );
            PlayerPrefs.Save();
        }
    }

}
