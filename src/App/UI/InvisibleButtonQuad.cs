/*
 * A Text graphic whose Raycast override returns true for any screen point and camera.
 */
using UnityEngine;
using UnityEngine.UI;

namespace App.UI
{
	public class InvisibleButtonQuad : Text
	{
		public InvisibleButtonQuad ()
		{
		}
		
		public override bool Raycast(Vector2 sp, Camera eventCamera)
		{
			return true;
		}
		protected override void Awake()
		{
			base.Awake();
		}
	}

}
