/*
 * Sets up the AppsFlyer SDK by calling Init, which passes the fixed key, then the app's bundle
 * identifier as the app ID, and only then starts the SDK.
 */
using UnityEngine;

namespace Attribution
{
	public static class AppsFlyerManager
	{
		public static readonly string devKey = "YOUR_APPSFLYER_DEV_KEY";
		public static readonly string firebaseProjectKey = "YOUR_FIREBASE_PROJECT_ID";

		public static void Init()
		{
			AppsFlyer.setAppsFlyerKey(devKey);
			AppsFlyer.setAppID(Application.identifier); //marketId
			AppsFlyer.init(devKey);
		}
	}
}
