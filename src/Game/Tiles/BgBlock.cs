/*
 * Describes background blocks and regular tile blocks, and carries their per-instance state.
 * BgBlockInfo holds the shared flags for a background block type and is built by chaining setters,
 * while BlockInfo holds fixed properties for a tile number. A BgBlock pairs one info object with
 * optional callbacks, which its On methods invoke only when set, plus a trigger and a grid
 * position. BgBlockHP counts remaining hits and steps a block's sprite frame down as hits are
 * taken.
 */
using System.Linq;
using Game.Tiles.Components;
using UnityEngine;
using UnityEngine.Events;
using Util;
using UnityEngine.EventSystems;

namespace Game.Tiles
{
    /// <summary>
    /// Every flag starts false and sprite starts null. Each setter returns the same instance, so a
    /// definition can be written as one chain, e.g. new BgBlockInfo().Passable().BlockExplosions().
    /// </summary>
    public class BgBlockInfo
    {
        public BgBlockType blockType;
        public bool passable;
        public bool interactive;
        public bool interruptMove;
        public bool clearSensitive;
        public bool clearableItem;
        public bool modifier;
        public bool connected;

        public bool blockExplosions;
        public bool blockItemSpawns;

        public Sprite sprite;

        public ItemPrefs.ItemProperties itemProperties;

        public BgBlockInfo()
        {
        }

        public BgBlockInfo Passable(bool val = true)
        {
            passable = val;
            return this;
        }

        public BgBlockInfo Interactive(bool val = true)
        {
            interactive = val;
            return this;
        }

        public BgBlockInfo InterruptMove(bool val = true)
        {
            interruptMove = val;
            return this;
        }

        public BgBlockInfo Sprite(Sprite val)
        {
            sprite = val;
            return this;
        }

        public BgBlockInfo ClearSensitive(bool val = true)
        {
            clearSensitive = val;
            return this;
        }

        public BgBlockInfo ClearableItem(bool val = true)
        {
            clearableItem = val;
            return this;
        }

        public BgBlockInfo Modifier(bool val = true)
        {
            modifier = val;
            return this;
        }

        public BgBlockInfo Connected(bool val = true)
        {
            connected = val;
            return this;
        }

        public BgBlockInfo BlockExplosions(bool val = true)
        {
            blockExplosions = val;
            return this;
        }

        public BgBlockInfo BlockItemSpawns(bool val = true)
        {
            blockItemSpawns = val;
            return this;
        }

        /// <summary>
        /// Looks up the item's properties by name in itemPrefs.
        /// </summary>
        public BgBlockInfo ItemProperties(ItemPrefs itemPrefs, string itemName)
        {
            itemProperties = itemPrefs.GetPropertiesForItem(itemName);
            return this;
        }
    }

    public class BlockInfo
    {
        public int tileNumber;
        public int spriteNumber;
        /// <summary>
        /// Unlike BgBlockInfo, passability, gravity and backing default to true, and both blocking
        /// flags default to false.
        /// </summary>
        public bool passable = true;
        public bool affectedByGravity = true;
        public bool hasBacking = true;

        public bool blocksExplosions;
        public bool blocksItemSpawns;

        public BlockInfo(int tileNumber, int spriteNumber, bool passable = true, bool affectedByGravity = true, bool hasBacking = true, bool blocksExplosions = false, bool blocksItemSpawns = false)
        {
            this.tileNumber = tileNumber;
            this.spriteNumber = spriteNumber;
            this.passable = passable;
            this.affectedByGravity = affectedByGravity;
            this.hasBacking = hasBacking;
            this.blocksExplosions = blocksExplosions;
            this.blocksItemSpawns = blocksItemSpawns;
        }
    }

    public class BgBlock : Components.BlockComponentManager
    {
        /// <summary>
        /// The flood-fill matcher sets this on clearable item blocks to point at the match origin
        /// in global coordinates.
        /// </summary>
        public ParentTrigger trigger;
        public BgBlockInfo blockInfo;
        public UnityAction<TrainPiece> onTrainStartMove, onTrainEndMove, onTrainPreSlide, onTrainPostSlide, onTrainTouch;
        public UnityAction<float> onClearProximity; //passes clear radius to delegated method
        public UnityAction onClear;
        public UnityAction onTrigger;
        public UnityAction<TrainPiece> onTrainClear; //passes triggering trainpiece to delegated method

