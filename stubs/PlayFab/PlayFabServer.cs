// Stand-in for the game's PlayFab title server (accounts, user data, statistics, currency, inventory, cloud-script functions): plain stand-in with real state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;

namespace PlayFab
{
    /// <summary>
    /// State is kept in memory and saved as JSON after every change to the file named by PLAYFAB_STATE_FILE (default:
    /// playfab-server.json under Application.persistentDataPath). Title data is read from the JSON file named by
    /// PLAYFAB_TITLE_DATA (an object of key to value).
    /// </summary>
    internal static class PlayFabServer
    {
        /// <summary>Today's daily-challenge times: lower is better, and values from an earlier UTC day no longer count.</summary>
        const string DAILY_CHALLENGE_STAT = "dailyChallenge";
        const string LUCKY_SLINGS_STAT = "luckySlings";
        const string PURCHASE_TIER_KEY = "purchaseTier";

        public sealed class Failure : Exception
        {
            public readonly PlayFabErrorCode Code;

            public Failure(PlayFabErrorCode code) : base(code.ToString())
            {
                Code = code;
            }
        }

        sealed class State
        {
            public List<Account> accounts = new List<Account>();
        }

        sealed class Account
        {
            public string playFabId;
            public List<string> customIds = new List<string>();
            public DateTime created;
            public DateTime? lastLogin;
            public Dictionary<string, string> userData = new Dictionary<string, string>();
            public Dictionary<string, Statistic> statistics = new Dictionary<string, Statistic>();
            public Dictionary<string, int> currency = new Dictionary<string, int>();
            public List<Item> inventory = new List<Item>();
        }

        sealed class Statistic
        {
            public int value;
            public DateTime updated;
        }

        sealed class Item
        {
            public string itemId;
            public string itemInstanceId;
            public string displayName;
            public Dictionary<string, string> customData;
        }

        static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static State s_state;
        static string s_path;
        static string s_session;

        /// <summary>The PlayFabId of the logged-in account, or null.</summary>
        public static string Session
        {
            get
            {
                Load();
                return s_session;
            }
        }

        #region State

