// Stand-in for the PlayFab SDK's settings, error and result base types: plain stand-in (stores values).
namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId { get; set; }
    }

    public enum PlayFabErrorCode
    {
        Success,
        ConnectionError,
        InvalidParams,
        InvalidTitleId,
        NotAuthenticated,
        AccountNotFound,
        LinkedIdentifierAlreadyClaimed,
        CloudScriptNotFound,
        InvalidFacebookToken,
        AuthTokenDisabled
    }

    public class PlayFabError
    {
        public PlayFabErrorCode Error { get; set; }
        public object CustomData { get; set; }
    }
}

namespace PlayFab.SharedModels
{
    public class PlayFabResultCommon
    {
        public object CustomData { get; set; }
    }
}
