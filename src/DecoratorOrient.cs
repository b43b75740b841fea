/*
 * Holds the decorator UI's current layout values and swaps them when the device orientation
 * changes. Each OrientationInfo entry describes one orientation: slider limits, options anchor
 * positions, and template transforms. ChangeOrientation copies a matching entry into the public
 * fields and the live transforms, and other code reads those fields afterwards.
 * decoratorButtonDOWN and decoratorButtonUP come from the entry's button and goal template
 * positions. If no entry matches, nothing changes. If several match, each is applied in list
 * order, so the last one wins.
 */
using UnityEngine;

using System.Collections.Generic;

using Util.Tweens;

public class DecoratorOrient : MonoBehaviour
{
    /// <summary>
    /// Overwritten by ChangeOrientation from the matching entry.
    /// </summary>
    public float Slider_LEFT_Limit;
    public float Slider_RIGHT_Limit;

    public Vector3 Options_ON_AnchorPos;
    public Vector3 Options_OFF_AnchorPos;

    public RectTransform btmRight;
    public RectTransform btmMiddle;

    // Button Moving info
    public Transform decoratorButton;
    public Transform decoratorButtonGOAL;
    public Transform tabGroup;
    public Transform tabGroupGOAL;


    public Vector3 decoratorButtonDOWN;
    public Vector3 decoratorButtonUP;

    /// <summary>
    /// One preset per orientation. Its transforms act only as templates: their positions are read
    /// and are never moved.
    /// </summary>
    [System.Serializable]
    public class OrientationInfo
    {
        public DeviceOrientation orientation;
        public RectTransform btmRight;
        public RectTransform btmMiddle;
        
        public float Slider_LEFT_Limit;
        public float Slider_RIGHT_Limit;

        public Vector3 Options_ON_AnchorPos;
        public Vector3 Options_OFF_AnchorPos;

        // Button Moving info
        public Transform decoratorButton;
        public Transform decoratorButtonGOAL;
        public Transform tabGroup;
        public Transform tabGroupGOAL;
    }

    public List<OrientationInfo> orientationInfo;

    public void ChangeOrientation(DeviceOrientation targetOrientation)
    {
        foreach (OrientationInfo info in orientationInfo)
        {
            // The loop has no break, so every matching entry is applied in turn.
            if (info.orientation == targetOrientation)
            {
                Slider_LEFT_Limit = info.Slider_LEFT_Limit;
                Slider_RIGHT_Limit = info.Slider_RIGHT_Limit;

                Options_OFF_AnchorPos = info.Options_OFF_AnchorPos;
                Options_ON_AnchorPos = info.Options_ON_AnchorPos;

                // Anchored position, anchors and rotation are copied; size and pivot are not, so
                // the live rects keep their own size.
                btmRight.anchoredPosition3D = info.btmRight.anchoredPosition3D;
                btmRight.anchorMax = info.btmRight.anchorMax;
                btmRight.anchorMin = info.btmRight.anchorMin;
                btmRight.localRotation = info.btmRight.localRotation;

                btmMiddle.anchoredPosition3D = info.btmMiddle.anchoredPosition3D;
                btmMiddle.anchorMax = info.btmMiddle.anchorMax;
                btmMiddle.anchorMin = info.btmMiddle.anchorMin;
                btmMiddle.localRotation = info.btmMiddle.localRotation;

                //NEW DECORATOR TAB 
                decoratorButton.transform.localPosition = info.decoratorButton.transform.localPosition;
                decoratorButtonGOAL.transform.localPosition = info.decoratorButtonGOAL.transform.localPosition;
                tabGroup.transform.localPosition = info.tabGroup.transform.localPosition;
                tabGroupGOAL.transform.localPosition = info.tabGroupGOAL.transform.localPosition;
                // These equal the positions just written to decoratorButton and
                // decoratorButtonGOAL, giving the button's down and up end points for this
                // orientation.
                decoratorButtonDOWN = info.decoratorButton.transform.localPosition;
                decoratorButtonUP = info.decoratorButtonGOAL.transform.localPosition;
            }
        }
    }
}
