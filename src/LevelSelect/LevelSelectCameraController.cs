/*
 * Declares an internal LevelSelect class that holds no fields or methods.
 */
using UnityEngine;

namespace LevelSelect
{
	class LevelSelectCameraController
	{
		
	}
}
