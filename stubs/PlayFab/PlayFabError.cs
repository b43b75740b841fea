// Stand-in for the PlayFab client SDK core types (PlayFab): settings, error codes and the error object the callbacks receive.
using System.Collections.Generic;
using System.Text;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId;
    }

    /// <summary>
    /// Only a few codes exist here, and their numbers differ from the PlayFab SDK, where
    /// InvalidParams, for example, is 1000.
    /// </summary>
    public enum PlayFabErrorCode
    {
        Success = 0,
        InvalidParams = 3,
        AccountNotFound = 4,
        InvalidTitleId = 5,
        NotAuthenticated = 6,
        AccountAlreadyLinked = 7,
        LinkedAccountAlreadyClaimed = 8,
        AccountNotLinked = 9,
        FacebookAPIError = 10,
        ItemNotFound = 11,
        NoRemainingUses = 12,
        StoreNotFound = 13,
        InvalidReceipt = 14,
        ContainerNotFound = 15
    }

    public class PlayFabError
    {
        public int HttpCode;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;
        public object CustomData;

        public override string ToString()
        {
            return GenerateErrorReport();
        }

        public string GenerateErrorReport()
        {
            var report = new StringBuilder(ErrorMessage);
            if (ErrorDetails != null)
                foreach (KeyValuePair<string, List<string>> detail in ErrorDetails)
                    foreach (string line in detail.Value)
                        report.Append('\n').Append(detail.Key).Append(": ").Append(line);
            return report.ToString();
        }
    }
}
