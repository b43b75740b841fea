/*
 * Builds a corner-based autotile atlas from a source tile sheet. GetVFlippedTexture mirrors the
 * sheet's rows. GetIntermediateTexture copies blocks from the flipped sheet's grid into a 16-by-2
 * strip ordered by tile index. GetTransformedTexture then fills a 16-by-16 grid of cells, one per
 * 8-bit neighborhood value, each from four corner blocks picked by GetTileIdxForCorner. Every copy
 * is scaled by the two private size fields, which must hold pixel sizes before any step runs, and
 * GetPixel needs a readable source, which IsTextureReadable tests; GenerateTexture only logs an
 * error.
 */
using UnityEngine;

namespace Util {
	public class TileTextureGenerator : MonoBehaviour {
		public Texture2D sourceTexture;

		#region Static configuration data
		// Tile indices
		const int TILE_CORNER    = 0;
		/// <summary>
		/// Each base is the first of four slots, one per corner, so a tile index is base plus
		/// corner number 0 to 3; TILE_FULL is a single slot and also the strip's width in blocks.
		/// </summary>
		const int TILE_HORIZONTAL = 4;
		const int TILE_VERTICAL  = 8;
		const int TILE_CHIPPED   = 12;
		const int TILE_FULL      = 16;

		/// <summary>
		/// Neighbor n has bit value mask[n], so a neighborhood is an 8-bit value from 0 to 255.
		/// </summary>
		static int[] mask = new int[] { 1, 2, 4, 8, 16, 32, 64, 128 };

		/// <summary>
		/// For corner n the bits tested are xNeighbors[n], yNeighbors[n] and the diagonal
		/// cNeighbors[n]; corner 0 tests neighbors 3, 1 and 0.
		/// </summary>
		static int[] xNeighbors = new int[] { 3, 4, 3, 4 };
		static int[] yNeighbors = new int[] { 1, 1, 6, 6 };
		static int[] cNeighbors = new int[] { 0, 2, 5, 7 };
		#endregion

		/// <summary>
		/// Edge length in pixels of one block in the source grid and the strip, and of each corner
		/// block placed in an output cell.
		/// </summary>
		private int intermediateTextureSize;
		/// <summary>
		/// Edge length in pixels of one output cell; the output is 16 cells on each side.
		/// </summary>
		private int destinationTextureSize;

		// Use this for initialization
		void Start () {
		}

		// Called from the Unity editor
		public void GenerateTexture() {
			Debug.LogError ("This function can only be run from the Unity editor.");
		}

		/// <summary>
		/// Neighborhood 11 sets bits 0, 1 and 3: corner 0 has all three and gets TILE_FULL (16),
		/// while corner 1 lacks neighbor 4 but has 1, giving TILE_VERTICAL + 1 = 9.
		/// </summary>
		int GetTileIdxForCorner(int cornerNum, int neighborhood) {
			int xNeighbor = (int)xNeighbors[cornerNum];
			int yNeighbor = (int)yNeighbors[cornerNum];
			int cNeighbor = (int)cNeighbors[cornerNum];

			bool hasX = (neighborhood & mask[ (int) xNeighbor ]) != 0;
			bool hasY = (neighborhood & mask[ (int) yNeighbor ]) != 0;
			bool hasC = (neighborhood & mask[ (int) cNeighbor ]) != 0;

			if(hasX && hasY) {
				return hasC ? TILE_FULL : TILE_CHIPPED + cornerNum;
			} else if(hasX) {
				return TILE_HORIZONTAL + cornerNum;
			} else if(hasY) {
				return TILE_VERTICAL + cornerNum;
			} else {
				return TILE_CORNER + cornerNum;
			}
		}

		void CopyTileToPosition(Texture2D generatedTexture, Texture2D intermediateTexture, int cornerNum, int dstIdx) {
			// The destination index doubles as the neighborhood value, so cell n shows the tiles
			// for neighborhood n.
			int tileIdx = GetTileIdxForCorner(cornerNum, dstIdx);
			
			// Calculate source position for intermediateTexture
			int srcX = ((int) tileIdx % (int) TILE_FULL) * intermediateTextureSize;
			int srcY = ((int) tileIdx / (int) TILE_FULL) * intermediateTextureSize;
			
			// Calculate destination position for transformed
			int dstX = (dstIdx % (int) TILE_FULL) * destinationTextureSize + (cornerNum % 2) * intermediateTextureSize;
			// Index 16 reads from strip row 1, column 0, where the full tile sits; dstIdx 11 with
			// corner 3 lands in cell column 11, row 0, one block right and one block up.
			int dstY = (dstIdx / (int) TILE_FULL) * destinationTextureSize + (int) (cornerNum / 2) * intermediateTextureSize;

			// Copy from intermediate to destination
			for(int y = 0; y < intermediateTextureSize; y++) {
				for(int x = 0; x < intermediateTextureSize; x++) {
					Color color = intermediateTexture.GetPixel(srcX + x, srcY + y);
					generatedTexture.SetPixel(dstX + x, dstY + y, color);
				}
			}
		}

