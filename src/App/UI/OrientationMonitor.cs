/*
 * Turns device orientation into landscape or portrait changes. DeviceOrientationUtility classifies
 * orientations and gives the signed angle between two of them. OrientationMonitor.Update must be
 * called each frame. It chooses an orientation from the screen aspect on desktop, from the
 * landscape lock, or otherwise from Input.deviceOrientation. Through ChangeOrientation it updates
 * activeOrientation and invokes onOrientationChange.
 */
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;
using App.UI;

namespace App.UI
{
	public static class DeviceOrientationUtility
	{
		/// <summary>
		/// Only the two landscape values count as landscape. Unknown, FaceUp and FaceDown fall to
		/// default and return false.
		/// </summary>
		public static bool IsLandscape(this DeviceOrientation orientation)
		{
			switch(orientation)
			{
			case DeviceOrientation.LandscapeLeft:
			case DeviceOrientation.LandscapeRight:
				return true;
			default:
			case DeviceOrientation.Portrait:
			case DeviceOrientation.PortraitUpsideDown:
				return false;
			}
		}

	    /// <summary>
	    /// LandscapeRight and PortraitUpsideDown count as upside down. Every other value, including
	    /// the flat and unknown ones, returns false.
	    /// </summary>
	    public static bool IsUpsideDown(this DeviceOrientation orientation)
	    {
	        switch(orientation)
	        {
	            default:
	            case DeviceOrientation.Portrait:
	            case DeviceOrientation.LandscapeLeft:
	                return false;
	            case DeviceOrientation.LandscapeRight:
	            case DeviceOrientation.PortraitUpsideDown:
	                return true;
	        }
	    }

	    /// <summary>
	    /// Returns the turn from startOrientation to endOrientation, 0, ±90 or 180. For example,
	    /// Portrait to LandscapeLeft gives -90 and LandscapeLeft to Portrait gives 90. An end value
	    /// outside the four orientations gives 0.
	    /// </summary>
	    public static int GetRotationAngleDegrees(this DeviceOrientation startOrientation, DeviceOrientation endOrientation)
	    {
	        switch(startOrientation)
	        {
	            case DeviceOrientation.Portrait:
	                switch(endOrientation)
	                {
	                    default:
	                    case DeviceOrientation.Portrait:
	                        return 0;
	                    case DeviceOrientation.PortraitUpsideDown:
	                        return 180;
	                    case DeviceOrientation.LandscapeLeft:
	                        return -90;
	                    case DeviceOrientation.LandscapeRight:
	                        return 90;
	                }
	            case DeviceOrientation.PortraitUpsideDown:
	                switch(endOrientation)
	                {
	                    default:
	                    case DeviceOrientation.PortraitUpsideDown:
	                        return 0;
	                    case DeviceOrientation.Portrait:
	                        return 180;
	                    case DeviceOrientation.LandscapeLeft:
	                        return 90;
	                    case DeviceOrientation.LandscapeRight:
	                        return -90;
	                }
	            case DeviceOrientation.LandscapeLeft:
	                switch(endOrientation)
	                {
	                    default:
	                    case DeviceOrientation.LandscapeLeft:
	                        return 0;
	                    case DeviceOrientation.LandscapeRight:
	                        return 180;
	                    case DeviceOrientation.Portrait:
	                        return 90;
	                    case DeviceOrientation.PortraitUpsideDown:
	                        return -90;
	                }
	            case DeviceOrientation.LandscapeRight:
	                switch(endOrientation)
	                {
	                    default:
	                    case DeviceOrientation.LandscapeRight:
	                        return 0;
	                    case DeviceOrientation.LandscapeLeft:
	                        return 180;
	                    case DeviceOrientation.Portrait:
	                        return -90;
	                    case DeviceOrientation.PortraitUpsideDown:
	                        return 90;
	                }
	        }
	        // This is reached only when startOrientation is Unknown, FaceUp or FaceDown.
	        return 0;
	    }
	}

	public class OrientationMonitor
	{
        const float orientationChangeDelay = 0.2f;

		// Set true to forces lock the game in landscape
		public static bool GDC_LandscapeLock = false;




		/// <summary>
		/// Set only in the device-sensor branch, so desktop or lock mode leaves it at its last
		/// sensed value.
		/// </summary>
		public DeviceOrientation lastOrientation;
		public DeviceOrientation activeOrientation = DeviceOrientation.Portrait;

		public UnityAction<DeviceOrientation> 	onOrientationChange;

		public bool desktopPlatform;

		/// <summary>
		/// The branches run in priority order: desktop aspect, then the landscape lock, then the
		/// sensor. Each branch calls ChangeOrientation only when the target differs from
		/// activeOrientation, so listeners fire once per change.
		/// </summary>
		public void Update()
		{
            if(desktopPlatform)
            {
                // For example, 1920x1080 gives 1.78 and picks LandscapeLeft, while 1080x1920 gives
                // 0.56 and picks Portrait. A square screen (1.0) counts as landscape.
                float aspect = ((float)Screen.width / (float)Screen.height);
                if(aspect >= 1.0f && activeOrientation != DeviceOrientation.LandscapeLeft)
                    ChangeOrientation(DeviceOrientation.LandscapeLeft);
                else if(aspect < 1.0f && activeOrientation != DeviceOrientation.Portrait)
                    ChangeOrientation(DeviceOrientation.Portrait);
            }
		    else if (GDC_LandscapeLock)
		    {
		        if (activeOrientation != DeviceOrientation.LandscapeLeft)
		        {
		            ChangeOrientation(DeviceOrientation.LandscapeLeft);
		        }
		    }
		    else
		    {
		        DeviceOrientation location = Input.deviceOrientation;
		        if (lastOrientation != location)
		        {
		            lastOrientation = location;
		        }

		        // Flat or unknown readings are ignored, so the last upright orientation stays
		        // active while the device lies flat.
		        if (OrientationCanTriggerChange(location) && location != activeOrientation)
		        {
		            ChangeOrientation(location);
		        }
		    }
		}

        bool OrientationCanTriggerChange(DeviceOrientation orientation)
        {
            switch(orientation)
            {
                default:    // Unsupported orientation
                case DeviceOrientation.Unknown:
                case DeviceOrientation.FaceUp:
                case DeviceOrientation.FaceDown:
                    return false;
                case DeviceOrientation.Portrait:
                case DeviceOrientation.PortraitUpsideDown:
                case DeviceOrientation.LandscapeLeft:
                case DeviceOrientation.LandscapeRight:
                    return true;
            }
        }

		public void ChangeOrientation(DeviceOrientation newOrientation)
		{
            // activeOrientation is updated before the callback, so listeners that read it see the
            // new value. A direct call fires even when the orientation is unchanged.
            activeOrientation = newOrientation;
			if (onOrientationChange != null)
			{
				onOrientationChange(newOrientation);
			}
		}
	}
}
