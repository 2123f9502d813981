/*
 * Sends scores to a web score server and downloads score lists from it through Unity WWW form
 * posts, which are polled each frame. SubmitScoreInternal queues a submission whose reply is only
 * logged, while PlatformLoadScores queues at most one ScoreRequest per leaderboard. UpdateService
 * finishes both kinds of request. For a finished download it parses the text as JSON, caches it by
 * leaderboard, hands the data or the failure to the requesting ProtoNetLeaderboard, and then
 * signals completion. The player is known only by a saved username. Init(ProtoNetSettings) must
 * run before scores are sent or fetched, because both read m_settings.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

using System.Collections.Generic;
using System.Security;
using System;

public class ProtoNet : GameServices
{
	#region const
	/// <summary>
	/// Values for the timeSpan form field; ScoreRequest picks one from the requested TimeScope.
	/// </summary>
	const string TIME_ALL_TIME = "alltime";
	const string TIME_24H = "day";
	const string TIME_WEEKLY = "week";
	const string TIME_5MIN = "5min";

	// webform vars
	const string PASS = "pass";
	const string FAIL = "fail";
	/// <summary>
	/// Field names shared by the submission form and the score-list form.
	/// </summary>
	const string DATAFIELD_VERSION = "version";
	const string DATAFIELD_PASSWORD = "password";
	const string DATAFIELD_CHALLENGEID = "challengeId";
	const string DATAFIELD_PLAYTIME = "playtime";
	const string DATAFIELD_SCORE = "score";
	const string DATAFIELD_SUCCESS = "success";
	const string DATAFIELD_NAME = "name";
	const string DATAFIELD_TIMESPAN = "timeSpan";
	const string PLAYERNAME_DEFAULT = "unnamed";
	#endregion
	/// <summary>
	/// Null until Init(ProtoNetSettings) assigns it.
	/// </summary>
	ProtoNetSettings m_settings;
	
	/// <summary>
	/// Pending downloads; RetrieveScores keeps this to one entry per leaderboard ID.
	/// </summary>
	List<ScoreRequest> m_requests = new List<ScoreRequest>();
	/// <summary>
	/// Submissions still in flight; their replies are never parsed, only logged in debug mode
	/// before disposal.
	/// </summary>
	List<WWW> m_scoreSubmit = new List<WWW>();
	
	/// <summary>
	/// Last successfully parsed score list per leaderboard; each new download overwrites it, and
	/// failures leave it unchanged.
	/// </summary>
	Dictionary<GameServicesDefines.Leaderboards, JSONObjectTorlavan>m_leaderboards = new Dictionary<GameServicesDefines.Leaderboards, JSONObjectTorlavan>();
	string m_username = string.Empty;
		
	public ProtoNet()
	{
		m_provider = GameServices.GameServicesProvider.PROTONET;
	}
	
	public override void Init()
	{
		base.Init();

		// Restores the name set through UISetUsername in an earlier session.
		m_username = Game.Save.GetStringValue(GameSave.KeyString.USERNAME);
	}
	
	/// <summary>
	/// Logging in does nothing here; the username alone identifies the player.
	/// </summary>
	public override void LogIn(){}
	public override void LogInSilently(){}
	public override void LogOut(){}
	
	public override Texture2D GetCurrentPlayerAvatar(){return null;}
	public override string Username{ get { return m_username; } }
	/// <summary>
	/// Display name and player ID are both the username, so ProtoNetLeaderboard finds the player's
	/// row by name alone.
	/// </summary>
	public override string PlayerDisplayName { get { return Username;}}
	public override string PlayerId { get{ return Username;} }
	
	public void UISetUsername(string name)
	{
		m_username = name;
		// Saved as well, so the next Init call restores it.
		Game.Save.SetStringValue(GameSave.KeyString.USERNAME, name);
	}

	/// <summary>
	/// An empty saved name counts as logged out, and no default name is filled in.
	/// </summary>
	public override bool IsLoggedIn(){ return (Username != null && Username.Length > 0);}

	// override this to make the leaderboard ping for data
	protected override void PlatformLoadScores(GameServices.LeaderboardBase leaderboard)
	{
		// A repeat request for a board that is still downloading adds nothing; see RetrieveScores.
		RetrieveScores(leaderboard.LeaderboardId, leaderboard.TimeSpan);
	}
	
	#region base
	public void Init(ProtoNetSettings settings)
	{
		// Runs the base setup and the username load before the settings are stored.
		Init();
		
		m_settings = settings;
	}
	
	public override void UpdateService(bool inGame)
	{
		base.UpdateService(inGame);

		// handle score submissions
		for(int i = m_scoreSubmit.Count - 1; i >= 0; i--)
		{
			WWW current = m_scoreSubmit[i];
			
			if(current.isDone)
			{
				if(m_settings.m_debugMode)
				{
					Debug.Log("ProtoNet: submission Complete");
					Debug.Log(current.responseHeaders);
					Debug.Log(current.text);
				}
					
				current.Dispose();
				m_scoreSubmit.RemoveAt(i);
			}
		}
		
		// handle score downloads
		for(int i = m_requests.Count - 1; i >= 0; i--)
		{
			ScoreRequest current = m_requests[i];
			
			if(current.IsComplete())
			{
				// Every finished request goes to the one leaderboard currently requesting. Its
				// data or failure is applied only if its ID matches, but the cache is updated
				// either way.
				ProtoNetLeaderboard outLeaderboard = (ProtoNetLeaderboard)GetRequestingLeaderboard();
				bool requested = outLeaderboard.NotNull() && outLeaderboard.LeaderboardId == current.Id;
						
				// something went wrong
				if(current.GetErrors() != null)
				{
					if(m_settings.m_debugMode)
						Debug.Log("ProtoNet: Got Errors:" + current.GetErrors());
					
					if(requested)
						outLeaderboard.SetLoadState(LeaderboardBase.LoadResult.FAILED, false);
				}
				else
				{
					// The whole response text is parsed into one JSON object, which the
					// leaderboard reads as a list of rows.
					JSONObjectTorlavan data = new JSONObjectTorlavan(current.GetData(), -2, false, false);
					
					if(m_settings.m_debugMode)
						Debug.Log("ProtoNet: Got Data: \n" + current.GetData());
					
					// The cache is written even when no leaderboard is waiting for this ID.
					m_leaderboards[current.Id] = data;
					
					if(requested)
					{
						// Marked as not cached because the data has just come from the server.
						outLeaderboard.SetLoadedData(data, false);
					}
					
				}
				
				// Called once per finished request for the requesting board, even if several finish
				// in the same frame; a late one for another board leaves the current load waiting.
				if(requested)
					LoadScoresComplete();
				
				current.Dispose();
				m_requests.RemoveAt(i);
			}
		}
	}
		
	public override LeaderboardBase CreateLeaderboard()
	{
		// The leaderboard keeps this service as its parent so that it can compare rows against
		// Username.
		return AllocateLeaderboard(new ProtoNetLeaderboard(this));
	}
	
	protected override bool SubmitScoreInternal(long score, string boardId, ulong playerData = 0)
	{
		// With submission turned off, nothing is sent but callers still see success.
		if(m_settings.m_disableScoreSubmit)
			return true;
		
		WWWForm form = new WWWForm();
		
		form.AddField(DATAFIELD_PASSWORD, m_settings.m_password);
		form.AddField(DATAFIELD_CHALLENGEID, boardId);
		form.AddField(DATAFIELD_NAME, Username);
		// Whole seconds since the level loaded, truncated; 12.9 seconds is sent as 12.
		form.AddField(DATAFIELD_PLAYTIME, (int)Time.timeSinceLevelLoad);
		// The score is sent as a 32-bit int; the cast keeps only the low 32 bits of larger values.
		form.AddField(DATAFIELD_SCORE, (int)score);
		form.AddField(DATAFIELD_SUCCESS, 1);
		form.AddField(DATAFIELD_VERSION, Game.Instance.Version);
		
		// Now send it
		m_scoreSubmit.Add(new WWW(m_settings.m_highScoreURL, form));

		if(m_settings.m_debugMode)
			Debug.Log("ProtoNet: Submitted " + score + " to " + boardId);
		
		// Returns true before the outcome is known; the server's reply only ever reaches the debug
		// log.
		return true;
	}

	/// <summary>
	/// Always returns true. If a request for the same ID is pending, the new time span is dropped:
	/// asking for Week while AllTime is downloading hands back the AllTime list.
	/// </summary>
	bool RetrieveScores(GameServicesDefines.Leaderboards id, TimeScope timeSpan)
	{
		for(int i = 0; i < m_requests.Count; i++)
		{
			if(m_requests[i].Id == id)
				return true;
		}
		
		m_requests.Add(new ScoreRequest(id, timeSpan, m_settings));
		
		if(m_settings.m_debugMode)
			Debug.Log("ProtoNet: Retrieving " + id);
		return true;
	}

	public override void ShowNativeLeaderboardUI(string boardId)
	{
		Debug.Log("ShowNativeLeaderboardUI Not Implemented");

		// open a browser at the highscore list
		Application.OpenURL(m_settings.m_viewLeaderboardsUrl);
	}
	#endregion
	
	// webform submitter ////////////////////////////////////////////////////////////
	class ScoreRequest
	{
		WWW m_scoreRetrieve;
		GameServicesDefines.Leaderboards m_id;
		ProtoNetSettings m_settings;
		
		TimeScope m_timeSpan = TimeScope.AllTime;
		
		public ScoreRequest(GameServicesDefines.Leaderboards id, TimeScope timeSpan, ProtoNetSettings settings)
		{
			m_id = id;
			m_settings = settings;
			m_timeSpan = timeSpan;
			
			WWWForm form = new WWWForm();
			
			// The leaderboard enum is mapped to its server ID here, whereas submissions send the
			// boardId string exactly as given.
			form.AddField(DATAFIELD_CHALLENGEID, GameServicesDefines.GetPlatformLeaderboardId(id, GameServicesProvider.PROTONET));
			form.AddField(DATAFIELD_VERSION, Game.Instance.Version);
			// Today becomes the five-minute span when m_debug5MinDays is set; any TimeScope
			// without a case sends no timeSpan field.
			switch(timeSpan)
			{
			case TimeScope.AllTime:
				form.AddField(DATAFIELD_TIMESPAN, TIME_ALL_TIME);
				break;
			case TimeScope.Week:
				form.AddField(DATAFIELD_TIMESPAN, TIME_WEEKLY);
				break;
			case TimeScope.Today:
				if(m_settings.m_debug5MinDays)
					form.AddField(DATAFIELD_TIMESPAN, TIME_5MIN);
				else
					form.AddField(DATAFIELD_TIMESPAN, TIME_24H);
				break;
			}
			
			
			m_scoreRetrieve = new WWW(m_settings.m_scoreListURL, form);
		}
		
		public GameServicesDefines.Leaderboards Id { get{ return m_id; } }
		
		/// <summary>
		/// Guards against a missing WWW, so an unstarted request never counts as done.
		/// </summary>
		internal bool IsComplete() { return m_scoreRetrieve != null && m_scoreRetrieve.isDone; }
		internal string GetData() { return m_scoreRetrieve.text; }
		internal object GetErrors() { return m_scoreRetrieve.error; }
		internal void Dispose() { m_scoreRetrieve.Dispose(); }
	}

}
