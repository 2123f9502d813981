/*
 * Connects the game to PlayFab and keeps local progress in step with the server. Init reads the
 * saved current account and the cloud account list, builds the shared cloud script parameter
 * objects, and schedules a reconnect for a returning player. PlayfabLoginCustom logs in by custom
 * id. OnSuccessfulPlayfabLogin then merges user data, inventory, currencies and statistics, saves
 * and records the account, and fetches title data. Other server work goes through
 * ExecuteCloudScript calls that run only while IsConnected holds, and in the EU that needs
 * accepted GDPR consent. Restore prompts log into another recorded account, and title data sets
 * the clock offset used by GetNow.
 */
using I2.Loc;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Other code reaches this instance through Game.Backend, as the gift description and the report
/// methods below do.
/// </summary>
public class BackendManager {

	public const string PLAYFAB_GRANT_ANNO_WON = "won";
	public const string PLAYFAB_GRANT_ANNO_GIFT = "gift";
	public const string PLAYFAB_GRANT_ANNO_PRIZE = "prize";
	public const string PLAYFAB_GRANT_ANNO_INITIAL = "init";
	public const string PLAYFAB_GRANT_ANNO_OFFLINE = "offline";

	public const string PLAYFAB_ITEM_CLASS_KONG = "kong";
	public const string PLAYFAB_ITEM_CLASS_KONG_CUSTOM = "custom";
	public const string PLAYFAB_ITEM_CLASS_SET = "set";
	public const string PLAYFAB_ITEM_CLASS_THEME = "theme";
	public const string PLAYFAB_ITEM_CLASS_BUNDLE = "bundle";
	public const string PLAYFAB_ITEM_CLASS_CURRENCY = "currency";
	public const string PLAYFAB_ITEM_CLASS_ACCESSORY = "acc";

	/// <summary>
	/// Invoked when the user logs in successfully
	/// </summary>
	internal Action OnLoggedInSuccessfully = () => { };


	/// <summary>
	/// List of known accounts. Init reads it from the save, OnCloudAccountsLoaded merges records
	/// loaded from the cloud into it, and UpdateCloudAccounts writes it back.
	/// </summary>
	[NonSerialized]
	private CloudAccountRecords m_cloudAccountRecords;
	/// <summary>
	/// The account logged into, or last logged into. Null means no login yet, which
	/// HasLoggedInBefore reports. It is persisted as JSON under CURRENT_ACCOUNT by
	/// SaveCurrentAccount.
	/// </summary>
	[NonSerialized]
	private CloudAccountRecords.AccountRecord m_currentAccount;

	/// <summary>
	/// Init creates these shared parameter objects and every cloud script request reuses them, so
	/// Init must run before any request is built or a null reference is thrown.
	/// </summary>
	private CloudScriptFunctionParams m_cloudscriptFunctionParams;
	private ScoreSubmitCloudScriptParams m_cloudscriptFunctionParamsScoreSubmit;
	/// <summary>
	/// WinItem overwrites itemId and customData on this single instance before each request.
	/// </summary>
	private WinItemCloudScriptFunctionParams m_winItemcloudscriptFunctionParams;

	/// <summary>
	/// Account info from the last login payload; PlayerDisplayName reads its Facebook name, and a
	/// login without a payload sets it to null.
	/// </summary>
	private UserAccountInfo m_userAccountInfo;

	public Action<FacebookLoginResult> m_onFacebookLoginComplete;
	public Action<string, Texture2D> OnFriendPicLoaded = (id, pic) => { };
	public Action OnFriendListLoaded = () => { };

	/// <summary>
	/// Seconds that GetNow adds to the device clock. SyncNetworkTime derives it from the server
	/// timestamp, and Init reloads it from the save.
	/// </summary>
	[NonSerialized]
	private int m_networkTimeOffset;

	public enum FacebookLoginResult
	{
		SUCCESS,
		CANCELLED,
		ERROR,
	}

	public class CloudScriptFunctionParams
	{
		public string language;
		public string sku;
		public string staging;
		public string version;
	}

	public class WinItemCloudScriptFunctionParams : CloudScriptFunctionParams
	{
		public string itemId;
		public Dictionary<string, string> customData;
	}

	public class ScoreSubmitCloudScriptParams
	{
		public string sku;
		public string staging;
		public string version;
		public long score;
		public string leaderboard;
		public ulong playerData;
	}

	public ScoreSubmitCloudScriptParams GetCloudscriptFunctionParamsScoreSubmit()
	{
		return m_cloudscriptFunctionParamsScoreSubmit;
	}

	/// <summary>
	/// Returns the same shared instance on every call, so a caller that edits it changes every
	/// later request that uses it.
	/// </summary>
	public CloudScriptFunctionParams GetCloudscriptFunctionParams()
	{
		//We ensure we have a fresh language code
		m_cloudscriptFunctionParams.language = StringTable.GetLanguageCode();
		return m_cloudscriptFunctionParams;
	}

	/// <summary>
	/// Static flags that ApplyMiscParams sets from title data. Their values live outside any
	/// instance.
	/// </summary>
	public static bool ShouldShowEarthKong { get { return m_shouldShowEarthKong; } set { m_shouldShowEarthKong = value; } }
	public static bool ShouldShowStarfishKong { get { return m_shouldShowStarfishKong; } set { m_shouldShowStarfishKong = value; } }
	private static bool m_shouldShowEarthKong = false;
	private static bool m_shouldShowStarfishKong = false;
	private bool m_allowHeavyWork = true;

	/// <summary>
	/// Write-only. Setting it to false also drops the UI blocker that a restore raises, so a login
	/// that ends, in success or failure, releases the screen.
	/// </summary>
	public bool Connecting
	{
		set
		{
			m_connecting = value;
			if (!value)
			{
				m_shouldBlockUI = false;
			}
		}
	}

	public bool AllowHeavyWork { get { return m_allowHeavyWork; } set { m_allowHeavyWork = value; } }

	private bool m_loggingIn;
	private bool m_connecting;
	private bool m_shouldBlockUI;

	/// <summary>
	/// The connect to playfab call we do when the app starts (the one from TryFirstLogin) doesn't report back to the backend manager that it is busy with that login
	/// So as a workaround we use this flag to prevent the pestering for FB login until we are logged in. This won't be an issue once we remove the auto log in at 
	/// start up as discussed
	/// However for the first PlayFab login, a login is trigger at the start up of the game.
	/// That login does not set any flag to indicate the backend manager is busy logging in or connecting.
	/// So all other attempts to login after that initial attemptwill be false. So we add one more flag to indicate whether we have attempted to login at least once
	/// In the future that initial attempt will be the only way we login so none of this will be necessary.
	/// </summary>
	private bool m_attemptedFirstLogIn;

	/// <summary>
	/// Used both for PlayFabSettings.TitleId in Init and in each custom id login request.
	/// </summary>
	public const string TITLE_ID = "YOUR_PLAYFAB_TITLE_ID";

	private const string STAGING_DEV = "dev";
	private const string STAGING_PLAYTEST = "playtest";
	private const string STAGING_LIVE = "live";

	private List<string> m_facebookLoginPermissions = new List<string>() {
		"public_profile",
		"email",
		"user_friends"
	};

	/// <summary>
	/// The account portion of the data save - written locally to icloud
	/// </summary>
	public const string ICLOUD_SAVED_ACCOUNTS = "playfabAccounts";

	/// <summary>
	/// Every cloud script request in this class uses this option, so changing it here switches all
	/// of them.
	/// </summary>
	public static CloudScriptRevisionOption GetCloudRevisionOption() {
		return CloudScriptRevisionOption.Live;
	}

	/// <summary>
	/// Sent as the staging field of each parameter object that Init builds.
	/// </summary>
	public static string GetStagingChannel()
	{
		return STAGING_LIVE;
	}

	private const string USERDATA_KEY_PURCHASE_TIER = "purchaseTier";
	private const string USERDATA_KEY_GIFTS = "gifts";

	private const string USERSTAT_KEY_LUCKY_SLINGS = "luckySlings";

	/// <summary>
	/// Has PlayFab return account info, inventory, currencies, the two user data keys and three
	/// statistics along with the login result, so OnSuccessfulPlayfabLogin can sync without further
	/// calls. The statistic names must match the ones ProcessStats checks.
	/// </summary>
	private readonly GetPlayerCombinedInfoRequestParams LOGIN_USER_INFO_PARAMS = new GetPlayerCombinedInfoRequestParams() {
		GetUserAccountInfo = true,
		GetUserInventory = true,
		GetUserVirtualCurrency = true,
		GetUserData = true,
		UserDataKeys = new List<string>() { USERDATA_KEY_PURCHASE_TIER, USERDATA_KEY_GIFTS },
		GetPlayerStatistics = true,
		PlayerStatisticNames = new List<string>() { "distance", USERSTAT_KEY_LUCKY_SLINGS, "dailyStars" },
	};

