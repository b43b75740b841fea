/*
 * Copies color values between a set of saved materials and the materials found on a house's
 * renderers. AssignSavedMaterials and AssignDecoratorColorMaterial supply the sources. The
 * Assign*Color methods write saved colors onto the roof, doors, ornaments, walls and windows, and
 * record for each kind the last matching material on an active object. ReverseAssignHouseColor
 * later copies those recorded colors back into the saved materials and into this object's own
 * material and the decorator material, so the Assign steps must run first. The recorded materials
 * are static and shared by all instances, so the last instance to assign wins.
 */
using UnityEngine;

public class ColorButtonBehavior : MonoBehaviour {
	/// <summary>
	/// Source materials passed in by AssignSavedMaterials; their colors are written onto the house,
	/// and ReverseAssignHouseColor overwrites them.
	/// </summary>
	private Material HouseWallColorSaved, HouseDoorColorSaved, HouseOrnamentColorSaved, HouseWindowColorSaved, HouseWindowSmallColorSaved, HouseRoofColorSaved;
    private Material DecoratorMaterial;

	/// <summary>
	/// Static, so the Assign calls of one instance decide what ReverseAssignHouseColor reads on any
	/// instance.
	/// </summary>
	private static Material currentHouseWallColor, currentHouseDoorColor, currentHouseOrnamentColor, currentHouseWindowColor, currentHouseWindowSmallColor, currentHouseRoofColor;

	public int colorIndex = 0;

	public void AssignSavedMaterials(Material wallColor, Material doorColor, Material ornamentColor, Material windowColor, Material smallColor, Material roofColor) {
		this.HouseWallColorSaved = wallColor;
		this.HouseDoorColorSaved = doorColor;
		this.HouseOrnamentColorSaved = ornamentColor;
		this.HouseWindowColorSaved = windowColor;
		this.HouseWindowSmallColorSaved = smallColor;
		this.HouseRoofColorSaved = roofColor;
	}

    public void AssignDecoratorColorMaterial( Material colorMaterial) {
        DecoratorMaterial = colorMaterial;
    }

	public void AssignRoofColor(GameObject roofObject) {
		Renderer renderer = roofObject.transform.GetComponent<Renderer>();
		if (renderer != null) {
			// Renderer.material gives this renderer its own instance, so only this roof changes.
			// Only the object itself is checked, not its children, and nothing is recorded unless
			// the material has _Color and a saved roof material exists.
			Material mtl = renderer.material;
			if (mtl.HasProperty("_Color") && HouseRoofColorSaved != null) {
				mtl.SetColor("_Color", HouseRoofColorSaved.GetColor("_Color"));
				currentHouseRoofColor = mtl;
			}
		}
	}

	public void AssignDoorColors( GameObject parentObject) {
		// Only direct children are scanned. Each material with _ColorR receives the saved R, G and
		// B channels, and the last such material on an active child becomes the current door.
		for(int i=0 ; i<parentObject.transform.childCount ; i++) {
			Transform child = parentObject.transform.GetChild(i);
            Renderer renderer = child.GetComponent<Renderer>();
            if (renderer == null) {
                continue;
            }

            foreach (Material mtl in renderer.materials) {
                if (mtl.HasProperty("_ColorR")) {
                    if (HouseDoorColorSaved != null) {
                        mtl.SetColor("_ColorR", HouseDoorColorSaved.GetColor("_ColorR"));
                        mtl.SetColor("_ColorG", HouseDoorColorSaved.GetColor("_ColorG"));
                        mtl.SetColor("_ColorB", HouseDoorColorSaved.GetColor("_ColorB"));

                    }
                    // Recording happens even when no saved door material exists, so
                    // ReverseAssignHouseColor can still read the existing colors.
                    if (child.gameObject.activeInHierarchy) {
                        currentHouseDoorColor = mtl;
                    }
                }
            }

		}
	}

	/// <summary>
	/// Recurses before handling each child's own renderer, so the whole subtree is visited depth
	/// first; the renderer of parentXform itself is never touched. Materials with _ColorR count as
	/// ornaments and others with _Color as walls; in both cases the last one found on an active
	/// object is recorded.
	/// </summary>
	public void AssignOrnamentColors( Transform parentXform) {
		foreach (Transform child in parentXform) {
			AssignOrnamentColors (child);

            Renderer renderer = child.GetComponent<Renderer>();
            if (renderer == null) {
                continue;
            }

            foreach (Material mtl in renderer.materials) {
                if (mtl.HasProperty("_ColorR")) {
					if (HouseOrnamentColorSaved != null) {
						mtl.SetColor("_ColorR", HouseOrnamentColorSaved.GetColor("_ColorR"));
						mtl.SetColor("_ColorG", HouseOrnamentColorSaved.GetColor("_ColorG"));
						mtl.SetColor("_ColorB", HouseOrnamentColorSaved.GetColor("_ColorB"));
					}
					if (child.gameObject.activeInHierarchy) {
						currentHouseOrnamentColor = mtl;
					}
				}
				else if (mtl.HasProperty("_Color")) {
					// wall color change
					if (HouseWallColorSaved != null) {
						mtl.SetColor("_Color", HouseWallColorSaved.GetColor("_Color"));
					}
					if (child.gameObject.activeInHierarchy) {
						currentHouseWallColor = mtl;
					}
				}
            }
		}
	}