        static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PLAYFAB_STATE_FILE");
                return string.IsNullOrEmpty(path) ? Path.Combine(Application.persistentDataPath, "playfab-server.json") : path;
            }
        }

        // A different file is a different server: its state is read and the session ends.
        static void Load()
        {
            string path = FilePath;
            if (s_state != null && s_path == path)
            {
                return;
            }
            s_path = path;
            s_session = null;
            s_state = File.Exists(path) ? JsonSerializer.Deserialize<State>(File.ReadAllText(path), s_options) : new State();
        }

        static void Save()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(s_path));
            Directory.CreateDirectory(dir);
            File.WriteAllText(s_path, JsonSerializer.Serialize(s_state, s_options));
        }

        static Account FindByCustomId(string customId)
        {
            return s_state.accounts.FirstOrDefault(a => a.customIds.Contains(customId));
        }

        static Account Current()
        {
            Load();
            Account account = s_state.accounts.FirstOrDefault(a => a.playFabId == s_session);
            if (account == null)
            {
                throw new Failure(PlayFabErrorCode.NotAuthenticated);
            }
            return account;
        }

        static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
        }

        static bool TryGetStat(Account account, string name, out int value)
        {
            value = 0;
            if (!account.statistics.TryGetValue(name, out Statistic stat)
                || (name == DAILY_CHALLENGE_STAT && stat.updated.Date != DateTime.UtcNow.Date))
            {
                return false;
            }
            value = stat.value;
            return true;
        }

        static void SetStat(Account account, string name, int value)
        {
            account.statistics[name] = new Statistic { value = value, updated = DateTime.UtcNow };
        }

        static Item Grant(Account account, string itemId, Dictionary<string, string> customData)
        {
            // No catalogue is held, so an item's display name is its id.
            Item item = new Item { itemId = itemId, itemInstanceId = NewId(), displayName = itemId, customData = customData };
            account.inventory.Add(item);
            return item;
        }

        static ItemInstance ToInstance(Item item)
        {
            // Only the id, the instance id and the display name are copied. A PlayFab ItemInstance
            // also carries CustomData, a purchase date and other fields, so any customData kept on
            // an Item never reaches the client through the login payload.
            return new ItemInstance { ItemId = item.itemId, ItemInstanceId = item.itemInstanceId, DisplayName = item.displayName };
        }

        static JsonObject ToJson(Item item)
        {
            return new JsonObject { { "ItemId", item.itemId }, { "ItemInstanceId", item.itemInstanceId }, { "DisplayName", item.displayName } };
        }

        #endregion

        #region Account calls

        public static LoginResult Login(LoginWithCustomIDRequest request)
        {
            Load();
            if (string.IsNullOrEmpty(request.CustomId))
            {
                throw new Failure(PlayFabErrorCode.InvalidParams);
            }
            Account account = FindByCustomId(request.CustomId);
            bool created = false;
            if (account == null)
            {
                if (request.CreateAccount != true)
                {
                    throw new Failure(PlayFabErrorCode.AccountNotFound);
                }
                account = new Account { playFabId = NewId(), created = DateTime.UtcNow };
                account.customIds.Add(request.CustomId);
                s_state.accounts.Add(account);
                created = true;
            }
            DateTime? previousLogin = account.lastLogin;
            account.lastLogin = DateTime.UtcNow;
            Save();
            s_session = account.playFabId;
            return new LoginResult
            {
                NewlyCreated = created,
                LastLoginTime = previousLogin,
                InfoResultPayload = request.InfoRequestParameters == null ? null : Payload(account, request.CustomId, request.InfoRequestParameters)
            };
        }

        static GetPlayerCombinedInfoResultPayload Payload(Account account, string customId, GetPlayerCombinedInfoRequestParams info)
        {
            GetPlayerCombinedInfoResultPayload payload = new GetPlayerCombinedInfoResultPayload();
            if (info.GetUserAccountInfo)
            {
                // AccountInfo holds only the PlayFabId and the custom id this login used.
                // PlayFab's UserAccountInfo also fills Created, TitleInfo and the other linked
                // identities, and those stay null here.
                payload.AccountInfo = new UserAccountInfo { PlayFabId = account.playFabId, CustomIdInfo = new UserCustomIdInfo { CustomId = customId } };
            }
            if (info.GetUserData)
            {
                // Each UserDataRecord gets only Value. LastUpdated and Permission stay at their
                // defaults, whereas PlayFab fills both for every key.
                payload.UserData = account.userData
                    .Where(pair => info.UserDataKeys == null || info.UserDataKeys.Contains(pair.Key))
                    .ToDictionary(pair => pair.Key, pair => new UserDataRecord { Value = pair.Value });
            }
            if (info.GetUserInventory)
            {
                payload.UserInventory = account.inventory.Select(ToInstance).ToList();
            }
            if (info.GetUserVirtualCurrency)
            {
                payload.UserVirtualCurrency = new Dictionary<string, int>(account.currency);
            }
            if (info.GetPlayerStatistics)
            {
                payload.PlayerStatistics = new List<StatisticValue>();
                foreach (string name in account.statistics.Keys)
                {
                    if ((info.PlayerStatisticNames == null || info.PlayerStatisticNames.Contains(name)) && TryGetStat(account, name, out int value))
                    {
                        payload.PlayerStatistics.Add(new StatisticValue { StatisticName = name, Value = value });
                    }
                }
            }
            return payload;
        }

        public static void LinkCustomId(string customId)
        {
            Account account = Current();
            if (string.IsNullOrEmpty(customId))
            {
                throw new Failure(PlayFabErrorCode.InvalidParams);
            }
            Account owner = FindByCustomId(customId);
            if (owner == account)
            {
                return;
            }
            if (owner != null)
            {
                throw new Failure(PlayFabErrorCode.LinkedIdentifierAlreadyClaimed);
            }
            account.customIds.Add(customId);
            Save();
        }

        /// <summary>Rows sorted by value, highest first; the friends board holds only the player (no friends list is kept).</summary>
        public static List<PlayerLeaderboardEntry> Leaderboard(string statisticName, int? maxResults, bool friendsOnly)
        {
            Account me = Current();
            IEnumerable<Account> accounts = friendsOnly ? new[] { me } : s_state.accounts;
            List<PlayerLeaderboardEntry> rows = new List<PlayerLeaderboardEntry>();
            foreach (Account account in accounts)
            {
                if (TryGetStat(account, statisticName ?? "", out int value))
                {
                    rows.Add(new PlayerLeaderboardEntry { PlayFabId = account.playFabId, StatValue = value });
                }
            }
            // When maxResults is null, up to 100 rows are returned, while PlayFab's GetLeaderboard
            // defaults to 10. The rows carry no DisplayName or Profile. Ties are ordered by
            // PlayFabId.
            rows = rows.OrderByDescending(r => r.StatValue).ThenBy(r => r.PlayFabId, StringComparer.Ordinal).Take(maxResults ?? 100).ToList();
            for (int i = 0; i < rows.Count; i++)
            {
                rows[i].Position = i;
            }
            return rows;
        }

        #endregion

        #region Cloud script

        public static JsonObject Execute(string functionName, JsonElement parameter)
        {
            Account account = Current();
            switch (functionName)
            {
                case "FetchTitleData":
                    return FetchTitleData();
                case "PostScore":
                    return PostScore(account, parameter);
                case "SyncInventory":
                    return SyncInventory(account, parameter);
                case "SyncTransactions":
                    return SyncTransactions(account, parameter);
                case "WinItem":
                    return WinItem(account, parameter);
                case "ReportPurchaseTier":
                    return ReportPurchaseTier(account, parameter);
                case "ReportLuckySling":
                    return ReportLuckySling(account, parameter);
                case "FetchChallengeStats":
                    return FetchChallengeStats();
                default:
                    throw new Failure(PlayFabErrorCode.CloudScriptNotFound);
            }
        }

        static JsonObject FetchTitleData()
        {
            JsonObject result = new JsonObject();
            string path = Environment.GetEnvironmentVariable("PLAYFAB_TITLE_DATA");
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                using (JsonDocument titleData = JsonDocument.Parse(File.ReadAllText(path)))
                {
                    // Title data values are strings; a value written in the file as JSON is passed on as its text.
                    foreach (JsonProperty entry in titleData.RootElement.EnumerateObject())
                    {
                        result[entry.Name] = entry.Value.ValueKind == JsonValueKind.String ? entry.Value.GetString() : entry.Value.GetRawText();
                    }
                }
            }
            result["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return result;
        }

        static JsonObject PostScore(Account account, JsonElement parameter)
        {
            string board = GetString(parameter, "leaderboard");
            long score = GetLong(parameter, "score");
            if (string.IsNullOrEmpty(board) || score < int.MinValue || score > int.MaxValue)
            {
                throw new Failure(PlayFabErrorCode.InvalidParams);
            }
            bool updated = !TryGetStat(account, board, out int held)
                || (board == DAILY_CHALLENGE_STAT ? score < held : score > held);
            if (updated)
            {
                held = (int)score;
                SetStat(account, board, held);
                Save();
            }
            return new JsonObject { { "score", (long)held }, { "leaderboard", board }, { "updated", updated } };
        }

        static JsonObject SyncInventory(Account account, JsonElement parameter)
        {
            List<object> granted = new List<object>();
            if (TryGet(parameter, "newItems", out JsonElement items) && items.ValueKind == JsonValueKind.Array)
            {
                if (items.EnumerateArray().Any(item => string.IsNullOrEmpty(GetString(item, "id"))))
                {
                    throw new Failure(PlayFabErrorCode.InvalidParams);
                }
                foreach (JsonElement item in items.EnumerateArray())
                {
                    granted.Add(ToJson(Grant(account, GetString(item, "id"), GetStrings(item, "customData"))));
                }
                Save();
            }
            return new JsonObject { { "granted", granted } };
        }

        static JsonObject WinItem(Account account, JsonElement parameter)
        {
            string itemId = GetString(parameter, "itemId");
            if (string.IsNullOrEmpty(itemId))
            {
                throw new Failure(PlayFabErrorCode.InvalidParams);
            }
            Item item = Grant(account, itemId, GetStrings(parameter, "customData"));
            Save();
            return ToJson(item);
        }

        /// <summary>Applies each sent balance change (a balance never goes below 0); the report is a JSON string under "result".</summary>
        static JsonObject SyncTransactions(Account account, JsonElement parameter)
        {
            List<Dictionary<string, object>> transactions = new List<Dictionary<string, object>>();
            if (TryGet(parameter, "missingBalances", out JsonElement balances) && balances.ValueKind == JsonValueKind.Object)
            {
                if (balances.EnumerateObject().Any(change => change.Value.ValueKind != JsonValueKind.Number || !change.Value.TryGetInt32(out int _)))
                {
                    throw new Failure(PlayFabErrorCode.InvalidParams);
                }
                foreach (JsonProperty change in balances.EnumerateObject())
                {
                    int delta = change.Value.GetInt32();
                    account.currency.TryGetValue(change.Name, out int before);
                    int after = Math.Max(0, before + delta);
                    account.currency[change.Name] = after;
                    transactions.Add(new Dictionary<string, object> { { "VirtualCurrency", change.Name }, { "BalanceChange", after - before }, { "Balance", after } });
                }
                Save();
            }
            string report = JsonSerializer.Serialize(new Dictionary<string, object> { { "transactions", transactions } });
            return new JsonObject { { "result", report } };
        }

        static JsonObject ReportPurchaseTier(Account account, JsonElement parameter)
        {
            long tier = GetLong(parameter, "purchaseTier");
            account.userData[PURCHASE_TIER_KEY] = tier.ToString(CultureInfo.InvariantCulture);
            Save();
            return new JsonObject { { PURCHASE_TIER_KEY, account.userData[PURCHASE_TIER_KEY] } };
        }

        static JsonObject ReportLuckySling(Account account, JsonElement parameter)
        {
            long total = GetLong(parameter, "totalLuckySlings");
            if (total < int.MinValue || total > int.MaxValue)
            {
                throw new Failure(PlayFabErrorCode.InvalidParams);
            }
            SetStat(account, LUCKY_SLINGS_STAT, (int)total);
            Save();
            return new JsonObject { { LUCKY_SLINGS_STAT, total } };
        }

        /// <summary>
        /// Today's world stats of the daily challenge as a JSON string under "stats": entries (players with a time today),
        /// top (lowest time), average (mean time) and, with entries, difficulty = 1 - top / average (0..1).
        /// </summary>
        static JsonObject FetchChallengeStats()
        {
            List<int> times = new List<int>();
            foreach (Account account in s_state.accounts)
            {
                if (TryGetStat(account, DAILY_CHALLENGE_STAT, out int value))
                {
                    times.Add(value);
                }
            }
            JsonObject stats = new JsonObject { { "entries", (long)times.Count } };
            if (times.Count > 0)
            {
                long top = times.Min();
                long average = times.Sum(t => (long)t) / times.Count;
                stats["top"] = top;
                stats["average"] = average;
                stats["difficulty"] = average > 0 ? Math.Clamp(1.0 - (double)top / average, 0.0, 1.0) : 0.0;
            }
            else
            {
                stats["top"] = 0L;
                stats["average"] = 0L;
            }
            return new JsonObject { { "stats", JsonWrapper.SerializeObject(stats) } };
        }

        #endregion

        #region Parameters

        /// <summary>The function parameter as JSON (public fields and properties), taken when the call is made.</summary>
        public static JsonElement ReadParameter(object parameter)
        {
            return parameter == null ? default : JsonSerializer.SerializeToElement(parameter, parameter.GetType(), s_options);
        }

        static bool TryGet(JsonElement parent, string name, out JsonElement value)
        {
            value = default;
            return parent.ValueKind == JsonValueKind.Object && parent.TryGetProperty(name, out value) && value.ValueKind != JsonValueKind.Null;
        }

        static string GetString(JsonElement parent, string name)
        {
            return TryGet(parent, name, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }

        static long GetLong(JsonElement parent, string name)
        {
            if (!TryGet(parent, name, out JsonElement value) || value.ValueKind != JsonValueKind.Number || !value.TryGetInt64(out long number))
            {
                throw new Failure(PlayFabErrorCode.InvalidParams);
            }
            return number;
        }

        static Dictionary<string, string> GetStrings(JsonElement parent, string name)
        {
            if (!TryGet(parent, name, out JsonElement value) || value.ValueKind != JsonValueKind.Object)
            {
                return null;
            }
            return value.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText());
        }

        #endregion
    }
}
