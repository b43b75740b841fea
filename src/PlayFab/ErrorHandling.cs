namespace PlayFab
{
    /// <summary>
    /// The method used when the API request fails. All failed requests will return a PlayFabError.
    /// </summary>
    public delegate void ErrorCallback(PlayFabError error);

    /// <summary>
    /// Description of how to write logs from PlayFab calls
    /// </summary>
    [System.FlagsAttribute]
    public enum PlayFabLogLevel
    {
        /// <summary>
        /// Each level is a separate bit, so levels combine with bitwise OR; All is 15, the OR of 1,
        /// 2, 4 and 8, and must be updated if a level is added.
        /// </summary>
        None = 0,
        Debug = 1,
        Info = 2,
        Warning = 4,
        Error = 8,
        All = 15
    }

    /// <summary>
    /// Description of the request HTTP implementation
    /// Unity with www should be used on Unity platforms
    /// HttpWebRequest can only be used on .Net platforms
    /// Custom allows code injection for weirder platforms
    /// </summary>
    public enum WebRequestType
    {
        UnityWww,
        HttpWebRequest,
        CustomHttp
    }
}
