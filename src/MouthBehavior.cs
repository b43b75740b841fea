/*
 * Moves a mouth texture on this object's material to follow the mouth control joint of the nearest
 * CharacterAnimationPreset parent. Joint x (negated) and y are scaled by 100, rounded and divided
 * by 4 (x = -0.02 gives 0.5). An offset is applied only when it matches the previous fixed step,
 * and sampling is skipped during animator layer 0 transitions.
 */
using Game;
using UnityEngine;

public class MouthBehavior : MonoBehaviour
{
	private Material mouth_mat;

	private GameObject mouth_control_jnt;

	private Animator animator;

	private float lastXoffset;

	private float lastYoffset;

	private void Start()
	{
		mouth_mat = GetComponent<Renderer>().material;
		CharacterAnimationPreset preset = base.gameObject.FindInParents<CharacterAnimationPreset>();
		mouth_control_jnt = TransformUtility.FindChildRecursive(preset.transform, "export_mouth_CNTL").gameObject;
		animator = preset.gameObject.GetComponent<Animator>();
	}

	private void FixedUpdate()
	{
		if (!animator.IsInTransition(0))
		{
			float raw = (0f - mouth_control_jnt.transform.localPosition.x) * 100f;
			float offsetX = Mathf.Round(raw) / 4f;
			raw = mouth_control_jnt.transform.localPosition.y * 100f;
			float offsetY = Mathf.Round(raw) / 4f;
			if (lastXoffset == offsetX && lastYoffset == offsetY)
			{
				mouth_mat.SetTextureOffset("_MainTex", new Vector2(offsetX, offsetY));
			}
			lastXoffset = offsetX;
			lastYoffset = offsetY;
		}
	}
}
