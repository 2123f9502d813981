// Stand-in for the PlayFab SDK's client request and result models (PlayFab.ClientModels): plain data classes.
using System;
using System.Collections.Generic;
using PlayFab.SharedModels;

namespace PlayFab.ClientModels
{
    public enum CloudScriptRevisionOption
    {
        /// <summary>
        /// Only Live is defined in this stub, unlike the PlayFab SDK, whose enum also has Latest
        /// and Specific.
        /// </summary>
        Live
    }

    public class LoginWithCustomIDRequest
    {
        public string TitleId { get; set; }
        public string CustomId { get; set; }
        public bool? CreateAccount { get; set; }
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters { get; set; }
    }

    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetUserAccountInfo { get; set; }
        public bool GetUserInventory { get; set; }
        public bool GetUserVirtualCurrency { get; set; }
        public bool GetUserData { get; set; }
        public List<string> UserDataKeys { get; set; }
        public bool GetPlayerStatistics { get; set; }
        public List<string> PlayerStatisticNames { get; set; }
    }

    public class LoginResult : PlayFabResultCommon
    {
        public GetPlayerCombinedInfoResultPayload InfoResultPayload { get; set; }
        /// <summary>The login before this one (UTC); null on an account's first login.</summary>
        public DateTime? LastLoginTime { get; set; }
        public bool NewlyCreated { get; set; }
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public UserAccountInfo AccountInfo { get; set; }
        public Dictionary<string, UserDataRecord> UserData { get; set; }
        public List<ItemInstance> UserInventory { get; set; }
        public Dictionary<string, int> UserVirtualCurrency { get; set; }
        public List<StatisticValue> PlayerStatistics { get; set; }
    }

    public class UserAccountInfo
    {
        public string PlayFabId { get; set; }
        public UserCustomIdInfo CustomIdInfo { get; set; }
        public UserFacebookInfo FacebookInfo { get; set; }
    }

    public class UserCustomIdInfo
    {
        public string CustomId { get; set; }
    }

    public class UserFacebookInfo
    {
        public string FullName { get; set; }
    }

    public class UserDataRecord
    {
        public string Value { get; set; }
    }

    public class ItemInstance
    {
        public string ItemId { get; set; }
        public string ItemInstanceId { get; set; }
        public string DisplayName { get; set; }
    }

    public class StatisticValue
    {
        public string StatisticName { get; set; }
        public int Value { get; set; }
    }

    public class GetUserInventoryResult : PlayFabResultCommon
    {
        public List<ItemInstance> Inventory { get; set; }
    }

    public class LinkCustomIDRequest
    {
        public string CustomId { get; set; }
    }

    public class LinkCustomIDResult : PlayFabResultCommon
    {
    }

    public class UnlinkCustomIDResult : PlayFabResultCommon
    {
    }

    public class FriendInfo
    {
        public string FriendPlayFabId { get; set; }
        public UserFacebookInfo FacebookInfo { get; set; }
    }

    public class GetLeaderboardRequest
    {
        public string StatisticName { get; set; }
        public int? MaxResultsCount { get; set; }
    }

    public class GetFriendLeaderboardRequest
    {
        public string StatisticName { get; set; }
        public int? MaxResultsCount { get; set; }
    }

    public class GetLeaderboardResult : PlayFabResultCommon
    {
        public List<PlayerLeaderboardEntry> Leaderboard { get; set; }
    }

    public class PlayerLeaderboardEntry
    {
        public string PlayFabId { get; set; }
        public int StatValue { get; set; }
        /// <summary>0-based rank in the board.</summary>
        public int Position { get; set; }
    }

    public class ExecuteCloudScriptRequest
    {
        public string FunctionName { get; set; }
        public object FunctionParameter { get; set; }
        public CloudScriptRevisionOption? RevisionSelection { get; set; }
    }

    public class ExecuteCloudScriptResult : PlayFabResultCommon
    {
        /// <summary>What the function returned: a PlayFab.Json.JsonObject.</summary>
        public object FunctionResult { get; set; }
    }
}
