// Stand-in for the PlayFab SDK's client API: plain stand-in that sends each call to the in-process server and answers on the next frame.
using System;
using System.Text.Json;
using PlayFab.ClientModels;
using PlayFab.SharedModels;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        public static bool IsClientLoggedIn()
        {
            return PlayFabServer.Session != null;
        }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send(Refusal(request.TitleId ?? PlayFabSettings.TitleId, false), () => PlayFabServer.Login(request), resultCallback, errorCallback, customData);
        }

        public static void LinkCustomID(LinkCustomIDRequest request, Action<LinkCustomIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            string customId = request.CustomId;
            Send(Refusal(PlayFabSettings.TitleId, true), () =>
            {
                PlayFabServer.LinkCustomId(customId);
                return new LinkCustomIDResult();
            }, resultCallback, errorCallback, customData);
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            string name = request.StatisticName;
            int? max = request.MaxResultsCount;
            Send(Refusal(PlayFabSettings.TitleId, true), () => new GetLeaderboardResult { Leaderboard = PlayFabServer.Leaderboard(name, max, false) }, resultCallback, errorCallback, customData);
        }

        public static void GetFriendLeaderboard(GetFriendLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            string name = request.StatisticName;
            int? max = request.MaxResultsCount;
            Send(Refusal(PlayFabSettings.TitleId, true), () => new GetLeaderboardResult { Leaderboard = PlayFabServer.Leaderboard(name, max, true) }, resultCallback, errorCallback, customData);
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            // The game reuses its parameter objects, so they are read now, as a real request would be sent now.
            string functionName = request.FunctionName;
            JsonElement parameter = PlayFabServer.ReadParameter(request.FunctionParameter);
            Send(Refusal(PlayFabSettings.TitleId, true), () => new ExecuteCloudScriptResult { FunctionResult = PlayFabServer.Execute(functionName, parameter) }, resultCallback, errorCallback, customData);
        }

        /// <summary>Why a call cannot reach the server from this device, or Success.</summary>
        static PlayFabErrorCode Refusal(string titleId, bool needsLogin)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return PlayFabErrorCode.ConnectionError;
            }
            if (string.IsNullOrEmpty(titleId))
            {
                return PlayFabErrorCode.InvalidTitleId;
            }
            // Without a login this stub reports NotAuthenticated through the error callback on the
            // next frame, unlike the PlayFab SDK, which throws a PlayFabException at once from the
            // calling method.
            if (needsLogin && !IsClientLoggedIn())
            {
                return PlayFabErrorCode.NotAuthenticated;
            }
            return PlayFabErrorCode.Success;
        }

        /// <summary>The server handles the call on the next frame, and the callback runs right after.</summary>
        static void Send<T>(PlayFabErrorCode refusal, Func<T> handle, Action<T> resultCallback, Action<PlayFabError> errorCallback, object customData) where T : PlayFabResultCommon
        {
            EngineLoop.Post(() =>
            {
                PlayFabErrorCode code = refusal;
                T result = null;
                if (code == PlayFabErrorCode.Success)
                {
                    try
                    {
                        result = handle();
                    }
                    catch (PlayFabServer.Failure failure)
                    {
                        code = failure.Code;
                    }
                }
                if (result != null)
                {
                    result.CustomData = customData;
                    resultCallback?.Invoke(result);
                }
                else
                {
                    errorCallback?.Invoke(new PlayFabError { Error = code, CustomData = customData });
                }
            });
        }
    }
}
