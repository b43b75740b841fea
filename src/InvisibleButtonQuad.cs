/*
 * Text-derived graphic whose raycast test always passes, so it can catch pointer input.
 */
using UnityEngine;
using UnityEngine.UI;


public class InvisibleButtonQuad : Text
{
    public override bool Raycast(Vector2 sp, Camera eventCamera)
    {
        return true;
    }

    protected override void Awake()
    {
        base.Awake();
    }
}
