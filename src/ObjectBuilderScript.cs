/*
 * Instantiates a body prefab at spawnPoint and attaches optional eye and mouth prefabs under named
 * joints found in that body. Each part is named from dirtName plus a suffix.
 */
using UnityEngine;

public class ObjectBuilderScript : MonoBehaviour
{
	public string dirtName;

	public GameObject dirtBody;

	public GameObject dirtEyes;

	public GameObject dirtMouth;

	public GameObject[] dirtAccessoryBody;

	public GameObject[] dirtAccessoryHead;

	public Vector3 spawnPoint;

	private GameObject instance;

	private GameObject bodyInstance;

	private GameObject attachJnt;

	public void BuildObject()
	{
		bodyInstance = Object.Instantiate(dirtBody, spawnPoint, Quaternion.identity);
		bodyInstance.name = dirtName + "Body";
		if (dirtEyes != null)
		{
			instance = Object.Instantiate(dirtEyes, spawnPoint, Quaternion.identity);
			instance.name = dirtName + "Eyes";
			// Parenting is done after instantiation, so each part keeps the spawn position it was
			// created at.
			attachJnt = TransformUtility.FindChildRecursive(bodyInstance.gameObject.transform, "spine_flexiPlane_export_jnt_d").gameObject;
			instance.transform.parent = attachJnt.gameObject.transform;
		}
		if (dirtMouth != null)
		{
			// instance is reused, so after the build it refers to the last part created.
			instance = Object.Instantiate(dirtMouth, spawnPoint, Quaternion.identity);
			instance.name = dirtName + "Mouth";
			attachJnt = TransformUtility.FindChildRecursive(bodyInstance.gameObject.transform, "export_mouth").gameObject;
			instance.transform.parent = attachJnt.gameObject.transform;
		}
	}
}
