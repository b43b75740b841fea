// Stand-in for the AppsFlyer Unity plugin (global AppsFlyer): the attribution setup calls; nothing is sent.
public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key) { }
    public static void setAppID(string appID) { }
    public static void init(string key) { }
}
