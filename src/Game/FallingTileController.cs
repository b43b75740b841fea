/*
 * Manages the falling tiles of one level section. It places the initial ones from a spawner layer,
 * decides on each gravity pass whether a generator tile emits a new one, and detects, queues and
 * animates those that reach the bottom and drop out. Two counters are shared across these methods:
 * generation stops once totalFTGeneratedDuringGame reaches the section's fixed amount, and it is
 * forced whenever totalFTDroppedOut has caught up with it. Each dropout is queued as a
 * PendingFTDropout whose gravity tween, on finishing, starts a shake, slide and fade sequence;
 * UpdateFTDropouts advances these every frame until the queue is empty. InitDropoutSprites must
 * run before any dropout is shifted, and CleanUp returns its sprites to the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using App;
using Util;
using Util.Tweens;
using Game;
using Game.Tiles;
using Game.Goals;

namespace Game
{
	public class FallingTileController
	{
		/// <summary>
		/// Filled only by AddFTGenerator and read by ShouldGenerateFT; a grid with no entry here
		/// never generates tiles through ShouldGenerateFT.
		/// </summary>
		private Dictionary<TileGrid, Dictionary<int,int>> sectionFTGenerators; // tg -> (tileIdx -> generatorTileId) dictionary
		private LevelSection levelSection;
        /// <summary>
        /// Dropouts whose gravity tween has not finished, or whose dropout animation is still
        /// running; entries are removed by UpdateFTDropouts.
        /// </summary>
        private List<PendingFTDropout> pendingFTDropouts;
        /// <summary>
        /// One hidden placeholder per grid cell, indexed x + y * width; null until
        /// InitDropoutSprites runs.
        /// </summary>
        private List<PooledSprite> dropoutSprites;
        /// <summary>
        /// Generated counts both initial and generated tiles; dropped out is raised by
        /// CheckForTileDropOut. When the two are equal, ShouldGenerateFT forces generation.
        /// </summary>
        private int totalFTGeneratedDuringGame, totalFTDroppedOut;


        // ------------------------------------------------------------------------
        public FallingTileController( LevelSection levelSection, TileGrid tg )
		{
			this.levelSection = levelSection;
            this.totalFTGeneratedDuringGame = 0;
            this.totalFTDroppedOut = 0;

			this.sectionFTGenerators = new Dictionary<TileGrid, Dictionary<int, int>>();
            this.pendingFTDropouts = new List<PendingFTDropout>();
		}


        public void InitDropoutSprites( TileGrid tg ) // creates placeholder sprite objects allocating them in pooling list
        {
            int width = tg.width;
            int height = tg.height;
            int spritesCnt = width * height;
            dropoutSprites = new List<PooledSprite> (spritesCnt);
            // A list created with only a capacity still has Count 0, so it is filled with nulls
            // first; otherwise the indexed assignment below would throw.
            dropoutSprites.AddRange( Enumerable.Repeat( (PooledSprite)null, spritesCnt ) );

            for( int y = 0; y < tg.height; y++ )
            {
                for (int x = 0; x < tg.width; x++)
                {
                    int idx = x + y * tg.width;
                    // Grid-local x and y are shifted by the grid offset into level coordinates, so
                    // each sprite sits over its cell.
                    PooledSprite tileSprite = levelSection.SpawnPooledSprite( null, TileGridResources.LocalPositionForTile( tg.offsetX + x, tg.offsetY + y, false ), 10 );
                    // The sprite is transparent and inactive until
                    // ShiftDownExistingPendingFTDropouts shows it and sets it to white.
                    tileSprite.spriteRendererComponent.color = Color.clear;
                    dropoutSprites[idx] = tileSprite;
                    tileSprite.gameObject.SetActive( false );                                        
                }
            }
        }


        public void CleanUp() // cleanup and pool placeholder sprites
        {
            // Guards the case where InitDropoutSprites was never called.
            if( dropoutSprites != null ) 
            {
                dropoutSprites.ForEach( (spriteObj) => {
                    levelSection.DestroyPooledSprite( spriteObj );
                });
            } 
        }


		/// <summary>
		/// Creates the inner dictionary for a grid on first use. Dictionary.Add throws if the same
		/// tileIdx is registered twice for one grid.
		/// </summary>
		public void AddFTGenerator( TileGrid tg, int tileIdx, int generatorTileID )
		{
			if (!this.sectionFTGenerators.ContainsKey (tg)) 
			{
				this.sectionFTGenerators.Add (tg, new Dictionary<int, int> ());
			}

			this.sectionFTGenerators [tg].Add (tileIdx, generatorTileID);
		}


		/// <summary>
		/// Reads the tile currently stored at the index, so the result depends on the grid's
		/// present contents rather than on sectionFTGenerators.
		/// </summary>
		public static bool IsFTGenerator( TileGrid tg, int tileIdx )
		{
			int tileID = tg.GetTileAtIdx (tileIdx); 
			if (tileID == (int)SpecialBlock.SpecialBlockIDs.GeneratorFT10 ||
			   tileID == (int)SpecialBlock.SpecialBlockIDs.GeneratorFT25 ||
			   tileID == (int)SpecialBlock.SpecialBlockIDs.GeneratorFT40 ||
			   tileID == (int)SpecialBlock.SpecialBlockIDs.GeneratorFT50) 
			{
				return true;
			}
			return false;
		}


		/// <summary>
		/// Each registered generator rolls against its own odds. A generator counts only if it
		/// succeeds and its index is in viableGenerators. One of these is then chosen at random,
		/// and the generated counter goes up by one. For example, if index 12 (GeneratorFT25)
		/// succeeds but index 15 is not viable, the method sets generatorIdx = 12 and returns true.
		/// At most one tile is generated per call.
		/// </summary>
		public bool ShouldGenerateFT( TileGrid tg, List<int> viableGenerators, out int generatorIdx )
		{
			generatorIdx = -1;

			if (!this.sectionFTGenerators.ContainsKey (tg))
				return false;

			// The cap includes the tiles placed at start, because SpawnInitialFallingTilesFromInts
			// seeds this counter. Once the cap is reached, nothing is generated even if every tile
			// has dropped out.
			if (this.totalFTGeneratedDuringGame >= levelSection.sectionPrefs.bringDownFixedFTAmount)
				return false;

			Dictionary<int, int> generators = this.sectionFTGenerators [tg];
			List<int> activationIdxs = new List<int>();

			foreach ( int genIdx in generators.Keys )
			{
				int genTileID = generators [genIdx];

				bool shouldGen = false;
				switch ((SpecialBlock.SpecialBlockIDs)genTileID) 
				{
				case SpecialBlock.SpecialBlockIDs.GeneratorFT10: // 1/10
					shouldGen = (UnityEngine.Random.Range( 0, 10 ) == 0);
					break;
				case SpecialBlock.SpecialBlockIDs.GeneratorFT25:
					// Range(0, 4) yields 0 to 3, so this is a 1-in-4 chance.
					shouldGen = (UnityEngine.Random.Range( 0, 4 ) == 0);
					break;
				case SpecialBlock.SpecialBlockIDs.GeneratorFT40:
					int rand = UnityEngine.Random.Range(0, 5); // 2/5
					shouldGen = (rand == 0 || rand == 1);
					break;
				case SpecialBlock.SpecialBlockIDs.GeneratorFT50: // 1/2
					// Matching 1 instead of 0 gives the same 1-in-2 chance.
					shouldGen = (UnityEngine.Random.Range( 0, 2 ) == 1);
					break;
				}
					
				// This check does not depend on the generator. When it holds (for example 0 == 0
				// at the start with no initial tiles), every viable generator activates, and one
				// is still picked at random below.
				if (this.totalFTDroppedOut == this.totalFTGeneratedDuringGame) // all falling tiles are gone, we need to repopulate
					shouldGen = true;
				
				if (shouldGen && viableGenerators.Contains( genIdx )) // only generates when there's a path going into its idx
					activationIdxs.Add (genIdx);
			}

			if (activationIdxs.Count > 0) 
			{ // pick randomly from the activated FT generators, if any
				// The integer Range excludes its upper bound, so randIdx is always a valid index.
				int randIdx = UnityEngine.Random.Range (0, activationIdxs.Count);
				generatorIdx = activationIdxs [randIdx];
				totalFTGeneratedDuringGame++;
				return true;
			} 
			else 
				return false;		
		}


		/// <summary>
		/// Writes the count of tiles dropped out in the latest gravity pass as the goal delta for
		/// BringDownFallingTiles. This replaces any earlier entry for that goal type. The goal
		/// controller is then notified for that goal alone.
		/// </summary>
		public static void CheckFTsBroughtDown( LevelSection levelSection )
		{
            levelSection.clearResults.goalAmountDeltas[GoalType.BringDownFallingTiles] = new List< int >() { levelSection.gravityResult.tilesDroppedOut.Count };
			GoalController gc = levelSection.sectionController.matchLogic.goalController;
		    gc.OnClearTiles( levelSection, levelSection.clearResults, (int)GoalType.BringDownFallingTiles );
		}


		/// <summary>
		/// Walks the layer in background-layer coordinates. It turns each cell into a grid index by
		/// subtracting the grid offset. For example, with a background 12 wide, a grid offset of
		/// (1,2) and a grid width of 10, cell (3,4) reads layer index 51 and writes grid index 22.
		/// The layer data must hold at least backgroundLayer width × height entries.
		/// </summary>
		public void SpawnInitialFallingTilesFromInts( TileGrid tg, BgLayer backgroundLayer, List<int> ftSpanwerLayerData ) // init ft's and generators while filtering potential initial ft's based on pref value
        {
		    if (ftSpanwerLayerData == null || ftSpanwerLayerData.Count == 0)
                return;

            List<int> freeTileIdxs = new List<int> ();
		    int currentFTCnt = 0;
		    int targetFTAmount = tg.levelSection.sectionPrefs.totalFTAmountAtStart;

		    // With a start target of zero or less, the layer is ignored completely, including
		    // FTSpawner markers.
		    if (targetFTAmount > 0) 
		    {
                for (int y = 0; y < backgroundLayer.height ; y++)
                {
                    for (int x = 0; x < backgroundLayer.width; x++)
                    {
                        int idx = x + y * backgroundLayer.width;
                        int offsetX = x - tg.offsetX;
                        int offsetY = y - tg.offsetY;
                        int tileidx = offsetX + offsetY * tg.width;

                        if (ftSpanwerLayerData[idx] == (int)SpecialBlock.SpecialBlockIDs.FTSpawner)
                        {
                            tg.SetTile(tileidx, (int)SpecialBlock.SpecialBlockIDs.FallingTile, false);
                            currentFTCnt++;
					    }
                        if (ftSpanwerLayerData[idx] == (int)SpecialBlock.SpecialBlockIDs.PossibleFTSpawner)
					    {
                            freeTileIdxs.Add (tileidx);
					    }
                    }
                }

		        // Example: target 5 with 2 fixed FTSpawner tiles means up to 3 more are placed at
		        // random free tiles. Fixed tiles are placed even if they exceed the target.
		        int amountToFillAfterAtStart = targetFTAmount - currentFTCnt;
                // Seeding the counter with the fixed tiles makes them count toward
                // bringDownFixedFTAmount in ShouldGenerateFT.
                this.totalFTGeneratedDuringGame = currentFTCnt;

                if (targetFTAmount > currentFTCnt) 
                {
			        for (int i = 0; i < amountToFillAfterAtStart; ++i) 
			        {
				        // If there are fewer PossibleFTSpawner cells than needed, the start amount
				        // is simply not reached.
				        if (freeTileIdxs.Count == 0)
					        break;

				        int randIdx = UnityEngine.Random.Range (0, freeTileIdxs.Count);
				        tg.SetTile (freeTileIdxs[randIdx], (int)SpecialBlock.SpecialBlockIDs.FallingTile, false);
                        this.totalFTGeneratedDuringGame++;
				        // Removing the chosen candidate ensures no cell gets a tile twice.
				        freeTileIdxs.RemoveAt (randIdx);
			        }
		        }
		    }
		}


		// no tile generation happens at the hole creation time, so we need to create new tiles on holes when backgroundlayer dictates it
		public bool CheckForTileDropOut( TileGrid tg, int tileIdx, List<int> tiles, List<PooledSprite> tileSprites, ref int gravOffset, GravityAnimResult gravityResult )
		{
            // destIdx is where the tile lands after falling gravOffset rows. For example, with
            // width 8, tileIdx 20 and gravOffset 2, destIdx is 36.
            int tileID = tiles[tileIdx];
            int destIdx = tileIdx + gravOffset * tg.width;

            if (tileID == (int)SpecialBlock.SpecialBlockIDs.FallingTile && tg.IsMostBottomNonEmptyBgTile( destIdx )) 
            {
                // gravOffset is passed by ref, so the caller sees the tile falling one row
                // further, past the bottom background tile. The landing index is recorded for
                // CheckFTsBroughtDown.
                gravOffset++;
                this.totalFTDroppedOut++;
                gravityResult.tilesDroppedOut.Add(destIdx);

                return true;
			}

			return false;
		}


        /// <summary>
        /// The new entry keeps the sprite at destIdx and the gravity tween; its constructor hooks
        /// StartDropout to that tween's finish.
        /// </summary>
        public void AddPendingFTDropout( TileGrid tg, int tileIdx, int tileID, int destIdx, List<PooledSprite> tileSprites, Tweener gravityTweener, List<Tweener> allGravityTweens, GravityAnimResult gravityResult )
		{
			int column = tileIdx % tg.width;
            PendingFTDropout pfd = new PendingFTDropout( tg, tileIdx, tileID, column, destIdx, tileSprites [destIdx], gravityTweener );

            // Shifting first keeps the new entry from being pushed down along with the older ones
            // in the same column.
            ShiftDownExistingPendingFTDropouts( tg, tileSprites, tileIdx, allGravityTweens, gravityResult );
		    this.pendingFTDropouts.Add( pfd );
		}


        /// <summary>
        /// For each queued dropout in the same column as tileIdx, moves its destination one row
        /// lower and shows its start cell's placeholder sprite at the position saved when it was
        /// queued. It then builds a tween one row longer and swaps it into both tween lists so the
        /// longer fall runs instead. For example, with width 8 and tileIdx 19, the column is 3, so
        /// a pending entry at tileIdx 3 is shifted.
        /// </summary>
        private void ShiftDownExistingPendingFTDropouts( TileGrid tg, List<PooledSprite> tileSprites, int tileIdx, List<Tweener> allGravityTweens, GravityAnimResult gravityResult )
        {
            int column = tileIdx % tg.width; 
            for( int i = 0; i < this.pendingFTDropouts.Count; ++i ) 
            {
                if( this.pendingFTDropouts[ i ].column == tileIdx % tg.width ) 
                {
                    PendingFTDropout old = this.pendingFTDropouts[i];
                    int newDestIdx = old.destIdx + tg.width; // one level further down that its former destination

                    // new dropout object at the old destidx
                    Vector3 globalPos = old.spriteObjPos;
                    // The placeholder is looked up by the pending entry's start index, not by its
                    // destination.
                    PooledSprite oldSprite = dropoutSprites[old.tileIdx];

                    oldSprite.gameObject.SetActive(true);
                    oldSprite.transform.position = globalPos;
                    oldSprite.spriteRendererComponent.color = Color.white;

                    // generate new gravity tween for tile (one step further calculated) and check/update it with current tweeners (so it dropouts deeper)
                    int newX = column + tg.offsetX;
                    // newY is the start row in level coordinates. Adding the raised drop height
                    // gives the target row. For example, a height of 2 becomes 3, and the tween
                    // runs to start row + 3.
                    int newY = (old.tileIdx / tg.width) + tg.offsetY;
                    gravityResult.tileDropHeights [old.tileIdx]++;
                    int tilesDropped = gravityResult.tileDropHeights[old.tileIdx];
                    Tweener updatedGravTweener = tg.GetTileGravityTween ( oldSprite.transform, newX, newY + tilesDropped, tilesDropped);

                    List<Tweener> tileGravityTweens = gravityResult.tileIdxToGravityTweeners[old.tileIdx]; // update tile -> tweeners list first
                    int idx = tileGravityTweens.IndexOf (old.gravityTweener);
                    tileGravityTweens [idx] = updatedGravTweener;
                    // Replacing the tween in the combined list as well means whatever runs
                    // allGravityTweens runs the longer tween.
                    idx = allGravityTweens.IndexOf (old.gravityTweener); // tileGravityTweens is a subset of allGravityTweens
                    allGravityTweens [idx] = updatedGravTweener;

                    // update tile sprite for ft
                    TileGridResources.UpdateTileSprite( oldSprite, old.tileID );
                    tg.UpdateTileSprite( old.tileIdx, old.tileID );

                    // Building a new entry registers StartDropout on the new tween's finish and
                    // keeps the shifted destination.
                    PendingFTDropout pending = new PendingFTDropout ( tg, old.tileIdx, old.tileID, old.column, newDestIdx, oldSprite, updatedGravTweener );
                    this.pendingFTDropouts[i] = pending;
                }
            }
        }


		/// <summary>
		/// Walks backwards so RemoveAt does not skip the following entry. Returns whether any
		/// dropouts are still queued.
		/// </summary>
		public bool UpdateFTDropouts() 
		{
			bool hasPendingFTDropouts = HasPendingFTDropouts();
			if (hasPendingFTDropouts) 
			{
				for (int i = (this.pendingFTDropouts.Count - 1); i >= 0; --i) 
				{
					PendingFTDropout dropout = this.pendingFTDropouts [i];
					if (dropout.Update ()) 
					{
						this.pendingFTDropouts.RemoveAt (i);
					}
				}
			}

			return HasPendingFTDropouts ();
		}


		public bool HasPendingFTDropouts()
		{
			return (this.pendingFTDropouts.Count > 0);
		}


		/// <summary>
		/// State for one tile that will leave the board. Its dropout animation starts only when its
		/// gravity tween finishes.
		/// </summary>
		public class PendingFTDropout
		{
			public TileGrid tg;
            public int column, tileID, tileIdx, destIdx;
            public Vector3 spriteObjPos;
            public PooledSprite tileObj;
            private Tweener dropoutTweener;
			public Tweener gravityTweener;
								
			public PendingFTDropout( TileGrid tg, int tileIdx, int tileID, int column, int destIdx, PooledSprite tileObj, Tweener gravityTweener ) 
			{
				this.tg = tg;
                this.tileIdx = tileIdx;
                this.tileID = tileID;
				this.destIdx = destIdx;
				this.column = column;
				this.tileObj = tileObj;
                this.gravityTweener = gravityTweener;
                // Saved at construction; ShiftDownExistingPendingFTDropouts places the placeholder
                // sprite here when this dropout is pushed deeper.
                this.spriteObjPos = tileObj.transform.position;

				this.gravityTweener.SetOnFinish( this.StartDropout );
				this.dropoutTweener = null;
			}
						

			/// <summary>
			/// Plays a 0.5 s shake, then a 0.4 s slide 30 units down and a 0.3 s fade to alpha 0 in
			/// parallel. Positions are read when the gravity tween has finished, so they start from
			/// the landing spot.
			/// </summary>
			public void StartDropout()
			{
				Tweener shakeDown = new PingPongPositionTweener ( this.tileObj.transform, this.tileObj.transform.position + new Vector3 (0, 0.5f) );
				shakeDown.SetDuration ( 0.5f );
				
				Tweener moveOut = new PositionTweener ( this.tileObj.transform, this.tileObj.transform.position + new Vector3 ( 0, -30f ) );
				moveOut.SetEasingCurve ( Tweener.EasingCurve.IN_OUT_EXPONENTIAL );
				moveOut.SetDuration ( 0.4f );
				
				Tweener tileFade = new FloatTweener ( 1f, 0f, (float alpha) => 
				{
					this.tileObj.spriteRendererComponent.SetAlpha( alpha );
				}, false );
				tileFade.SetDuration ( 0.3f );
							
				this.dropoutTweener = new SequenceTweener (
					shakeDown,
					new MultiTweener (
						moveOut,
						tileFade
						)
					);
				this.dropoutTweener.SetOnFinish( OnDropoutFinish );
				this.dropoutTweener.Start();
			}

			
			/// <summary>
			/// Returns false until StartDropout has created the sequence. It returns true on the
			/// call in which the sequence becomes done, which lets UpdateFTDropouts remove the
			/// entry.
			/// </summary>
			public bool Update()
			{
				if( this.dropoutTweener != null && !this.dropoutTweener.IsDone ) 
				{
					this.dropoutTweener.Update();
					if( this.dropoutTweener.IsDone ) 
						return true;
				}
				return false;
			}


            private void OnDropoutFinish()
            {
            }
		}
		
	}
}
