/*
 * Abstract base for a tile grid drawn as a child of a section view. The constructor builds a
 * RectTransform object and a sprite pool under the section, and subclasses supply sprite updates,
 * JSON serialization and rect clearing. Screen points are mapped into the grid's local space and
 * divided by the tile size to give column i and row j, with rows counting downward. Cells live in
 * flat arrays indexed row by row.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Util;

namespace LevelDesigner
{
	public abstract class Grid	// abstract class for grid types
	{

		public  GameObject          gameObject;
        public  SectionViewLogic    sectionViewLogic;
        protected Util.SpritePool    spritePool;
        
        public int  width;
        public int  height;
        public float offsetX;
        public float offsetY;
        public int  sortingOrder;
        protected bool visible = true;

        protected  Placeable.Type placeableType;

        public Grid (SectionViewLogic sectionViewLogic, int width, int height, Placeable.Type placeableType, int sortingOrder = 0) {
            this.sectionViewLogic = sectionViewLogic;
            this.width = width;
            this.height = height;
            this.placeableType = placeableType;
            this.sortingOrder = sortingOrder;

            // The grid's local origin is its top-left corner, so shifting it left by half the
            // width and up by half the height centres the grid on the section; for width 8 and
            // height 6 the offset is (-4, 3) tiles.
            this.offsetX = -(float)width/2.0f;
            this.offsetY =  height/2.0f;
            gameObject = new GameObject("Grid");
            RectTransform tileGridTransform = gameObject.AddComponent<RectTransform>();
            tileGridTransform.SetParent(sectionViewLogic.transform, false);
            tileGridTransform.localPosition = (new Vector3(offsetX, offsetY)) * Game.TileGridResources.tileSize;

            spritePool = new SpritePool(4096, tileGridTransform);
        }

        public int[] GridPositionUnderMouse() {
            Vector2 localPosition;
            bool found = RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)gameObject.transform, Input.mousePosition, Camera.main, out localPosition);
            if (found) {
                int mouseI =  Mathf.FloorToInt(localPosition.x /  Game.TileGridResources.tileSize);
                // Local y is negated because rows grow downward from the top-left origin; flooring
                // turns a point at (2.5, -1.2) tiles into cell (2, 1), and a point just left of
                // the grid into i = -1, which InBounds rejects.
                int mouseJ = Mathf.FloorToInt(-localPosition.y / Game.TileGridResources.tileSize);

                return new int[2] { mouseI, mouseJ };
            }

            // Null when the screen point cannot be mapped onto the grid's plane, so callers must
            // check before indexing.
            return null;
        }

        public float[] GridFloatPositionUnderMouse() {
            return GridFloatPositionAtScreenPosition (Input.mousePosition);
        }

        public float[] GridFloatPositionAtScreenPosition(Vector2 screenPosition) {
            Vector2 localPosition;
            bool found = RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)gameObject.transform, screenPosition, Camera.main, out localPosition);
            if (found) {
                // Same mapping as GridPositionUnderMouse but without flooring, so the fractional
                // position inside a cell is kept.
                return new float[2] { localPosition.x / Game.TileGridResources.tileSize, -localPosition.y / Game.TileGridResources.tileSize };
            }
            
            return null;
        }
			
        public virtual Vector3 EdgeBlockPlaceableIDToGridPlacementOffset(int placeableId, bool top) {
            return Vector3.zero;
        }

        public abstract void UpdateSprites();

        public abstract Dictionary<string,object> SerializeToJSONDict();

        public abstract void ClearToolModifierInRect(int[] rect);

        public bool Visible {
            get { return this.visible; }
            set {
                // Only a real change touches the GameObject, so assigning the current value again
                // does nothing.
                if (this.visible != value) {
                    this.visible = value;
                    this.gameObject.SetActive(value);
                }
            }
        }

        public bool InBounds(int[] pos) { return InBounds(pos[0],pos[1]); }
        public bool InBounds(int i, int j) { return (i >= 0 && j >= 0 && i < width && j < height); }
        /// <summary>
        /// Row-major: with width 8, cell (3, 2) maps to 3 + 2*8 = 19; callers check InBounds first,
        /// since an out-of-range i lands in another row, e.g. (8, 0) gives the same index as (0,
        /// 1).
        /// </summary>
        protected int Idx(int i, int j) { return i + j * width; }
        protected int Idx(int[] pos) { return Idx(pos[0],pos[1]); }

        public bool IsActiveLayer(ActiveLayerState activeLayerState , bool selected) {

            // The grid counts as active when the mode is All, when the mode is Visible and the
            // grid is shown, or when the mode is Selected and the caller passes selected as true.
            if (activeLayerState == ActiveLayerState.All || (activeLayerState == ActiveLayerState.Visible && Visible) || (activeLayerState == ActiveLayerState.Selected && selected))
                return true;

            return false;
        }

        public Placeable.Type GetGridPlaceableType() {
            return placeableType;
        }
			
	}

}