		// Returns a new texture that is the vertical flip of input
		Texture2D GetVFlippedTexture(Texture2D input) {
			Texture2D retVal = new Texture2D(input.width, input.height, TextureFormat.ARGB32, false);
			retVal.filterMode = FilterMode.Point;
			
			// Essentially swap rows
			for(int y = 0; y < input.height; y++) {
				// Row y goes to height − 1 − y, so with height 4 row 0 becomes row 3.
				int flippedY = input.height - 1 - y;
				
				for(int x = 0; x < input.width; x++) {
					retVal.SetPixel(x, flippedY, input.GetPixel(x, y));
				}
			}
			
			retVal.Apply();
			return retVal;
		}

		// Returns a new texture, 16 tiles wide and 2 tiles high, holding the source tiles
		// rearranged by tile index
		Texture2D GetIntermediateTexture(Texture2D flippedTexture) {
			// Slots 0 to 15 fill row 0 and the full tile takes row 1, column 0, matching the index
			// arithmetic in CopyTileToPosition.
			Texture2D intermediateTexture = new Texture2D(intermediateTextureSize * (int) TILE_FULL, intermediateTextureSize * 2, TextureFormat.ARGB32, false);
			intermediateTexture.filterMode = FilterMode.Point;

			// Copy the flat border pieces
			CopyTile(flippedTexture, 0, 0, intermediateTexture, 0, 0);
			CopyTile(flippedTexture, 1, 0, intermediateTexture, 1, 0);
			CopyTile(flippedTexture, 2, 0, intermediateTexture, 2, 0);
			CopyTile(flippedTexture, 3, 0, intermediateTexture, 3, 0);
			
			// Copy the horizontal edging pieces
			CopyTile(flippedTexture, 0, 1, intermediateTexture, 4, 0);
			// One source block fills two slots, so the corners along one side share the same
			// piece.
			CopyTile(flippedTexture, 0, 1, intermediateTexture, 5, 0);
			CopyTile(flippedTexture, 1, 1, intermediateTexture, 6, 0);
			CopyTile(flippedTexture, 1, 1, intermediateTexture, 7, 0);
			
			// Copy the vertical edging pieces
			CopyTile(flippedTexture, 2, 1, intermediateTexture, 8, 0);
			CopyTile(flippedTexture, 3, 1, intermediateTexture, 9, 0);
			CopyTile(flippedTexture, 2, 1, intermediateTexture, 10, 0);
			CopyTile(flippedTexture, 3, 1, intermediateTexture, 11, 0);

			// Copy the corner pieces to the side
			CopyTile(flippedTexture, 0, 2, intermediateTexture, 12, 0);
			CopyTile(flippedTexture, 1, 2, intermediateTexture, 13, 0);
			CopyTile(flippedTexture, 2, 2, intermediateTexture, 14, 0);
			CopyTile(flippedTexture, 3, 2, intermediateTexture, 15, 0);

			// Copy the full tile
			CopyTile(flippedTexture, 0, 3, intermediateTexture, 0, 1);
			
			intermediateTexture.Apply();
			return intermediateTexture;
		}

		// Returns a new texture that is organized into tile corners
		Texture2D GetTransformedTexture(Texture2D intermediateTexture) {
			// Square output, 16 cells wide and high, enough for all 256 neighborhoods.
			int textureSize = (int)(destinationTextureSize * TILE_FULL);
			Texture2D transformed = new Texture2D(textureSize, textureSize, TextureFormat.ARGB32, false);

			// Transform the texture
			for(int neighborhood = 0; neighborhood < (TILE_FULL * TILE_FULL); neighborhood++) {
				// Each of the four corners of a cell is copied separately.
				for(int i = 0; i < 4; i++) {
					CopyTileToPosition(transformed, intermediateTexture, i, neighborhood);
				}
			}
			
			// Apply uploads the SetPixel changes so the texture shows them.
			transformed.Apply();
			return transformed;
		}

		// Copies a tile from source to target
		void CopyTile(Texture2D source, int sx, int sy, Texture2D target, int tx, int ty) {
			// Grid coordinates are in blocks and become pixels here.
			int srcX = sx * intermediateTextureSize;
			int srcY = sy * intermediateTextureSize;
			
			int destX = tx * intermediateTextureSize;
			int destY = ty * intermediateTextureSize;
			
			for(int y = 0; y < intermediateTextureSize; y++) {
				for(int x = 0; x < intermediateTextureSize; x++) {
					Color color = source.GetPixel(srcX + x, srcY + y);
					target.SetPixel(destX + x, destY + y, color);
				}
			}
		}

		bool IsTextureReadable(Texture2D textureAsset) {
			try {
				// GetPixel throws UnityException when the texture is not readable, which is what
				// the catch turns into false.
				Color c = textureAsset.GetPixel(0,0);
			}
			catch (UnityException) {
				return false;
			}
			
			return true;
		}
	}

}