	public void AssignWindowColors( Transform parentXform) {
		foreach (Transform child in parentXform) {
			AssignWindowColors(child);

            Renderer renderer = child.GetComponent<Renderer>();

            if (renderer == null) {
                continue;
            }

			if (renderer.materials.Length > 0) {
                // sharedMaterial is the asset used by every renderer that shares it, so a window
                // color change reaches all of them; the Length check ensures the renderer has at
                // least one material.
                Material mtl = renderer.sharedMaterial;
                // A name containing SmallWindow selects the small-window colors, and such a window
                // is recorded even without _ColorR; other windows need _ColorR to be recolored or
                // recorded.
                if (child.name.Contains("SmallWindow")) {
                    if (mtl.HasProperty("_ColorR") && HouseWindowSmallColorSaved != null) {
                        mtl.SetColor("_ColorR", HouseWindowSmallColorSaved.GetColor("_ColorR"));
                        mtl.SetColor("_ColorG", HouseWindowSmallColorSaved.GetColor("_ColorG"));
                        mtl.SetColor("_ColorB", HouseWindowSmallColorSaved.GetColor("_ColorB"));
                    }
                    if (child.gameObject.activeInHierarchy) {
                        currentHouseWindowSmallColor = mtl;
                    }
                }
                else if (mtl.HasProperty("_ColorR")) {
                    if (HouseWindowColorSaved != null) {
                        mtl.SetColor("_ColorR", HouseWindowColorSaved.GetColor("_ColorR"));
                        mtl.SetColor("_ColorG", HouseWindowColorSaved.GetColor("_ColorG"));
                        mtl.SetColor("_ColorB", HouseWindowColorSaved.GetColor("_ColorB"));
                    }
                    if (child.gameObject.activeInHierarchy) {
                        currentHouseWindowColor = mtl;
                    }
                }
			}
		}
	}


	/// <summary>
	/// Requires every saved material, every recorded current material and the decorator material to
	/// be set, since each is dereferenced without a check. Each saved material takes the colors of
	/// its recorded counterpart. Then the wall color and the door's R, G and B channels go into
	/// slots _Color1 to _Color4 of this object's shared material and of the decorator material.
	/// </summary>
	public void ReverseAssignHouseColor(){
		HouseWallColorSaved.SetColor("_Color", currentHouseWallColor.GetColor("_Color"));

		HouseDoorColorSaved.SetColor("_ColorR", currentHouseDoorColor.GetColor("_ColorR"));
		HouseDoorColorSaved.SetColor("_ColorG", currentHouseDoorColor.GetColor("_ColorG"));
		HouseDoorColorSaved.SetColor("_ColorB", currentHouseDoorColor.GetColor("_ColorB"));

		HouseOrnamentColorSaved.SetColor("_ColorR", currentHouseOrnamentColor.GetColor("_ColorR"));
		HouseOrnamentColorSaved.SetColor("_ColorG", currentHouseOrnamentColor.GetColor("_ColorG"));
		HouseOrnamentColorSaved.SetColor("_ColorB", currentHouseOrnamentColor.GetColor("_ColorB"));

		HouseWindowColorSaved.SetColor("_ColorR", currentHouseWindowColor.GetColor("_ColorR"));
		HouseWindowColorSaved.SetColor("_ColorG", currentHouseWindowColor.GetColor("_ColorG"));
		HouseWindowColorSaved.SetColor("_ColorB", currentHouseWindowColor.GetColor("_ColorB"));

		HouseWindowSmallColorSaved.SetColor("_ColorR", currentHouseWindowSmallColor.GetColor("_ColorR"));
		HouseWindowSmallColorSaved.SetColor("_ColorG", currentHouseWindowSmallColor.GetColor("_ColorG"));
		HouseWindowSmallColorSaved.SetColor("_ColorB", currentHouseWindowSmallColor.GetColor("_ColorB"));

		HouseRoofColorSaved.SetColor("_Color", currentHouseRoofColor.GetColor("_Color"));

        Color wallColor = currentHouseWallColor.GetColor("_Color");
        Color doorColorR = currentHouseDoorColor.GetColor("_ColorR");
        Color doorColorG = currentHouseDoorColor.GetColor("_ColorG");
        Color doorColorB = currentHouseDoorColor.GetColor("_ColorB");


		this.GetComponent<Renderer>().sharedMaterial.SetColor("_Color1", wallColor);
        this.GetComponent<Renderer>().sharedMaterial.SetColor("_Color2", doorColorR);
        this.GetComponent<Renderer>().sharedMaterial.SetColor("_Color3", doorColorG);
        this.GetComponent<Renderer>().sharedMaterial.SetColor("_Color4", doorColorB);

        DecoratorMaterial.SetColor("_Color1", wallColor);
        DecoratorMaterial.SetColor("_Color2", doorColorR);
        DecoratorMaterial.SetColor("_Color3", doorColorG);
        DecoratorMaterial.SetColor("_Color4", doorColorB);

	
	}
}