        /// <summary>
        /// Stays -1 until a position is assigned.
        /// </summary>
        public int x = -1, y = -1; //these are here in order to conveniently allow a bg blocks to know it's own location on the grid

        public Util.PooledObject spriteObj;

        public BgBlock(TileGrid tg, BgBlockInfo blockInfo) : base(tg)
        {
            this.blockInfo = blockInfo;
        }

        /// <summary>
        /// Falls back to the EmptySquare info when the type has no entry, so blockInfo is set for
        /// any type as long as EmptySquare is registered.
        /// </summary>
        public BgBlock(TileGrid tg, BgBlockType blockType) : base(tg)
        {
            BgBlockInfo val;
            if (TileGridResources.bgBlockProperties.TryGetValue(blockType, out val))
            {
                blockInfo = val;
            }
            else
            {
                blockInfo = TileGridResources.bgBlockProperties[BgBlockType.EmptySquare];
            }
        }

        public void OnTrainStartMove(TrainPiece train)
        {
            if (onTrainStartMove != null)
            {
                onTrainStartMove(train);
            }
        }
        public void OnTrainEndMove(TrainPiece train)
        {
            if (onTrainEndMove != null)
            {
                onTrainEndMove(train);
            }
        }
        public void OnTrainPreSlide(TrainPiece train)
        {
            if (onTrainPreSlide != null)
            {
                onTrainPreSlide(train);
            }
        }
        public void OnTrainPostSlide(TrainPiece train)
        {
            if (onTrainPostSlide != null)
            {
                onTrainPostSlide(train);
            }
        }

        public void OnTrainTouch(TrainPiece train)
        {
            if (onTrainTouch != null)
            {
                onTrainTouch(train);
            }
        }
        public void OnClearProximity(float distance)
        {
            if (onClearProximity != null)
            {
                onClearProximity(distance);
            }
        }

        public virtual void OnClear()
        {
            if (onClear != null)
            {
                onClear();
            }
        }

        /// <summary>
        /// Prefers the train-specific handler; when none is set, the plain clear handler runs
        /// instead, and with neither set nothing happens.
        /// </summary>
        public virtual void OnTrainClear(TrainPiece trainPiece){
            if(onTrainClear != null){
                onTrainClear(trainPiece);
            }else if(onClear != null){
                onClear();
            }
        }



		//runs when a block is "changed" eg. a FlowerBlock upgrade
		//!! but NOT if it's just affected by a clear proximity eg. a GlassBlock takes damage instead
        public void OnTrigger()
        {
            if (onTrigger != null)
            {
                onTrigger();
            }
        }


    }

    /// <summary>
    /// Counts remaining hits for a block whose sprite number drops by one for each point of damage
    /// taken.
    /// </summary>
    public class BgBlockHP
    {
        int blockID;
        int hp;
        int initialHP;


        public BgBlockHP(int hp, int blockID, BgBlock block)
        {
            this.hp = hp;
            this.initialHP = hp;
            this.blockID = blockID;
        }

        public int HP
        {
            get
            {
                return hp;
            }
        }

        /// <summary>
        /// Does nothing at zero HP. Each hit removes one point and, if a sprite is given, shows
        /// frame blockID minus damage taken, or -1 once HP reaches zero. Example: blockID 40 and
        /// initial HP 3 give frames 39, 38, then -1.
        /// </summary>
        public void DecreaseHP(PooledObject blockSprite)
        {
            if (hp == 0)
            {
                return;
            }

            hp = Mathf.Max(0, hp - 1);
            if (blockSprite != null)
            {
                if (hp == 0)
                {
                    TileGridResources.UpdateTileSprite(blockSprite, -1);
                }
                else
                {
                    TileGridResources.UpdateTileSprite(blockSprite, blockID - (initialHP - hp));
                }
            }
        }
    }
}
