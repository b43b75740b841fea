namespace Game {
	using UnityEngine;

public class SlimeMeshUtility
{
	
	/// <summary>
	/// Indices into neighborList. The code relies on these exact values, so do not renumber them.
	/// </summary>
	public const byte BTM_LEFT = 0;
	public const byte BTM = 1;
	public const byte BTM_RIGHT = 2;
	public const byte LEFT = 3;
	public const byte RIGHT = 4;
	public const byte TOP_LEFT = 5;
	public const byte TOP = 6;
	public const byte TOP_RIGHT = 7;

	/// <summary>
	/// The atlas is read as 8 columns by 4 rows. The x and y passed to setUVOffsets give a cell's
	/// left and top edges, so x is 0..7 and y is 1..4: SlimeBehavior.AddSingleQuad spans the cell
	/// down from y. For example, (4,3) maps to (0.5, 0.75).
	/// </summary>
	public const float twidth = 1f / 8;
	public const float theight = 1f / 4;

	/// <summary>
	/// The max vertex offset when squaring a corner(corners can square up to
	/// 2 grid tiles)
	/// </summary>
	private const float maxVertexOffset = 1.414f;

    /// <summary>
    /// neighborList is indexed by the BTM_LEFT..TOP_RIGHT constants and needs at least 8 entries.
    /// cornerOffsets needs 4 and is written in place, only for lone diagonal neighbours, so it
    /// should come from GetCornerOffsets first. The result holds one atlas offset per corner, in
    /// the same corner order as GetCornerOffsets.
    /// </summary>
    public static Vector2[] GetCornerUVs(bool[] neighborList, Vector2[] cornerOffsets)
    {
        Vector2[] UVOffsets = new Vector2[4];

        //for opitimzation purposes, we pass the cornerOffsets array in to be mildly changed
        float offsetModifier = 1;

		// LEFT
		if(neighborList[LEFT])
		{
			// RIEGHT
			if(neighborList[RIGHT])
			{
				// TOP
				if(neighborList[TOP])
				{

					// BOTTOM - ALL FOUR NEIGHBORS SIDES
					if(neighborList[BTM])
					{
						// NO CORNERS
						setUVOffsets(UVOffsets, 5, 3, 0); //BTM_LEFT
	                    setUVOffsets(UVOffsets, 4, 3, 1); //BTM_RIGHT
						setUVOffsets(UVOffsets, 4, 4, 2); //TOP_RIGHT
	                    setUVOffsets(UVOffsets, 5, 4, 3); //TOP_LEFT

						// Caclulate the inner corners if they don't have neighbors
						if(!neighborList[TOP_LEFT])
							setUVOffsets(UVOffsets, 7, 1, 0); //has inner corners on bottom right

						if(!neighborList[TOP_RIGHT])
							setUVOffsets(UVOffsets, 7, 1, 1); //bottom left

						if(!neighborList[BTM_RIGHT])
							setUVOffsets(UVOffsets, 7, 1, 2); // top left

						if(!neighborList[BTM_LEFT])
							setUVOffsets(UVOffsets, 7, 1, 3); //top right


					}
					else // BOTTOM is empty
					{
						// The whole-tile call sets all four corners first. The per-corner calls
						// that follow override single corners, so these calls must stay in this
						// order.
						setUVOffsets(UVOffsets, 4, 1); // has inner corners on top
						setUVOffsets(UVOffsets, 5, 3, 0); //BTM_LEFT
	                    setUVOffsets(UVOffsets, 4, 3, 1); //BTM_RIGHT

						if(!neighborList[TOP_LEFT])
							setUVOffsets(UVOffsets, 7, 1, 0); //has inner corners on bottom right

						if(!neighborList[TOP_RIGHT])
							setUVOffsets(UVOffsets, 7, 1, 1); //bottom left


						if(neighborList[BTM_RIGHT])
							setUVOffsets(UVOffsets, 4, 2, 2); // top left

						if(neighborList[BTM_LEFT])
							setUVOffsets(UVOffsets, 4, 2, 3); //top right

					}

				} //END of TOP
				else // Top is Empty - but other neighbors are fine
				{

					// BOTTOM
					if(neighborList[BTM])
					{
                        setUVOffsets(UVOffsets, 4, 1); // has inner corners on top

                        setUVOffsets(UVOffsets, 4, 4, 2); //TOP_RIGHT
						setUVOffsets(UVOffsets, 5, 4, 3); //TOP_LEFT

						if(neighborList[TOP_LEFT])
							setUVOffsets(UVOffsets, 4, 2, 0); //has inner corners on bottom right

						if(neighborList[TOP_RIGHT])
							setUVOffsets(UVOffsets, 4, 2, 1); //bottom left


						if(!neighborList[BTM_RIGHT])
							setUVOffsets(UVOffsets, 7, 1, 2); // top left

						if(!neighborList[BTM_LEFT])
							setUVOffsets(UVOffsets, 7, 1, 3); //top right

					}
					else // BOTTOM IS EMPTY
					{
                        setUVOffsets(UVOffsets, 5, 1); // has inner corners on top

                        if(neighborList[TOP_LEFT])
							setUVOffsets(UVOffsets, 4, 2, 0); //has inner corners on bottom right

						if(neighborList[TOP_RIGHT])
							setUVOffsets(UVOffsets, 4, 2, 1); //bottom left


						if(neighborList[BTM_RIGHT])
							setUVOffsets(UVOffsets, 4, 2, 2); // top left

						if(neighborList[BTM_LEFT])
							setUVOffsets(UVOffsets, 4, 2, 3); //top right

					} 

				}

			} //END of RIGHT
			else // RIGHT IS EMPTY
			{
				// TOP
				if(neighborList[TOP])
				{
                    // BOTTOM
                    if (neighborList[BTM])
					{
                        setUVOffsets(UVOffsets, 6, 2);

						// No inner corners
                        setUVOffsets(UVOffsets, 5, 3, 0); //BTM_LEFT
						setUVOffsets(UVOffsets, 5, 4, 3); //TOP_LEFT
						
						if(!neighborList[TOP_LEFT])
							setUVOffsets(UVOffsets, 7, 1, 0); //has inner corners on bottom right


						if(!neighborList[BTM_LEFT])
							setUVOffsets(UVOffsets, 7, 1, 3); //top right

						if(neighborList[TOP_RIGHT])
							setUVOffsets(UVOffsets, 5, 2, 1); //bottom left

						if(neighborList[BTM_RIGHT])
							setUVOffsets(UVOffsets, 5, 2, 2); // top left

					}
					else // BOTTOM is empty
					{
                        setUVOffsets(UVOffsets, 5, 3);

                        if(!neighborList[TOP_LEFT])
							setUVOffsets(UVOffsets, 7, 3, 0); //has inner corners on bottom right

						if(neighborList[TOP_RIGHT])
							setUVOffsets(UVOffsets, 7, 3, 1); //bottom left


						if(neighborList[BTM_LEFT])
							setUVOffsets(UVOffsets, 7, 3, 3); //top right

						if(neighborList[BTM_RIGHT])
						{
							cornerOffsets[2].x = 1;
							cornerOffsets[2].y = -1;
							// Sqrt of the corner's own magnitude: (1,-1) has magnitude about
							// 1.414, so the corner is scaled by about 1.189 and pushed out
							// diagonally. Any earlier value in cornerOffsets[2] is overwritten
							// first.
							offsetModifier = Mathf.Sqrt(cornerOffsets[2].magnitude);
							cornerOffsets[2] *= offsetModifier;
						}

					}

				} //END of TOP
				else // TOP IS EMPTY
				{

					// BOTTOM
					if(neighborList[BTM])
					{
                        setUVOffsets(UVOffsets, 5, 4);

                        if(neighborList[TOP_LEFT])
							setUVOffsets(UVOffsets, 7, 4, 0); //bottom right


						if(neighborList[BTM_RIGHT])
							setUVOffsets(UVOffsets, 7, 4, 2); // top left

						if(!neighborList[BTM_LEFT])
							setUVOffsets(UVOffsets, 7, 4, 3); //top right


						if(neighborList[TOP_RIGHT])
						{
							cornerOffsets[1].x = 1;
							cornerOffsets[1].y = 1;
							offsetModifier = Mathf.Sqrt(cornerOffsets[1].magnitude);
							cornerOffsets[1] *= offsetModifier;
						}

					}
					else // BOTTOM IS EMPTY
					{
                        //special use case
                        setUVOffsets(UVOffsets, 3, 2);

                        // TOP_LEFT sets slots 0 and 1, and BTM_LEFT sets slots 2 and 3, so the two
                        // never overwrite each other.
                        if (neighborList[TOP_LEFT])
						{
							setUVOffsets(UVOffsets, 3, 3, 0);
                            setUVOffsets(UVOffsets, 3, 3, 1);
						}


						if(neighborList[BTM_LEFT])
                        {
							setUVOffsets(UVOffsets, 3, 3, 2);
                            setUVOffsets(UVOffsets, 3, 3, 3);
                        }

						if(neighborList[TOP_RIGHT])
						{
							cornerOffsets[1].x = 1;
							cornerOffsets[1].y = 1;
							offsetModifier = Mathf.Sqrt(cornerOffsets[1].magnitude);
							cornerOffsets[1] *= offsetModifier;
						}

						if(neighborList[BTM_RIGHT])
						{
							cornerOffsets[2].x = 1;
							cornerOffsets[2].y = -1;
							offsetModifier = Mathf.Sqrt(cornerOffsets[2].magnitude);
							cornerOffsets[2] *= offsetModifier;
						}


					}
				}

			}

		} //END of LEFT
		else // LEFT IS EMPTY
		{
						// RIEGHT
			if(neighborList[RIGHT])
			{
				// TOP
				if(neighborList[TOP])
				{

					// BOTTOM - ALL FOUR NEIGHBORS SIDES
					if(neighborList[BTM])
					{
                        setUVOffsets(UVOffsets, 6, 2);


                        // No inner corners
                        setUVOffsets(UVOffsets, 4, 3, 1);
                        setUVOffsets(UVOffsets, 4, 4, 2); //TOP_RIGHT
                    
						if(!neighborList[BTM_RIGHT])
							setUVOffsets(UVOffsets, 7, 1, 2); // top left

						if(!neighborList[TOP_RIGHT])
							setUVOffsets(UVOffsets, 7, 1, 1); //bottom left

						if(neighborList[TOP_LEFT])
							setUVOffsets(UVOffsets, 5, 2, 0); //bottom right

						if(neighborList[BTM_LEFT])
							setUVOffsets(UVOffsets, 5, 2, 3); //top right

					}
					else // BOTTOM is empty
					{
                        setUVOffsets(UVOffsets, 4, 3);

                        if(!neighborList[TOP_RIGHT])
							setUVOffsets(UVOffsets, 6, 3, 1); //bottom left

						if(neighborList[TOP_LEFT])
							setUVOffsets(UVOffsets, 6, 3, 0); //bottom right


						if(neighborList[BTM_RIGHT])
							setUVOffsets(UVOffsets, 6, 3, 2); // top left

						if(neighborList[BTM_LEFT])
						{
							cornerOffsets[3].x = -1;
							cornerOffsets[3].y = -1;
							offsetModifier = Mathf.Sqrt(cornerOffsets[3].magnitude);
							cornerOffsets[3] *= offsetModifier;
						}

					}

				} //END of TOP
				else // Top is Empty - but other neighbors are fine
				{

					// BOTTOM
					if(neighborList[BTM])
					{
                        setUVOffsets(UVOffsets, 4, 4);

                        if(!neighborList[BTM_RIGHT])
							setUVOffsets(UVOffsets, 7, 1, 2); // top left



						if(neighborList[TOP_RIGHT])
							setUVOffsets(UVOffsets, 6, 4, 1); //bottom left

						if(neighborList[BTM_LEFT])
							setUVOffsets(UVOffsets, 6, 4, 3); //top right


						if(neighborList[TOP_LEFT])
						{
							cornerOffsets[0].x = -1;
							cornerOffsets[0].y = 1;
							offsetModifier = Mathf.Sqrt(cornerOffsets[0].magnitude);
							cornerOffsets[0] *= offsetModifier;
						}

					}
					else // BOTTOM IS EMPTY
					{
                        setUVOffsets(UVOffsets, 2, 2);

                        if (neighborList[TOP_RIGHT])
						{
							setUVOffsets(UVOffsets, 2, 3, 0);
                            setUVOffsets(UVOffsets, 2, 3, 1);
						}


						if(neighborList[BTM_RIGHT])
                        {
							setUVOffsets(UVOffsets, 2, 3, 2);
                            setUVOffsets(UVOffsets, 2, 3, 3);
                        }

						if(neighborList[TOP_LEFT])
						{
							cornerOffsets[0].x = -1;
							cornerOffsets[0].y = 1;
							offsetModifier = Mathf.Sqrt(cornerOffsets[0].magnitude);
							cornerOffsets[0] *= offsetModifier;
						}

						if(neighborList[BTM_LEFT])
						{
							cornerOffsets[3].x = -1;
							cornerOffsets[3].y = -1;
							offsetModifier = Mathf.Sqrt(cornerOffsets[3].magnitude);
							cornerOffsets[3] *= offsetModifier;
						}


					}

				}

			} //END of RIGHT
			else // RIGHT IS EMPTY
			{
				// TOP
				if(neighborList[TOP])
				{

					// BOTTOM
					if(neighborList[BTM])
					{
						setUVOffsets(UVOffsets, 6, 2);

                        if(neighborList[TOP_RIGHT])
							setUVOffsets(UVOffsets, 5, 2, 1); //bottom left

						if(neighborList[BTM_RIGHT])
							setUVOffsets(UVOffsets, 5, 2, 2); // top left

						if(neighborList[TOP_LEFT])
							setUVOffsets(UVOffsets, 5, 2, 0); //bottom right

						if(neighborList[BTM_LEFT])
							setUVOffsets(UVOffsets, 5, 2, 3); //top right

					}
					else // BOTTOM is empty
					{
						// A tile with only TOP filled starts from cell (2,1). Filled top diagonals
						// each change the two slots on their own side.
						setUVOffsets(UVOffsets, 2, 1);

                        if (neighborList[TOP_LEFT])
						{
							setUVOffsets(UVOffsets, 3, 1, 0);
                            setUVOffsets(UVOffsets, 3, 1, 3);
						}

                        if (neighborList[TOP_RIGHT])
						{
							setUVOffsets(UVOffsets, 3, 1, 1);
                            setUVOffsets(UVOffsets, 3, 1, 2);
						}


						if(neighborList[BTM_RIGHT])
						{
							cornerOffsets[2].x = 1;
							cornerOffsets[2].y = -1;
							offsetModifier = Mathf.Sqrt(cornerOffsets[2].magnitude);
							cornerOffsets[2] *= offsetModifier;
						}

						if(neighborList[BTM_LEFT])
						{
							cornerOffsets[3].x = -1;
							cornerOffsets[3].y = -1;
							offsetModifier = Mathf.Sqrt(cornerOffsets[3].magnitude);
							cornerOffsets[3] *= offsetModifier;
						}

					}

				} //END of TOP
				else // TOP IS EMPTY
				{

					// BOTTOM
					if(neighborList[BTM])
					{
						// A tile with only BTM filled starts from cell (2,4). A y value of 4 lies
						// one row past the 4-row range that theight implies.
						setUVOffsets(UVOffsets, 2, 4);

						if(neighborList[BTM_RIGHT])
						{
							setUVOffsets(UVOffsets, 3, 4, 1); //bottom right
							setUVOffsets(UVOffsets, 3, 4, 2); //bottom right
						}

						if(neighborList[BTM_LEFT])
						{
							setUVOffsets(UVOffsets, 3, 4, 0); //bottom right
							setUVOffsets(UVOffsets, 3, 4, 3); //bottom right	
						}


						if(neighborList[TOP_LEFT])
						{
							cornerOffsets[0].x = -1;
							cornerOffsets[0].y = 1;
							offsetModifier = Mathf.Sqrt(cornerOffsets[0].magnitude);
							cornerOffsets[0] *= offsetModifier;
						}

						if(neighborList[TOP_RIGHT])
						{
							cornerOffsets[1].x = 1;
							cornerOffsets[1].y = 1;
							offsetModifier = Mathf.Sqrt(cornerOffsets[1].magnitude);
							cornerOffsets[1] *= offsetModifier;
						}

					}
					else // BOTTOM IS EMPTY
					{

						// An isolated tile, with no side neighbours, uses cell (0,1) for all
						// corners. Its diagonal neighbours only stretch vertices and never change
						// UVs.
						setUVOffsets(UVOffsets, 0, 1);

						if(neighborList[TOP_LEFT])
						{
							cornerOffsets[0].x = -1;
							cornerOffsets[0].y = 1;
							offsetModifier = Mathf.Sqrt(cornerOffsets[0].magnitude);
							cornerOffsets[0] *= offsetModifier;
						}


						if(neighborList[TOP_RIGHT])
						{
							cornerOffsets[1].x = 1;
							cornerOffsets[1].y = 1;
							offsetModifier = Mathf.Sqrt(cornerOffsets[1].magnitude);
							cornerOffsets[1] *= offsetModifier;
						}

						if(neighborList[BTM_RIGHT])
						{
							cornerOffsets[2].x = 1;
							cornerOffsets[2].y = -1;
							offsetModifier = Mathf.Sqrt(cornerOffsets[2].magnitude);
							cornerOffsets[2] *= offsetModifier;
						}

						if(neighborList[BTM_LEFT])
						{
							cornerOffsets[3].x = -1;
							cornerOffsets[3].y = -1;
							offsetModifier = Mathf.Sqrt(cornerOffsets[3].magnitude);
							cornerOffsets[3] *= offsetModifier;
						}


					}
				}

			}


		}

        return UVOffsets;

        
    }

    /// <summary>
    /// Writes the same atlas cell into all four corner slots.
    /// </summary>
    static void setUVOffsets(Vector2[] UVOffsets, float x, float y)
    {
        UVOffsets[0].x = x * twidth;
        UVOffsets[0].y = y * theight;

        UVOffsets[1].x = x * twidth;
        UVOffsets[1].y = y * theight;

        UVOffsets[2].x = x * twidth;
        UVOffsets[2].y = y * theight;

        UVOffsets[3].x = x * twidth;
        UVOffsets[3].y = y * theight;
    }

    /// <summary>
    /// quadrant must be 0..3, or the array index throws an exception.
    /// </summary>
    static void setUVOffsets(Vector2[] UVOffsets, float x, float y, int quadrant)
    {
        UVOffsets[quadrant].x = x * twidth;
        UVOffsets[quadrant].y = y * theight;
    }

    /// <summary>
    /// Index 0 is top-left, 1 top-right, 2 bottom-right and 3 bottom-left, matching the UV slots.
    /// Each filled neighbour adds a unit step to the corners it touches. The sums are then clamped
    /// per axis and scaled by their own length.
    /// </summary>
    public static Vector2[] GetCornerOffsets(bool[] neighborList)
    {
        Vector2[] CornerOffsets = new Vector2[4];

		CornerOffsets[0].x = -1;
		CornerOffsets[0].y = 1;
		
		CornerOffsets[1].x = 1;
		CornerOffsets[1].y = 1;
		
		CornerOffsets[2].x = 1;
		CornerOffsets[2].y = -1;
		
		CornerOffsets[3].x = -1;
		CornerOffsets[3].y = -1;


		// A filled diagonal pulls its corner back toward the centre. Combined with both adjacent
		// sides, the corner ends back at its base direction.
		if(neighborList[TOP_LEFT])
		{
			CornerOffsets[0].x += 1;
			CornerOffsets[0].y += -1;
		}
		
		// A filled side moves both of its corners along that side, away from the tile centre. For
		// example, top-left goes from (-1,1) to (-2,0) before clamping.
		if(neighborList[TOP])
		{
			CornerOffsets[0].x += -1;
			CornerOffsets[0].y += -1;
			
			CornerOffsets[1].x += 1;
			CornerOffsets[1].y += -1;
		}
		
		if(neighborList[TOP_RIGHT])
		{
			CornerOffsets[1].x += -1;
			CornerOffsets[1].y += -1;
		}
		
		
		if(neighborList[LEFT])
		{
			CornerOffsets[0].x += 1;
			CornerOffsets[0].y += 1;
			
			CornerOffsets[3].x += 1;
			CornerOffsets[3].y += -1;
		}
		
		if(neighborList[RIGHT])
		{
			CornerOffsets[1].x += -1;
			CornerOffsets[1].y += 1;
			
			CornerOffsets[2].x += -1;
			CornerOffsets[2].y += -1;
		}
		
		
		if(neighborList[BTM_LEFT])
		{
			CornerOffsets[3].x += 1;
			CornerOffsets[3].y += 1;
		}
		
		if(neighborList[BTM])
		{
			CornerOffsets[2].x += 1;
			CornerOffsets[2].y += 1;
			
			CornerOffsets[3].x += -1;
			CornerOffsets[3].y += 1;
		}
		
		if(neighborList[BTM_RIGHT])
		{
			CornerOffsets[2].x += -1;
			CornerOffsets[2].y += 1;
		}


		// Each axis must be clamped before scaling, so the magnitude never exceeds about 1.414 and
		// the cap only guards rounding.
		CornerOffsets[0].x = Mathf.Clamp(CornerOffsets[0].x, -1f, 1f);
		CornerOffsets[0].y = Mathf.Clamp(CornerOffsets[0].y, -1f, 1f);
		// Scaling by its own magnitude (capped at maxVertexOffset) stretches diagonals more than
		// straight edges: (1,1) becomes about (1.414,1.414), (1,0) stays (1,0), and (0,0) stays
		// (0,0).
		CornerOffsets[0] *= Mathf.Clamp(CornerOffsets[0].magnitude, 0f, maxVertexOffset);

		CornerOffsets[1].x = Mathf.Clamp(CornerOffsets[1].x, -1f, 1f);
		CornerOffsets[1].y = Mathf.Clamp(CornerOffsets[1].y, -1f, 1f);
		CornerOffsets[1] *= Mathf.Clamp(CornerOffsets[1].magnitude, 0f, maxVertexOffset);

		CornerOffsets[2].x = Mathf.Clamp(CornerOffsets[2].x, -1f, 1f);
		CornerOffsets[2].y = Mathf.Clamp(CornerOffsets[2].y, -1f, 1f);
		CornerOffsets[2] *= Mathf.Clamp(CornerOffsets[2].magnitude, 0f, maxVertexOffset);

		CornerOffsets[3].x = Mathf.Clamp(CornerOffsets[3].x, -1f, 1f);
		CornerOffsets[3].y = Mathf.Clamp(CornerOffsets[3].y, -1f, 1f);
		CornerOffsets[3] *= Mathf.Clamp(CornerOffsets[3].magnitude, 0f, maxVertexOffset);

        return CornerOffsets;
    }


}
}
