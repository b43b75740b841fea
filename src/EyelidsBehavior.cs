/*
 * Drives four eyelid mask texture offsets on this object's material from the local x positions of
 * four eyelid joints found under the parent transform. Start caches the material and the joints;
 * Update then converts each joint position into a vertical offset every frame.
 */
using UnityEngine;

public class EyelidsBehavior : MonoBehaviour
{
	private Material eyelid_mat;

	private GameObject R_uplid;

	private GameObject R_lolid;

	private GameObject L_uplid;

	private GameObject L_lolid;

	private void Start()
	{
		// The joint objects are looked up below this object's parent, so this component expects to
		// sit on a sibling of the eyelid rig.
		eyelid_mat = GetComponent<Renderer>().material;
		R_uplid = TransformUtility.FindChildRecursive(base.transform.parent, "export_l_uplid_up_dn").gameObject;
		R_lolid = TransformUtility.FindChildRecursive(base.transform.parent, "export_l_lolid_up_dn").gameObject;
		L_uplid = TransformUtility.FindChildRecursive(base.transform.parent, "export_r_uplid_up_dn").gameObject;
		L_lolid = TransformUtility.FindChildRecursive(base.transform.parent, "export_r_lolid_up_dn").gameObject;
	}

	private void Update()
	{
		// Unity's overloaded equality also treats destroyed objects as null, so the masks freeze
		// if any joint is missing.
		if (!(R_uplid == null) && !(R_lolid == null) && !(L_uplid == null) && !(L_lolid == null))
		{
			float rightUpperPos = R_uplid.transform.localPosition.x;
			float rightUpperAbs = Mathf.Abs(rightUpperPos);
			// Lerp clamps its t, so |x| of 10 or more gives the end value. Example: x = -2 gives t
			// 0.2 and an upper offset of -0.3; the lower lids use reversed ends, so the same x
			// gives 0.3.
			float rightUpperOffset = Mathf.Lerp(-0.5f, 0.5f, rightUpperAbs / 10f);
			float rightLowerPos = R_lolid.transform.localPosition.x;
			float rightLowerAbs = Mathf.Abs(rightLowerPos);
			float rightLowerOffset = Mathf.Lerp(0.5f, -0.5f, rightLowerAbs / 10f);
			float leftUpperPos = L_uplid.transform.localPosition.x;
			float leftUpperAbs = Mathf.Abs(leftUpperPos);
			float leftUpperOffset = Mathf.Lerp(-0.5f, 0.5f, leftUpperAbs / 10f);
			float leftLowerPos = L_lolid.transform.localPosition.x;
			float leftLowerAbs = Mathf.Abs(leftLowerPos);
			float leftLowerOffset = Mathf.Lerp(0.5f, -0.5f, leftLowerAbs / 10f);
			eyelid_mat.SetTextureOffset("_LolidMaskLeft", new Vector2(0f, leftLowerOffset));
			eyelid_mat.SetTextureOffset("_UplidMaskLeft", new Vector2(0f, leftUpperOffset));
			eyelid_mat.SetTextureOffset("_LolidMaskRight", new Vector2(0f, rightLowerOffset));
			eyelid_mat.SetTextureOffset("_UplidMaskRight", new Vector2(0f, rightUpperOffset));
		}
	}
}
