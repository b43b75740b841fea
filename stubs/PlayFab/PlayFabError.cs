// Stand-in for the PlayFab client SDK core types (PlayFab): settings, error codes and the error object the callbacks receive.
using System.Collections.Generic;
using System.Text;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId;
    }

    public enum PlayFabErrorCode
    {
        Success = 0,
        Unknown = 1,
        ServiceUnavailable,
        InvalidParams,
        AccountNotFound,
        InvalidTitleId,
        NotAuthenticated,
        AccountAlreadyLinked,
        LinkedAccountAlreadyClaimed,
        AccountNotLinked,
        FacebookAPIError,
        ItemNotFound,
        NoRemainingUses,
        StoreNotFound,
        InvalidReceipt,
        ContainerNotFound
    }

    public class PlayFabError
    {
        public int HttpCode;
        public string HttpStatus;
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