	/// <summary>
	/// Gift payload that ProcessUserData reads from the gifts user data record and hands to the
	/// inventory together with the raw JSON.
	/// </summary>
	[System.Serializable]
	public class CloudGiftInfo
	{
		public string description;

		public Dictionary<string, int> balances = new Dictionary<string, int>();
		public string[] items = null;

		private const string DESCRIPTION_FORMAT = "{0} \n {1}";

		/// <summary>
		/// Puts the description on its own line above the currency and item text.
		/// </summary>
		internal string GetDescription()
		{
			return string.Format(DESCRIPTION_FORMAT, description, GetItemsDescription());
		}

		/// <summary>
		/// Builds a comma list of currency amounts, then item names. Example: a balance of 5 for a
		/// currency whose display string is X, plus two known items, gives "X x 5", a newline, then
		/// the two localised names separated by a comma.
		/// </summary>
		private string GetItemsDescription()
		{
			string itemDescription = string.Empty;
			bool renderedNewLine = false;
			if (balances != null && balances.Keys.Count > 0)
			{
				int itemNum = 0;
				foreach (System.Collections.Generic.KeyValuePair<string, int> currencySet in balances)
				{
					if (itemNum > 0)
					{
						itemDescription += ", ";
					}
					if (currencySet.Value > 0)
					{
						string currencyString = CurrencyCodes.GetDisplayString(currencySet.Key);
						if (currencyString.NotNullOrEmpty())
						{
							// Only a currency that was actually written sets this, so the newline
							// before the items appears only when some currency text exists.
							renderedNewLine = true;
							itemDescription += string.Format("{0} x {1}", currencyString, currencySet.Value);
						}
					}
					itemNum++;
				}
			}
			if (items != null && items.Length > 0)
			{
				if (renderedNewLine == true)
				{
					itemDescription += "\n";
				}
				for (int i = 0; i < items.Length; i++)
				{
					if (i > 0)
					{
						itemDescription += ", ";
					}
					// Looks the id up in the PlayFab inventory from the last sync. An id not found
					// there adds only its separator.
					ItemInstance item = Game.Backend.FindItemById(items[i]);
					if (item != null)
					{
						itemDescription += StringTable.Localise(item.DisplayName);
					}
					// Checked after appending, so at index 5 the sixth name is written, then the
					// ellipsis, then the loop stops. At most six names appear, and the ellipsis is
					// added even when the sixth item was the last.
					if (i >= 5)
					{
						itemDescription += "...";
						break;
					}
				}
			}
			return itemDescription;
		}
	}

	/// <summary>
	/// Delta of items that the local syncs report for the server. It is sent as the parameter of
	/// the SyncInventory cloud script.
	/// </summary>
	[System.Serializable]
	public class InventorySync
	{
		public List<Item> newItems = new List<Item>();

		internal bool HasItems()
		{
			return newItems != null && newItems.Count > 0;
		}

		[System.Serializable]
		public class Item
		{
			public string id;
			public Dictionary<string, string> customData;
		}
	}

	private void UpdateMyCustomId(string newId)
	{
		Game.Save.SetStringValue(GameSave.KeyString.GUEST_USER_ID, newId);
	}

	/// <summary>
	/// True while a FetchTitleData request is in flight. Both the success and the error callbacks
	/// clear it.
	/// </summary>
	private bool m_fetchingTitleData;
	private const float FETCH_TITLE_DATA_MIN_INTERVAL = 60;
	private float m_lastFetchTitleData = -1000;
	/// <summary>
	/// A fresh GUID string serves as the custom id when there is no account to log into, or when
	/// the login payload has no custom id.
	/// </summary>
	private string CreateNewCustomId()
	{
		return System.Guid.NewGuid().ToString();
	}

	private static bool m_debugLog = false;

	/// <summary>
	/// Field names read from the FetchTitleData script result.
	/// </summary>
	private const string KEY_LIVEOPS = "liveOps";
	private const string KEY_DAILY_CHALLENGE = "dailyChallenge";
	private const string KEY_DAILY_CHALLENGE_NEXT = "dailyChallengeNext";
	private const string KEY_SERVER_TIMESTAMP = "timestamp";
	private const string KEY_NEWS = "news";
	private const string KEY_MISC_PARAMS = "gameParams";
	private const string KEY_LIVE_EVENT = "liveEvent";
	private const string KEY_LIVE_EVENT_NEXT = "liveEventNext";
	/// <summary>
	/// Keys inside the gameParams JSON that ApplyMiscParams handles.
	/// </summary>
	private const string KEY_AD_INTERVAL_REWARDED = "ads.int.rewarded";
	private const string KEY_AD_INTERVAL_STATIC = "ads.int.static";
	private const string KEY_EARTH_KONG_AVAILABLE = "kong.earth.available";
	private const string KEY_EARTH_KONG_MINVERSION = "kong.earth.minversion";
	private const string KEY_STARFISH_KONG_AVAILABLE = "kong.starfish.available";
	private const string KEY_STARFISH_KONG_MINVERSION = "kong.starfish.minversion";

	/// <summary>
	/// Applies server tuning values. A missing or zero ad interval falls back to the ad manager's
	/// default, so leaving a key out resets that interval instead of keeping the old value.
	/// </summary>
	internal void ApplyMiscParams(JSONObjectTorlavan paramsJSON)
	{
		if (paramsJSON != null)
		{
			//Ad intervals
			int newAdInterval = 0;
			if (paramsJSON.GetField(ref newAdInterval, KEY_AD_INTERVAL_REWARDED) && newAdInterval != 0)
			{
				Game.AdManager.SetUpdatedAdIntervalRewarded(newAdInterval);
			}
			else
			{
				Game.AdManager.SetDefaultIntervalRewarded();
			}
			if (paramsJSON.GetField(ref newAdInterval, KEY_AD_INTERVAL_STATIC) && newAdInterval != 0)
			{
				Game.AdManager.SetUpdatedAdIntervalStatic(newAdInterval);
			}
			else
			{
				Game.AdManager.SetDefaultIntervalStatic();
			}
			// This block only ever sets the earth flag to true. When the key is absent or zero, or
			// the app version is too low, the flag keeps the value it had.
			int earthAvailable = 0;
			int minAppVersion = 0;
			if (paramsJSON.GetField(ref earthAvailable, KEY_EARTH_KONG_AVAILABLE) && earthAvailable != 0)
			{
				// Example: a min version of 120 with Game.Instance.Version 118 leaves the flag
				// alone, while 120 or more turns it on. A min version of 0 is treated as missing.
				if (paramsJSON.GetField(ref minAppVersion, KEY_EARTH_KONG_MINVERSION) && minAppVersion != 0 && Game.Instance.Version >= minAppVersion)
				{
					ShouldShowEarthKong = true;
				}
			}
			int starfishAvailable = 0;
			int starfishMinAppVersion = 0;
			// The starfish flag is recomputed on every call. It is true only when available is
			// non-zero and a non-zero min version is met, and false otherwise.
			if (paramsJSON.GetField(ref starfishAvailable, KEY_STARFISH_KONG_AVAILABLE) && starfishAvailable != 0)
			{
				if (paramsJSON.GetField(ref starfishMinAppVersion, KEY_STARFISH_KONG_MINVERSION) && starfishMinAppVersion != 0 && Game.Instance.Version >= starfishMinAppVersion)
				{
					ShouldShowStarfishKong = true;
				}
				else
				{
					ShouldShowStarfishKong = false;
				}
			}
			else
			{
				ShouldShowStarfishKong = false;
			}
			// The liveOps field is read from the same params object and passed to the live ops
			// manager on each call.
			Game.LiveOps.UpdateData(paramsJSON.GetField(KEY_LIVEOPS));
		}
	}


