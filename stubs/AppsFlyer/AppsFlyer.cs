// Stand-in for the AppsFlyer Unity plugin (global AppsFlyer): attribution setup, kept as given; nothing is sent.
public static class AppsFlyer
{
    public static string AppsFlyerKey { get; private set; }
    public static string AppID { get; private set; }
    public static string InitKey { get; private set; }

    public static void setAppsFlyerKey(string key) { AppsFlyerKey = key; }
    public static void setAppID(string appID) { AppID = appID; }
    public static void init(string key) { InitKey = key; }
}
