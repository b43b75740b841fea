/*
 * Builds an app-store rating link from the application identifier and opens it with the system
 * handler.
 */
using UnityEngine;
using System;

namespace Util
{
	public class AppRateHelper
	{
		private const string AndroidRatingURI = "http://play.google.com/store/apps/details?id={0}";
		private const string iOSRatingURI = "itms://itunes.apple.com/us/app/apple-store/{0}?mt=8";

		public string iOSAppID = string.Empty;
		private string url;
		
		public void Initialize()
		{
            // url starts as null, so if Open runs before this method, it logs a warning instead of
            // opening a link.
            url = AndroidRatingURI.Replace("{0}", Application.identifier);
		}

		public void Open()
		{
			if (!string.IsNullOrEmpty(url))
			{
				Application.OpenURL(url);
			}
			else
			{
				Debug.LogWarning("Unable to open app rate url. Only Android and iOS supported.");
			}
		}
	}
}