	/// <summary>
	/// Called basically when the home screen is loaded. So system is ready to recieve requests from the backend
	/// </summary>
	public void Init()
	{
		// IsSyncing is static, so a value left over would block SyncTransactions; Init clears it.
		ServerCurrency.IsSyncing = false;
		//## Local specific init
		string savedAccountRecord = Game.Save.GetStringValue(GameSave.KeyString.CURRENT_ACCOUNT);
		m_currentAccount = null;
		if (savedAccountRecord.NotNullOrEmpty())
		{
			// A corrupt saved record is ignored and leaves the account null, which counts as never
			// logged in.
			try
			{
				m_currentAccount = JsonUtility.FromJson<CloudAccountRecords.AccountRecord>(savedAccountRecord);
			}
			catch
			{
			}
		}
		// EU users who declined server connection are logged out locally, and news is requested
		// through RequestServerUpdateFromTorlavan instead.
		if (Game.GDPRManager.IsUserInEU() && Game.GDPRManager.GetServerConnectState() == GDPRManager.ServerConnectState.DECLINED)
		{
			LogOutFromPlayfab();
			Game.Instance.News.RequestServerUpdateFromTorlavan();
		}

		// Reset so that TriggerTitleDataRefresh waits for a login attempt in this run.
		m_attemptedFirstLogIn = false;
		m_shouldBlockUI = false;

		// Built after the save is read, because GetCloudscriptFunctionParams and every request
		// builder reuse these objects.
		m_cloudscriptFunctionParams = new CloudScriptFunctionParams();
		m_cloudscriptFunctionParams.language = StringTable.GetLanguageCode();
		m_cloudscriptFunctionParams.sku = Game.Instance.SKU;
		m_cloudscriptFunctionParams.staging = GetStagingChannel();
		m_cloudscriptFunctionParams.version = Application.version;

		m_winItemcloudscriptFunctionParams = new WinItemCloudScriptFunctionParams();
		m_winItemcloudscriptFunctionParams.language = StringTable.GetLanguageCode();
		m_winItemcloudscriptFunctionParams.sku = Game.Instance.SKU;
		m_winItemcloudscriptFunctionParams.staging = GetStagingChannel();
		m_winItemcloudscriptFunctionParams.version = Application.version;

		// The score submit parameters carry no language field.
		m_cloudscriptFunctionParamsScoreSubmit = new ScoreSubmitCloudScriptParams();
		m_cloudscriptFunctionParamsScoreSubmit.sku = Game.Instance.SKU;
		m_cloudscriptFunctionParamsScoreSubmit.staging = GetStagingChannel();
		m_cloudscriptFunctionParamsScoreSubmit.version = Application.version;

		// Restores the last known server clock offset, so GetNow is corrected before fresh title
		// data arrives.
		m_networkTimeOffset = Game.Save.GetIntValue(GameSave.KeyInt.BACKEND_TIME_OFFSET);

		//##### INIT SDK & INIT PLAYFAB
		PlayFabSettings.TitleId = TITLE_ID;
		// Only a player with a saved account reconnects automatically, after a 0.7 second
		// LeanTween delay. A first-time player waits for DoFirstLogin.
		if (HasLoggedInBefore())
		{
			LeanTween.delayedCall(0.7f, ConnectToPlayfab);
		}

		//## Cloud specific init
		try
		{
			// A missing or unparsable account list is replaced by an empty one below.
			m_cloudAccountRecords = JsonUtility.FromJson<CloudAccountRecords>(Game.Save.GetStringValue(GameSave.KeyString.ACCOUNTS));
		}
		catch
		{ }
		if (m_cloudAccountRecords.IsNull())
		{
			m_cloudAccountRecords = new CloudAccountRecords();
		}

		// Cloud records that arrive later are merged in OnCloudAccountsLoaded, which may then
		// offer a restore.
		GoogleSaveManager.OnCloudAccountsLoaded += OnCloudAccountsLoaded;
	}

	private void OnInitialInit()
	{
	}

	//## Can be called any time to load the playfab account from the save
	public bool LoadPlayfabAccountFromSave()
	{
		string savedAccountRecord = Game.Save.GetStringValue(GameSave.KeyString.CURRENT_ACCOUNT);
		m_currentAccount = null;
		if (savedAccountRecord.NotNullOrEmpty())
		{
			try
			{
				m_currentAccount = JsonUtility.FromJson<CloudAccountRecords.AccountRecord>(savedAccountRecord);
			}
			catch
			{
			}
		}
		// True only when a record was parsed. An empty or corrupt value returns false and leaves
		// the current account null.
		return m_currentAccount.NotNull();
	}
	
	/// <summary>
	/// Reconnects to the stored current account. While a connect is already running, or when there
	/// is no account, it logs an error and sends nothing.
	/// </summary>
	public void ConnectToPlayfab()
	{
		if (!m_connecting && HasLoggedInBefore())
		{
			InternalConnectToPlayfab(m_currentAccount);
		}
		else
		{
			Debug.LogError("BackendManager: ConnectToPlayfab: Already Connecting or No current account.");
		}
	}

	/// <summary>
	/// Marks the first login as attempted and raises Connecting before any request is sent, so
	/// TriggerTitleDataRefresh, ConnectToPlayfab and UpdateBackend do not start a second login
	/// meanwhile.
	/// </summary>
	private void InternalConnectToPlayfab(CloudAccountRecords.AccountRecord targetAccount)
	{
		m_attemptedFirstLogIn = true;
		Connecting = true;
		if (targetAccount.NotNull())
		{
			m_targetLoginAccount = targetAccount.Copy();
		}
		else
		{
			m_targetLoginAccount = null;
		}
		if (m_targetLoginAccount.NotNull() && m_targetLoginAccount.IsLinkedToFacebook())
		{
			//We just use the custom ID. A facebook ID isnt required (it can link to something, but isnt needed). No Facebook login required to restore.
			PlayfabLoginCustom(m_targetLoginAccount);
		}
		else
		{
			// Both branches log in by custom id; a null target leads to a new GUID and a new
			// account.
			PlayfabLoginCustom(m_targetLoginAccount);
		}
	}

	//## Save the new local record of the cloud account records and send them to icloud
	private void SyncCurrentAccountToCloud()
	{
		// Only accounts valid for restore are recorded. When AddAccount returns false, the save
		// and the upload are skipped.
		if (m_currentAccount.NotNull() && m_currentAccount.IsValidForRestore())
		{
			if (m_cloudAccountRecords.IsNull())
			{
				m_cloudAccountRecords = new CloudAccountRecords();
			}
			if (m_cloudAccountRecords.AddAccount(m_currentAccount))
			{
				UpdateCloudAccounts();
			}
		}
	}

	/// <summary>
	/// Writes the account list to the local save and hands it to GoogleSaveManager, so both copies
	/// hold the same records.
	/// </summary>
	private void UpdateCloudAccounts()
	{
		Game.Save.SetStringValue(GameSave.KeyString.ACCOUNTS, JsonUtility.ToJson(m_cloudAccountRecords));
		GoogleSaveManager.SetCloudAccounts(m_cloudAccountRecords);
	}

	private void TryLoadCloudAccountsRecord()
	{
	}

	[NonSerialized]
	private CloudAccountRecords.AccountRecord m_targetLoginAccount;
	/// <summary>
	/// Logs in with the target's custom id, or a new GUID when the target is null. CreateAccount is
	/// true, so an unknown id creates a new PlayFab account instead of failing. On failure the
	/// error code is kept and Connecting is cleared, which also drops the UI blocker.
	/// </summary>
	private void PlayfabLoginCustom(CloudAccountRecords.AccountRecord targetAccount)
	{
		Connecting = true;
		string loginId = null;
		if (targetAccount.NotNull())
		{
			loginId = targetAccount.GetCustomId();
		}
		else
		{
			loginId = CreateNewCustomId();
		}
		PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest()
		{
			TitleId = TITLE_ID,
			CustomId = loginId,
			CreateAccount = true,
			InfoRequestParameters = LOGIN_USER_INFO_PARAMS,
		},
		(result) => OnSuccessfulPlayfabLogin(result, false, false),
			error =>
			{
				OnApiCallError(error);
				Connecting = false;
			});
	}

	/// <summary>
	/// Clears only the in-memory account. The saved record stays until SaveCurrentAccount runs, and
	/// no PlayFab call is made.
	/// </summary>
	public void LogOutFromPlayfab()
	{
		m_currentAccount = null;
	}

	/// <summary>
	/// Attaches a custom id to the logged-in PlayFab account so later logins can use it. Success is
	/// ignored, and a failure only records the error code.
	/// </summary>
	private void LinkCustomId(string currentCustomId)
	{
		PlayFabClientAPI.LinkCustomID(new LinkCustomIDRequest()
		{ CustomId = currentCustomId },
		(result) => { }, 
		error => OnApiCallError(error), currentCustomId);
	}

	private void OnUnlinkCustomIdFail(PlayFabError obj)
	{
	}

	private void OnUnlinkCustomId(UnlinkCustomIDResult obj)
	{
	}

	/// <summary>
	/// A null account is saved as null, so a later Init or LoadPlayfabAccountFromSave finds no
	/// account.
	/// </summary>
	private void SaveCurrentAccount()
	{
		if (m_currentAccount != null)
		{
			Game.Save.SetStringValue(GameSave.KeyString.CURRENT_ACCOUNT, JsonUtility.ToJson(m_currentAccount));
		}
		else
		{
			Game.Save.SetStringValue(GameSave.KeyString.CURRENT_ACCOUNT, null);
		}
	}

	/// <summary>
	/// Success callback when a login succeeds
	/// </summary>
	private void OnSuccessfulPlayfabLogin(LoginResult result, bool wasFacebookLogin, bool forceInventoryMerge)
	{
		GetPlayerCombinedInfoResultPayload infoPayload = result.InfoResultPayload;
		if (infoPayload != null)
		{
			bool hasNewIdentity = false;
			//if we already have a cloud account
			bool existingCloudAccount = m_currentAccount.NotNull();
			string customId = null;
			// An account without a custom id gets a new one linked, so the record built below has
			// an id for the next login.
			if (infoPayload.AccountInfo != null && infoPayload.AccountInfo.CustomIdInfo != null)
			{
				customId = infoPayload.AccountInfo.CustomIdInfo.CustomId;
			}
			else
			{
				customId = CreateNewCustomId();
				LinkCustomId(customId);
			}
			// A different PlayFab id from a current non-legacy account means the player switched
			// identity, and local inventory, currencies and stats are then replaced rather than
			// merged. Example: current id A, login returns B, so hasNewIdentity is true unless
			// forceInventoryMerge is set.
			if (m_currentAccount != null && !forceInventoryMerge && !m_currentAccount.IsLegacyAccount() && infoPayload.AccountInfo.PlayFabId != m_currentAccount.GetPlayfabId())
			{
				hasNewIdentity = true;
			}
			// The current account is replaced by a new record built from the server's id and the
			// custom id.
			m_currentAccount = new CloudAccountRecords.AccountRecord(infoPayload.AccountInfo.PlayFabId, customId);

			ProcessUserData(infoPayload);

			if (infoPayload.UserInventory != null)
			{
				//In case we had any restorations as of before..
				ProcessInventory(infoPayload.UserInventory, hasNewIdentity);
			}

			if (infoPayload.UserVirtualCurrency != null)
			{
				// cloudFreshStart covers a device with no account logging into an account that
				// already existed on the server, as after a restore. In that case the replace flag
				// passed below is true, just as for a new identity.
				bool cloudFreshStart = !existingCloudAccount && !result.NewlyCreated;

				Game.Inventory.UpdateCurrenciesFromServer(infoPayload.UserVirtualCurrency, (hasNewIdentity || cloudFreshStart));
			}

			if (infoPayload.PlayerStatistics != null)
			{
				//GetStatistics returns the own connecting player's statistics.
				ProcessStats(infoPayload.PlayerStatistics, hasNewIdentity);

				if(result.LastLoginTime.HasValue && !result.NewlyCreated && !existingCloudAccount)
				{
					//User has just moved from another account
					//Allow to skip a lucky slings prompt
					Game.Offers.UpdateLuckySlingTimePostRestore(result.LastLoginTime.Value.ToLocalTime());
				}
			}

			Game.Offers.InvalidateNextDailyWinnables();
			//IE: Causes next refresh to be violent
			if (Game.Stats.GetStatPersistent("prizeRefreshCount") == 1 && Game.Inventory.NumUnlockedCharacters() > 5)
			{
				// Example: with one prize refresh and six unlocked characters, a last login 30
				// hours before GetNow triggers new prizes, while 20 hours does not.
				if (result.LastLoginTime.HasValue)
				{
					DateTime now = GetNow();
					if ((now.ToUniversalTime() - result.LastLoginTime.Value).TotalHours > 24)
					{
						Game.Offers.TriggerNewPrizes();
					}
				}
			}

			m_userAccountInfo = infoPayload.AccountInfo;
			
			// The kong count and coins are stored on the record so restore prompts can show them.
			// They are read after the sync above has updated the inventory.
			m_currentAccount.SetKongs(Game.Inventory.NumUnlockedCharacters());
			m_currentAccount.SetCoins(Game.Inventory.GetCurrency("cn"));
			SyncCurrentAccountToCloud();

			// FetchTitleData is throttled, so a login within 60 seconds of the last fetch does not
			// fetch again.
			FetchTitleData();
		}
		else
		{
			m_userAccountInfo = null;
		}
		// Runs even when there was no payload, so after every login the saved account matches
		// memory.
		SaveCurrentAccount();

		// Players who arrive with more than three unlocked characters skip the initial tutorials.
		if (Game.Inventory.NumUnlockedCharacters() > 3)
		{
			Game.Save.FirstTimeEvents.SkipInitialTutorials();
		}

		if(Game.CustomCharacters.HasGotStartingAccessories())
		{
			Game.Save.FirstTimeEvents.SkipCustomCharacterTutorials();
		}

		// Clearing Connecting also removes a restore's UI blocker. m_lastLoginTime, kept in UTC,
		// drives the 20 hour reconnect in OnReturnToApp.
		m_targetLoginAccount = null;
		Connecting = false;
		m_lastLoginTime = GetNow().ToUniversalTime();
		// force a save
		Game.Instance.SaveData(true);
		// Listeners run last, after all state and the save have been updated.
		OnLoggedInSuccessfully();
	}

	/// <summary>
	/// Merges server statistics into local ones. With clearLocalData the server value wins outright
	/// for lucky slings and distance; otherwise the larger value is kept. A local best distance
	/// above the server's is submitted once, after the loop.
	/// </summary>
	private void ProcessStats(List<StatisticValue> stats, bool clearLocalData)
	{
		bool hadOlderDistance = false;
		int myBest = Game.Scoreboard.GetMyBest();
		for (int i = 0; i < stats.Count; i++)
		{
			StatisticValue stat = stats[i];
			// sync lucky sling count from player stats
			if (stat.StatisticName == USERSTAT_KEY_LUCKY_SLINGS)
			{
				//We limit to a floor of 2 incase one of our pre-restore prompt flows broke somehow and got set to zero or something lethal..
				int existingSessions = (int)Game.Stats.GetStatPersistent("luckySessions");
				// Example: a local 0 is clamped to 2, so a server value of 1 is not applied but a
				// value of 3 is.
				existingSessions = existingSessions.ClampToFloor(2);
				if (clearLocalData)
				{
					Game.Stats.SetStat("luckySessions", stat.Value);
				}
				else
				{
					if (stat.Value > existingSessions)
					{
						Game.Stats.SetStat("luckySessions", stat.Value);
					}
				}
			}

			// sync "best distance" from player stats
			else if (stat.StatisticName == "distance")
			{
				// clamp player stat to localised value
				if (clearLocalData)
				{
					Game.Scoreboard.ServerUpdateBestScore(stat.Value);
				}
				else
				{
					if (stat.Value > myBest)
					{
						Game.Scoreboard.ServerUpdateBestScore(stat.Value);
					}
					else if (stat.Value < myBest)
					{
						// The local best is higher, so the server is brought up to it after the
						// loop.
						hadOlderDistance = true;
					}
				}
			}
			else if (stat.StatisticName == "dailyStars")
			{
				// clamp player stat to localised value
				int statTotal = Game.Save.GetIntValue(GameSave.KeyInt.DAILY_TOTAL_STARS);
				if (statTotal < stat.Value)
				{
					Game.Save.SetIntValue(GameSave.KeyInt.DAILY_TOTAL_STARS, stat.Value);
					GameServices.SubmitScoreCombined(stat.Value, GameServicesDefines.Leaderboards.DAILY_STARS);
				}

			}
		}

		if (hadOlderDistance)
		{
			// Sends the local best to the PlayFab distance leaderboard so the server catches up.
			Game.GameServicesPlayfab.SubmitScore(myBest, GameServicesDefines.Leaderboards.DISTANCE);
		}
	}

	/// <summary>
	/// A tier value that is not numeric is ignored. A gift record that fails to deserialize is
	/// dropped without notice, and the inventory's cloud gift is left unchanged.
	/// </summary>
	private static void ProcessUserData(GetPlayerCombinedInfoResultPayload infoPayload)
	{
		UserDataRecord purchaseTierRecord = null;
		if(infoPayload.UserData != null && infoPayload.UserData.TryGetValue(USERDATA_KEY_PURCHASE_TIER, out purchaseTierRecord))
		{
			int recordTierValue = 0;
			if(int.TryParse(purchaseTierRecord.Value, out recordTierValue))
			{
				Game.Offers.UpdatePurchaseTier(recordTierValue, true);
			}
		}
		UserDataRecord giftRecord = null;
		if(infoPayload.UserData != null && infoPayload.UserData.TryGetValue(USERDATA_KEY_GIFTS, out giftRecord) && giftRecord.Value.NotNullOrEmpty())
		{
			try
			{
				CloudGiftInfo giftInfo = JsonWrapper.DeserializeObject<CloudGiftInfo>(giftRecord.Value);
				Game.Inventory.SetCloudGift(giftInfo, giftRecord.Value);
			}
			catch
			{
			}
		}
	}


	/// <summary>
	/// Does nothing while connecting or before any login attempt in this run. Otherwise it fetches
	/// title data when connected, or reconnects, and a successful login then fetches the data
	/// itself.
	/// </summary>
	public void TriggerTitleDataRefresh()
	{
		if (IsConnecting() || !m_attemptedFirstLogIn)
		{
			return;
		}
		if (IsConnected())
		{
			if (!m_fetchingTitleData)
			{
				FetchTitleData();
			}
		}
		else
		{
			ConnectToPlayfab();
		}
	}

	/// <summary>
	/// Lets the next FetchTitleData call pass its 60 second throttle straight away.
	/// </summary>
	public void ResetTitleDataFetchTime()
	{
		m_lastFetchTitleData = -1000;
	}

	private void FetchTitleData()
	{
		// Throttled to one fetch per 60 seconds of Time.time, which a level load does not restart.
		// The -1000 starting value lets the first call pass.
		if (IsConnected() && !m_fetchingTitleData && Time.time - m_lastFetchTitleData > FETCH_TITLE_DATA_MIN_INTERVAL)
		{
			// The time is stamped before the request is sent, so a failed fetch still waits out
			// the interval.
			m_lastFetchTitleData = Time.time;

			ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
			request.FunctionName = "FetchTitleData";
			request.RevisionSelection = GetCloudRevisionOption();
			request.FunctionParameter = GetCloudscriptFunctionParams();

			m_fetchingTitleData = true;
			PlayFabClientAPI.ExecuteCloudScript(request, OnFetchTitleData, OnFetchTitleDataError, null);
		}
	}

	private const string CLOUDFUNCTION_SYNC_TRANSACTIONS = "SyncTransactions";

	private const string KEY_RESULT = "result";

	/// <summary>
	/// Shape of the JSON string found under result in the SyncTransactions output. It is read with
	/// JsonUtility, so the field names must match the server's exactly.
	/// </summary>
	[System.Serializable]
	public class SyncTransactionsResult
	{
		public TransactionResult[] transactions;
	}

	[System.Serializable]
	public class TransactionResult
	{
		public string VirtualCurrency;
		public int BalanceChange;
		public int Balance;
	}

	/// <summary>
	/// Sends each currency's unsynced balance to the SyncTransactions script. OnComplete runs once
	/// on each path: with null when offline, when a sync is already running, on error, or when the
	/// reply cannot be parsed.
	/// </summary>
	internal void SyncTransactions(Dictionary<string, ServerCurrency> currencies, Action<SyncTransactionsResult> OnComplete)
	{
		if (!IsConnected())
		{
			OnComplete(null);
			return;
		}
		// IsSyncing is a static guard shared with ServerCurrency. It is set before the request and
		// cleared in both callbacks.
		if (ServerCurrency.IsSyncing)
		{
			Debug.LogError("Check IsSyncingTransactions before calling SyncTransactions");
			OnComplete(null);
			return;
		}
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
		request.FunctionName = CLOUDFUNCTION_SYNC_TRANSACTIONS;
		request.RevisionSelection = GetCloudRevisionOption();

		Dictionary<string, int> missingBalanceSyncs = new Dictionary<string, int>();
		foreach (ServerCurrency curr in currencies.Values)
		{
			if (curr.HasUnsynced())
			{
				// OnBalanceSyncRequest is called only for currencies with unsynced changes, and
				// its result is sent keyed by currency code.
				missingBalanceSyncs[curr.Code] = curr.OnBalanceSyncRequest();
			}
		}
		var record = Game.Backend.GetCloudscriptFunctionParams();
		// An anonymous object adds missingBalances to the standard fields. The language comes
		// fresh from GetCloudscriptFunctionParams.
		request.FunctionParameter = new { language = record.language, sku = record.sku, staging = record.staging, version = record.version, missingBalances = missingBalanceSyncs };

		ServerCurrency.IsSyncing = true;
		PlayFabClientAPI.ExecuteCloudScript(request, (result) =>
		{
			Debug.Log(result.ToString());
			SyncTransactionsResult transReport = null;
			try
			{
				JsonObject jsonResult = result.FunctionResult as JsonObject;

				string transactionData;
				// The result field must hold a JSON string. Anything else, or a non-object reply,
				// leaves transReport null through the catch.
				if (jsonResult.TryGetValue(KEY_RESULT, out transactionData))
				{
					transReport = JsonUtility.FromJson<SyncTransactionsResult>(transactionData);
				}
			}
			catch
			{
			}
			ServerCurrency.IsSyncing = false;
			OnComplete(transReport);
		}, (error) =>
		{
			ServerCurrency.IsSyncing = false;
			OnComplete(null);
		});
	}

	/// <summary>
	/// Linear search of the inventory from the last login or inventory callback. It returns null
	/// before any inventory has arrived.
	/// </summary>
	internal ItemInstance FindItemById(string itemId)
	{
		if (m_inventory.NotNull())
		{
			for (int i = 0; i < m_inventory.Count; i++)
			{
				if (m_inventory[i].ItemId == itemId)
				{
					return m_inventory[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Clears the in-flight flag first, then applies each optional section on its own. A missing
	/// key simply skips its section.
	/// </summary>
	private void OnFetchTitleData(ExecuteCloudScriptResult result)
	{
		m_fetchingTitleData = false;
		if (result.NotNull())
		{
			if (result.FunctionResult.NotNull())
			{
				JsonObject jsonResult = result.FunctionResult as JsonObject;

				// Stamped with GetNow, so OnReturnToApp measures its 60 minute gap on the same
				// corrected clock.
				Game.Save.SetStringValue(GameSave.KeyString.LAST_TITLE_DATA_FETCH, "" + GetNow().ToString(CultureInfo.InvariantCulture));

				if (jsonResult.TryGetValue(KEY_SERVER_TIMESTAMP, out object currentTimeObj))
				{
					// The timestamp is converted by Utils.GetDateTimeFromJSMillis. A zero value is
					// ignored, so the stored offset is kept.
					long timeMillis = Convert.ToInt64(currentTimeObj);

					if (timeMillis != 0)
					{
						DateTime networkTime = Utils.GetDateTimeFromJSMillis(timeMillis);
						SyncNetworkTime(networkTime);
					}
				}

				string challengeToday;
				string challengeNext;
				// Today's challenge and the next one must both be present for either to be
				// applied.
				if (jsonResult.TryGetValue(KEY_DAILY_CHALLENGE, out challengeToday)
					&& jsonResult.TryGetValue(KEY_DAILY_CHALLENGE_NEXT, out challengeNext))
				{
					Game.DailyChallengeManager.ApplyDailyChallengeServerUpdate(challengeToday, challengeNext);
				}

				string news;
				if (jsonResult.TryGetValue(KEY_NEWS, out news))
				{
					Game.Instance.News.ApplyNewsUpdate(news);
				}

				string paramsJSON;
				if (jsonResult.TryGetValue(KEY_MISC_PARAMS, out paramsJSON))
				{
					ApplyMiscParams(JSONObjectTorlavan.Create(paramsJSON, -2, false, false));
				}

				string liveEvent;
				string liveEventNext = null;
				// The next live event is optional and stays null when absent.
				if (jsonResult.TryGetValue(KEY_LIVE_EVENT, out liveEvent))
				{
					jsonResult.TryGetValue(KEY_LIVE_EVENT_NEXT, out liveEventNext);
					Game.LiveEvents.ServerUpdate(liveEvent, liveEventNext);
				}
			}
			else
			{
				// A null function result counts as an error in fetching the challenge.
				Debug.LogError("BackendManager: OnFetchDailyChallenge Script error. ");
				Game.DailyChallengeManager.RegisterErrorGettingChallenge();
			}
		}
	}

	/// <summary>
	/// Clearing the flag lets a later refresh retry, though the throttle time set in FetchTitleData
	/// still applies.
	/// </summary>
	private void OnFetchTitleDataError(PlayFabError err)
	{
		Game.DailyChallengeManager.RegisterErrorGettingChallenge();
		m_fetchingTitleData = false;
		OnApiCallError(err);
	}

	/// <summary>
	/// Sends nothing when not connected.
	/// </summary>
	public void FetchChallengeStats()
	{
		if (IsConnected())
		{
			ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
			request.FunctionName = "FetchChallengeStats";
			request.RevisionSelection = GetCloudRevisionOption();
			request.FunctionParameter = GetCloudscriptFunctionParams();


			PlayFabClientAPI.ExecuteCloudScript(request, OnFetchChallengeStats, OnApiCallError);
		}
	}

	/// <summary>
	/// OnFetchChallengeStatsCallback fires only when a stats entry was present in the reply.
	/// </summary>
	void OnFetchChallengeStats(ExecuteCloudScriptResult result)
	{
		if (result.FunctionResult != null)
		{
			JsonObject jsonResult = result.FunctionResult as JsonObject;
			const string KEY_STATS = "stats";
			string statsJSON;
			if (jsonResult.TryGetValue(KEY_STATS, out statsJSON))
			{
				Game.DailyChallengeManager.ApplyChallengeStats(statsJSON);
				OnFetchChallengeStatsCallback();
			}
		}
	}

	public Action OnFetchChallengeStatsCallback = () => { };

	public Action OnGotNewFacebookRequestsCallback = () => { };


	/// <summary>
	/// Last non-success error code from any API call. UpdateBackend resets it for the two token
	/// errors.
	/// </summary>
	private PlayFabErrorCode m_lastErrorGot = PlayFabErrorCode.Success;
	/// <summary>
	/// The failure callbacks in this class route here, and only the error code is kept.
	/// </summary>
	public void OnApiCallError(PlayFabError err)
	{
		if (err.Error != PlayFabErrorCode.Success)
		{
			m_lastErrorGot = err.Error;
		}
	}

	/// <summary>
	/// Merges the server inventory without clearing local items.
	/// </summary>
	private void OnGetInventoryCallback(GetUserInventoryResult result)
	{
		ProcessInventory(result.Inventory, false);
	}

	/// <summary>
	/// PlayFab item instances from the last inventory sync; FindItemById and
	/// GetPlayfabInventoryItem search this list.
	/// </summary>
	private List<ItemInstance> m_inventory;

	private float m_picDownloadRetryTime;
	private float m_reconnectTimer;
	[NonSerialized]
	private bool m_isFetchingFriends;
	private const float FRIEND_LIST_REFRESH_MIN_INTERVAL = 60;
	[NonSerialized]
	private float m_lastFriendRefreshTime = -60;
	private WWW m_picDownloadRequest;
	private string m_currentPicDownloadId;
	public Dictionary<string, Texture2D> m_friendPics = new Dictionary<string, Texture2D>();

	/// <summary>
	/// This will have been a client update, or initial sync, may need to later post back to central store if there are local discrepancies.
	/// </summary>
	private void ProcessInventory(List<ItemInstance> items, bool clearExisting)
	{
		// Keeps the server list, then lets the inventory and the custom characters each record
		// their local differences into one shared delta. The delta is uploaded in a single
		// SyncInventory call.
		m_inventory = items;
		InventorySync inventoryDelta = new InventorySync();
		Game.Inventory.SyncInventoryFromCloud(items, inventoryDelta, clearExisting);
		Game.CustomCharacters.SyncAccessoriesFromCloud(items, inventoryDelta, clearExisting);
		

		SyncLocalInventory(inventoryDelta);
	}

	private ItemInstance GetPlayfabInventoryItem(string itemId)
	{
		if (m_inventory.NotNull())
		{
			for (int i = 0; i < m_inventory.Count; i++)
			{
				if (m_inventory[i].ItemId == itemId)
				{
					return m_inventory[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Sends nothing when offline or when the delta is empty, so callers may pass an empty sync. An
	/// unsent delta is not kept for later.
	/// </summary>
	private void SyncLocalInventory(InventorySync inventoryDelta)
	{
		if (IsConnected() && inventoryDelta != null && inventoryDelta.HasItems())
		{
			ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
			request.FunctionName = "SyncInventory";
			request.RevisionSelection = GetCloudRevisionOption();
			request.FunctionParameter = inventoryDelta;

			PlayFabClientAPI.ExecuteCloudScript(request, OnSyncLocalInventory, OnApiCallError, null);
		}
	}
	private void OnSyncLocalInventory(ExecuteCloudScriptResult result)
	{
		Debug.Log("BackendManager: OnSyncLocalInventory \n" + JsonWrapper.SerializeObject(result));
	}

	public bool HasHadRestorePrompt()
	{
		return Game.Save.GetIntValue(GameSave.KeyInt.HAS_HAD_RESTORE_PROMPT) > 0;
	}

	/// <summary>
	/// Passes a null target, so a fresh GUID custom id creates a new PlayFab account.
	/// </summary>
	internal void DoFirstLoginWithoutFacebook()
	{
		PlayfabLoginCustom(null);
	}

	/// <summary>
	/// Special login for VERY first login (intro screens).
	/// Now we must call TriggerAutomaticRestore later to initiate the restoration flow.
	/// </summary>
	internal void DoFirstLogin()
	{
		DoFirstLoginWithoutFacebook();
	}

	/// <summary>
	/// prompt user to ask if they want to restore their account when they login for the first time on a new device
	/// </summary>
	/// <returns>whether the flow has started</returns>
	public bool TriggerAutomaticRestore()
	{
		// Offers a restore only on a device that has never logged in, is neither connected nor
		// connecting, has recorded cloud accounts, and has not shown the prompt before.
		if (!HasHadRestorePrompt() && m_cloudAccountRecords != null && m_cloudAccountRecords.HasAccounts() && !HasLoggedInBefore() && !IsConnectedOrConnecting())
		{
			//OFFER RESTORE
			if (DoRestore())
			{
				// The prompt flag is set only when a dialog was actually shown. A restore blocked
				// by GDPR state, or no valid record, leaves the flag unset, so the offer can come
				// back later.
				Game.Save.SetIntValue(GameSave.KeyInt.HAS_HAD_RESTORE_PROMPT, 1);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Shows a restore dialog for the first recorded account, at or after offset, whose id differs
	/// from the current one, and returns whether a dialog was shown. EU users without accepted
	/// server consent get no dialog.
	/// </summary>
	private bool DoRestore(int offset = 0)
	{
		if (Game.GDPRManager.IsUserInEU())
		{
			if (Game.GDPRManager.GetServerConnectState() == GDPRManager.ServerConnectState.DECLINED || Game.GDPRManager.GetServerConnectState() == GDPRManager.ServerConnectState.UNREQUESTED)
			{
				return false;
			}
		}

		CloudAccountRecords.AccountRecord accountToRestore = null;
		bool restorePromptOffsetedExceededPage1 = false;
		if (m_cloudAccountRecords != null && m_cloudAccountRecords.HasAccounts() && offset < m_cloudAccountRecords.records.Count)
		{
			// Example: records A, B, C with current A and offset 0. B is chosen and offset becomes
			// 1, and C sets the flag that adds the More button. Pressing More calls DoRestore(2),
			// which offers C with no More button.
			for (int i = offset; i < m_cloudAccountRecords.records.Count; i++)
			{
				CloudAccountRecords.AccountRecord record = m_cloudAccountRecords.records[i];
				if (m_currentAccount == null || m_currentAccount.GetPlayfabId() != record.GetPlayfabId())
				{
					if (accountToRestore.IsNull())
					{
						accountToRestore = record;
						offset = i;
						continue;
					}
					else
					{
						//prompt limited to back and forth flicks on the first two next available accounts
						restorePromptOffsetedExceededPage1 = true;
					}
				}
			}
		}
		if (accountToRestore.NotNull() && accountToRestore.IsValidForRestore())
		{
			Game.UI.Dialog.ShowDialog(
				//Title
				"GAME/CLOUD_ACCOUNT_RESTORE_TITLE",
				//Body
				StringTable.LocaliseWithInsertions("GAME/CLOUD_ACCOUNT_RESTORE_MSG", accountToRestore.GetKongs(), accountToRestore.GetCoins()),
				(btn) => { if (btn == UIDialog.ButtonPressed.BUTTON_0)
					{
						//Fast Restore
						//Account is not linked to a facebook record, so login with the customId. This account will link the playfab account to the custom ID it already has,
						//no need to generate a new custom id. If the user decides to link to facebook, we will deal with it then.
						accountToRestore.UnLinkFacebook();
						//We cant be assured the login will be quick (i.e from cache) - 
						//if there are bugs, eg cancelling the loading of the cloud account record could cause a screen lock
						//In the future we should probably put in a timeout in those cases and allow a retry
						m_shouldBlockUI = true;
						// The blocker goes up before connecting, and Connecting = false after
						// success or failure lowers it.
						InternalConnectToPlayfab(accountToRestore);
						// Marked here too, so a restore chosen from a manual prompt or through
						// More also counts as having had the prompt.
						Game.Save.SetIntValue(GameSave.KeyInt.HAS_HAD_RESTORE_PROMPT, 1);
					}
				else if(btn == UIDialog.ButtonPressed.BUTTON_1)
					{
						//cancel
					}
				else if (btn == UIDialog.ButtonPressed.BUTTON_2)
				{
					//next account
						DoRestore(offset + 1);
				}
				},
				"GAME/CLOUD_ACCOUNT_LOGIN_RESTORE", "GAME/CANCEL",
				restorePromptOffsetedExceededPage1 ? "GAME/MORE" : null, UIDialog.LocaliseFlags.TITLE | UIDialog.LocaliseFlags.BUTTONS, false,
				UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerMonkeyCurious)
				);
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Merges the loaded records into the local list, keeping the current account, uploads when the
	/// merge asks for it, and then may offer a restore.
	/// </summary>
	private void OnCloudAccountsLoaded(CloudAccountRecords updatedAccounts)
	{
		m_cloudAccountRecords.Merge(updatedAccounts, m_currentAccount);
		if (m_cloudAccountRecords.NeedsUpload())
		{
			UpdateCloudAccounts();
		}
		TriggerAutomaticRestore();
	}



	public bool HasCloudAccount()
    {
		return !(m_cloudAccountRecords.IsNull());
	}

	/// <summary>
	/// Used to control whether we allow pestering the firt time. It will be pestering again after that (isConnecting or isConnected will then be true)
	/// </summary>
	/// <returns></returns>
	internal bool HasLoggedInBefore()
	{
		return !(m_currentAccount == null);
	}

	/// <summary>
	/// True only when no dialog is open, there is no account and no connection, enough characters
	/// are unlocked, and the device is online. EU users also need accepted server consent.
	/// </summary>
	internal bool IsTimeForFirstLoginPrompt()
	{
		if (!Game.UI.Dialog.IsShowingDialog() && !HasLoggedInBefore() && !IsConnected() && !IsConnecting() && HasPassedNoLoginPeriod() && Game.IsOnline())
		{
			if (Game.GDPRManager.IsUserInEU())
			{
				if(Game.GDPRManager.GetServerConnectState() ==  GDPRManager.ServerConnectState.ACCEPTED)
				{
					return true;
				}
			}
			else
			{
				return true;
			}
		}
		return false;
	}

	internal bool IsTimeForAgeConsentPrompt()
	{
		if (!Game.UI.Dialog.IsShowingDialog() && HasPassedNoLoginPeriod() && Game.GDPRManager.IsUserInEU() && Game.GDPRManager.GetConsentAge() == GDPRManager.AgeState.UNREQUESTED)
		{
			//We withold this prompt until at least after round 3
			return Game.Stats.GetStatPersistent("sessions") > 3;
		}
		return false;
	}
	/// <summary>
	/// The no-login period ends once four non-premium characters are unlocked.
	/// </summary>
	private bool HasPassedNoLoginPeriod()
	{
		return Game.Inventory.GetNumUnlockedNonPremium() >= 4;
	}
	/// <summary>
	/// Example: an offset of 90 puts GetNow 90 seconds ahead of the device clock. The result is
	/// local time, so comparisons with server UTC values convert it first.
	/// </summary>
	public System.DateTime GetNow()
	{
		return System.DateTime.Now.AddSeconds(m_networkTimeOffset);
	}
	/// <summary>
	/// Does nothing while connecting. When offline, or when there is no other account to offer, it
	/// explains why: EU users without accepted consent get a privacy message and the privacy
	/// options, and everyone else gets a no accounts found message.
	/// </summary>
	internal void TriggerManualRestore()
	{
		if (!IsConnecting())
		{
			if (!Game.IsOnline() || !DoRestore())
			{
				if (Game.GDPRManager.IsUserInEU())
				{
					if (Game.GDPRManager.GetServerConnectState() == GDPRManager.ServerConnectState.DECLINED || Game.GDPRManager.GetServerConnectState() == GDPRManager.ServerConnectState.UNREQUESTED)
					{
						//## Refuser - prompt
						Game.UI.Dialog.ShowDialogOk("GAME/SORRY", "GAME/GDPR_SERVER_PROMPT_RESTORE", null, UIDialog.LocaliseFlags.ALL, UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerMonkeyHurt));
						Game.UI.Options.OnClickPrivacyButton();
						return;
					}
				}
				Game.UI.Dialog.ShowDialogOk("GAME/SORRY", "GAME/CLOUD_ACCOUNT_NONE_FOUND", null, UIDialog.LocaliseFlags.ALL, UIResourceTextures.GetKongSprite(UIResourceTextures.KongSprites.stickerMonkeyHurt));
			}
		}
	}

	/// <summary>
	/// Reads pairs of language code and text, such as en, Hello, fr, Bonjour. The first code that
	/// matches the current language, ignoring case, wins, and its text gets the right-to-left or
	/// Persian conversion unless ignoreRTLFix is set. With no match the first text is returned, and
	/// fewer than two entries give an empty string.
	/// </summary>
	public static string LocaliseFromArray(string[] localised, bool ignoreRTLFix = false)
	{
		if (localised != null && localised.Length >= 2)
		{
			string languageCode = StringTable.GetLanguageCode();
			// The i + 1 bound skips a trailing code that has no text.
			for (int i = 0; i + 1 < localised.Length; i += 2)
			{
				if (languageCode.CompareCaseInsensitive(localised[i]))
				{
					if (LocalizationManager.IsRight2Left && !ignoreRTLFix)
					{
						return LocalizationManager.ApplyRTLfix(NativeUtils.ReplaceNewLineInString(localised[i + 1]));
					}
					if (languageCode == "fa" || LocalizationManager.CurrentLanguage == "Persian")
					{
						if (!ignoreRTLFix)
						{
							return Fa.faConvert(NativeUtils.ReplaceNewLineInString(localised[i + 1]));
						}
					}
					return localised[i + 1];
				}
			}
			return localised[1];
		}
		return string.Empty;
	}

	/// <summary>
	/// UTC time of the last successful login in this run. It stays null until then, which skips the
	/// 20 hour check in OnReturnToApp.
	/// </summary>
	private DateTime? m_lastLoginTime = null;

	/// <summary>
	/// Called when the app resumes. Reconnects if the last login is more than
	/// 20 hours old, otherwise refreshes the title data when the last fetch
	/// is more than an hour old
	/// </summary>
	internal void OnReturnToApp()
	{
		// Defaults to now, so with no stored fetch time the 60 minute check below fails and this
		// path triggers no refresh.
		DateTime latestFetch = GetNow();
		string latestFetchData = Game.Save.GetStringValue(GameSave.KeyString.LAST_TITLE_DATA_FETCH);
		if (latestFetchData.NotNullOrEmpty())
		{
			// The stored value was written with the invariant culture, so a change of the device's
			// culture between write and read does not change how it parses.
			latestFetch = DateTime.Parse(latestFetchData, CultureInfo.InvariantCulture);
		}

		if (HasLoggedInBefore() && IsConnected() && !IsConnecting() && m_lastLoginTime.HasValue) //if we were already connected
		{
			DateTime now = GetNow();
			TimeSpan timeSinceLastLogin = now.ToUniversalTime() - m_lastLoginTime.Value;
			// Example: a last login 21 hours ago reconnects, and success fetches title data. At 19
			// hours the method falls through to the title data check.
			if (timeSinceLastLogin.TotalHours > 20)
			{
				ConnectToPlayfab();
				return;
			}
		}
		if (!m_fetchingTitleData)
		{
			// Both times come from GetNow, so the stored fetch time and now are on the same
			// corrected clock.
			if ((GetNow() - latestFetch).TotalMinutes > 60)
			{
				TriggerTitleDataRefresh();
			}
		}
	}

	//##### PlayFab - Public functions.

	/// <summary>
	/// Checks whether all connection steps were successful
	/// </summary>
	/// <returns></returns>
	public bool IsConnected()
	{
		// In the EU a PlayFab session counts only with accepted server consent and a current
		// account. Elsewhere the PlayFab client login alone decides.
		if (Game.GDPRManager.IsUserInEU())
		{
			if (Game.GDPRManager.GetServerConnectState() == GDPRManager.ServerConnectState.ACCEPTED)
			{
				return m_currentAccount.NotNull() && PlayFabClientAPI.IsClientLoggedIn();
			}
			return false;
		}
		return PlayFabClientAPI.IsClientLoggedIn();
	}

	/// <summary>
	/// Checks whether all connection steps were started
	/// </summary>
	/// <returns></returns>
	public bool IsConnectedOrConnecting()
	{
		return IsConnected() || IsConnecting();
	}

	public bool IsLoggingIn()
	{
		return m_loggingIn;
	}

	public bool IsConnecting()
	{
		return m_connecting;
	}

	public bool ShouldShowUIBlocker()
	{
		return m_shouldBlockUI;
	}

	public bool IsLoggedInAndOnFacebook()
	{
		return IsConnected() && IsFacebookSDKLoggedIn();
	}

	private bool IsFacebookSDKLoggedIn()
	{
		return false;
	}

	/// <summary>
	/// Empty string when not connected or without an account.
	/// </summary>
	public string UserId
	{
		get
		{
			if (IsConnected() && m_currentAccount.NotNull())
			{
				return m_currentAccount.GetPlayfabId();
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Static, so the friend list is shared by every instance.
	/// </summary>
	public static List<FriendInfo> m_friends = new List<FriendInfo>();

	/// <summary>
	/// Returns the player's own display name for their id, a friend's Facebook full name, or an
	/// empty string for an unknown id or a friend without Facebook info. When UserId is empty, an
	/// empty id matches it and returns the player's name.
	/// </summary>
	public string GetPlayerNameByPlayFabId(string playfabId)
	{
		if (playfabId == UserId)
		{
			return PlayerDisplayName;
		}
		for (int i = 0; i < m_friends.Count; i++)
		{
			if (m_friends[i].FriendPlayFabId == playfabId && m_friends[i].FacebookInfo != null)
			{
				return m_friends[i].FacebookInfo.FullName;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// An empty id means the player. A missing picture falls back to Game.UI.DefaultPlayerPic.
	/// </summary>
	internal Texture2D GetFriendPic(string playfabId)
	{
		if (playfabId.IsNullOrEmpty())
		{
			playfabId = UserId;
		}
		Texture2D pic = GetFriendPicInternal(playfabId);
		if (pic.IsNull())
		{
			pic = Game.UI.DefaultPlayerPic;
		}
		return pic;
	}

	/// <summary>
	/// The null check keeps a null id away from Dictionary.TryGetValue, which throws on a null key.
	/// </summary>
	private Texture2D GetFriendPicInternal(string playfabId)
	{
		if (playfabId.NotNull() && m_friendPics.TryGetValue(playfabId, out Texture2D pic))
		{
			return pic;
		}

		return null;
	}

	public string PlayerDisplayName
	{
		get
		{
			if (m_userAccountInfo != null && m_userAccountInfo.FacebookInfo != null)
			{
				return m_userAccountInfo.FacebookInfo.FullName;
			}
			return StringTable.Localise("GAME/ME");
		}
	}

	/// <summary>
	/// Appends each friend whose id appears in no leaderboard row; a null leaderboard adds all
	/// friends. The output list is not cleared first.
	/// </summary>
	public void GetNonScoredFriends(GameServices.LeaderboardBase scored, List<FriendInfo> nonScored)
	{
		for (int i = 0; i < m_friends.Count; i++)
		{
			bool found = false;
			if (scored.NotNull())
			{
				for (int j = 0; j < scored.GetNumRows(); j++)
				{
					if (scored.GetRow(j).PlayerId == m_friends[i].FriendPlayFabId)
					{
						found = true;
					}
				}
			}
			if (!found)
			{
				nonScored.Add(m_friends[i]);
			}
		}
	}

	/// <summary>
	/// Clears stale authentication errors and periodically retries the connection
	/// when an account exists but is not connected
	/// </summary>
	public void UpdateBackend()
	{
		// reset some things on load
		if (m_lastErrorGot == PlayFabErrorCode.InvalidFacebookToken
			|| m_lastErrorGot == PlayFabErrorCode.AuthTokenDisabled)
		{
			m_lastErrorGot = PlayFabErrorCode.Success;
		}
		if (m_currentAccount.NotNull() && !IsConnected() && !m_connecting && !m_loggingIn)
		{
			// Adds frame time only while an account exists but is disconnected and idle. A
			// reconnect then happens at most once per 60 seconds, and only when online.
			m_reconnectTimer += Time.deltaTime;
			if (m_reconnectTimer > 60f && Game.IsOnline())
			{
				m_reconnectTimer = 0f;
				ConnectToPlayfab();
			}
		}
	}
	internal Texture2D PlayerPic()
	{
		return GetFriendPic(UserId);
	}

	internal void DebugPrintCloudAccounts()
    {
		if(m_cloudAccountRecords != null)
        {
			Debug.Log(JsonUtility.ToJson(m_cloudAccountRecords));
        }
		if (m_currentAccount != null)
		{
			Debug.Log(JsonUtility.ToJson(m_currentAccount));
		}
	}


	/// <summary>
	/// Fills itemId and customData on the shared win-item parameters. Nothing is sent when offline.
	/// </summary>
	internal void WinItem(string itemId, Dictionary<string, string> customData)
    {
		if (IsConnected())
		{
			var request = new ExecuteCloudScriptRequest();
			request.FunctionName = "WinItem";
			request.RevisionSelection = GetCloudRevisionOption();
			m_winItemcloudscriptFunctionParams.itemId = itemId;
			m_winItemcloudscriptFunctionParams.customData = customData;
			request.FunctionParameter = m_winItemcloudscriptFunctionParams;
			PlayFabClientAPI.ExecuteCloudScript(request, OnUnlockItemCallback, OnApiCallError);
		}
	}

	private void OnUnlockItemCallback(ExecuteCloudScriptResult result)
	{
		Debug.Log("BackendManager: OnUnlockItemCallback \n" + PlayFab.Json.JsonWrapper.SerializeObject(result));
	}

	/// <summary>
	/// Used after winning crates - sync crates won back to the cloud
	/// </summary>
	/// <param name="syncItems"></param>
	internal void WinItemsMultiple(InventorySync syncItems)
	{
		SyncLocalInventory(syncItems);
	}

	/// <summary>
	/// Sends the tier along with the standard fields. Calls made while offline are dropped.
	/// </summary>
	internal void ReportPurchaseTier(int tier)
	{
		if (IsConnected())
		{
			ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
			request.FunctionName = "ReportPurchaseTier";
			request.RevisionSelection = GetCloudRevisionOption();
			var record = Game.Backend.GetCloudscriptFunctionParams();
			request.FunctionParameter = new { language = record.language, sku = record.sku, staging = record.staging, version = record.version, purchaseTier = tier };

			PlayFabClientAPI.ExecuteCloudScript(request, OnReportPurchaseTier, OnApiCallError);
		}
	}

	private void OnReportPurchaseTier(ExecuteCloudScriptResult result)
	{
	}

	/// <summary>
	/// Sends the running lucky sling total; the reply is ignored, and failures only record the
	/// error code.
	/// </summary>
	internal void ReportLuckySling(int totalSlings)
	{
		if (IsConnected())
		{
			var request = new ExecuteCloudScriptRequest();
			request.FunctionName = "ReportLuckySling";
			request.RevisionSelection = GetCloudRevisionOption();
			var record = Game.Backend.GetCloudscriptFunctionParams();
			request.FunctionParameter = new { language = record.language, sku = record.sku, staging = record.staging, version = record.version, totalLuckySlings = totalSlings };
			PlayFabClientAPI.ExecuteCloudScript(
				request,
				(ExecuteCloudScriptResult result) =>
				{
				},
				(PlayFabError error) => OnApiCallError(error));
		}
	}

	/// <summary>
	/// Stores the server time minus device UTC time as whole seconds. Example: a server time of
	/// 12:00:30 against a device UTC time of 12:00:00 gives an offset of 30, so GetNow runs 30
	/// seconds ahead. Fractions of a second are truncated.
	/// </summary>
	internal void SyncNetworkTime(DateTime networkTime)
	{
		Game.Offers.SyncNetworkTime(networkTime);
		//set the client time to network
		DateTime localTime = System.DateTime.Now.ToUniversalTime();
		var diff = networkTime - localTime;
		m_networkTimeOffset = (int)diff.TotalSeconds;
		// Saved so that Init restores the offset on the next launch.
		Game.Save.SetIntValue(GameSave.KeyInt.BACKEND_TIME_OFFSET, m_networkTimeOffset);
	}
}
