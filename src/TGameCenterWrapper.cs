/*
 * Wraps the Google Play Games plugin as a persistent singleton that reports leaderboard scores and
 * achievements, opens the service's UI, and keeps a per-leaderboard list of "friends to beat"
 * along with downloaded avatars. Scores and achievement progress go into local caches first, are
 * submitted when signed in, and leave the caches only when the matching success event arrives. The
 * caches are written through PlayerPrefsWrapper on pause and read back on the next Awake.
 * Game-side names map to service IDs through static dictionaries built in Awake, and the inverse
 * maps let callbacks, which receive service IDs, find the cache key. All score loads return
 * through one handler, which tells requests apart by the pending category and player-id fields set
 * before each request.
 */
#define DEBUG_MODE

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public class TGameCenterWrapper : TSingleton<TGameCenterWrapper>
{
	public const string GOOGLE_PLAY_CLIENT_ID = "YOUR_CLIENT_ID.apps.googleusercontent.com";
	
	/// <summary>
	/// Raised with the category and the merged list sorted by descending score. The list passed is
	/// m_vFriendsToBeat itself, so handlers see any later change to it.
	/// </summary>
	public static event Action<string, List<GCFriend>> EventRetrieveFriendsToBeatFinished;
	/// <summary>
	/// Raised for every non-empty score load with new GCFriend objects built from the raw results,
	/// whatever request started the load.
	/// </summary>
	public static event Action<List<GCFriend>> EventRetrieveFriendsScoresFinished;
	/// <summary>
	/// Raised once for the first result whose player ID matches the pending
	/// m_strRetrieveScorePlayerID.
	/// </summary>
	public static event Action<GCFriend> EventRetrieveScoreForPlayerIDFinished;
    /// <summary>
    /// Raised with a player ID after an avatar is ready. It is also raised after a failed download,
    /// once the fallback from the saved file has been tried, so the avatar may still be null.
    /// </summary>
    public static event Action<string> EventLoadUserAvatarSuccess;

    private class LeaderboardSettings
    {
        public bool _IsSocial;
        public bool _IsPersonalWindow;
        public string _LeaderboardID = string.Empty;

        public LeaderboardSettings(bool bIsSocial, bool bIsPersonalWindow, string strleaderboardID)
        {
            _IsSocial = bIsSocial;
            _IsPersonalWindow = bIsPersonalWindow;
        }
    }

    /// <summary>
    /// One leaderboard entry or player record: ID, alias, score value, rank, the avatar URL, and
    /// the local file path where the downloaded avatar is stored.
    /// </summary>
    public class GCFriend
	{
		public string _Id;
		public string _Alias;
		public string _AvatarPath;
        public string _AvartarStoragePath;
        public string _Category;
        public Texture2D _Avatar;
		public long _Value;
		public int _Rank;

		/// <summary>
		/// Returns the local storage path written by DownloadAvatar, not the URL held in
		/// _AvatarPath. GetPlayerPhoto reads the image file from this path.
		/// </summary>
		public string AvatarPath {
			get {
                return _AvartarStoragePath;
			}
		}

		public GCFriend ()
		{
		}

		/// <summary>
		/// Used for players known only from a profile load, so the category, rank and local storage
		/// path are left unset.
		/// </summary>
		public GCFriend(string strID, string strAlias, string strAvatarPath)
		{
			_Id = strID;
			_Alias = strAlias;
			_AvatarPath = strAvatarPath;
			_Value = 0;
		}

		public GCFriend(GPGScore coScore, string strLeaderboardID)
		{
			Init(coScore, strLeaderboardID);
		}

		/// <summary>
		/// Overwrites every score-related field in place, so AddFriendToBeat can refresh an
		/// existing entry without replacing the object the list holds.
		/// </summary>
		public void Init(GPGScore coScore, string strLeaderboardID)
        {
            _AvatarPath = coScore.avatarUrl;
			_Id = coScore.playerId;
			_Alias = coScore.displayName;
			_Value = Convert.ToInt64(coScore.value);
			_Category = strLeaderboardID;
			_Rank = (int)coScore.rank;
		}

		/// <summary>
		/// The index key maps the slot number to the player ID, and every other field is keyed by
		/// category plus ID. For example, category "X" with ID "p1" at slot 0 gives "FTBID_X0" =
		/// "p1" and "FTB_Xp1_Value". Only the alias uses the secure setter, and the value is stored
		/// after a cast to int.
		/// </summary>
		public void Save(int nIndex, string strCategory)
		{
			TemplateValsanix.PlayerPrefsWrapper.SetString ("FTBID_" + strCategory + nIndex, _Id ) ;
			TemplateValsanix.PlayerPrefsWrapper.SetStringSecure ("FTB_" + strCategory + _Id + "_Alias", _Alias );
			TemplateValsanix.PlayerPrefsWrapper.SetString ("FTB_" + strCategory + _Id + "_AvatarPath", _AvatarPath );
			TemplateValsanix.PlayerPrefsWrapper.SetString ("FTB_" + strCategory + _Id + "_AvartarStoragePath", _AvartarStoragePath );
			TemplateValsanix.PlayerPrefsWrapper.SetString ("FTB_" + strCategory + _Id + "_Category", _Category );
			TemplateValsanix.PlayerPrefsWrapper.SetInt ("FTB_" + strCategory + _Id + "_Value", (int) _Value );
			TemplateValsanix.PlayerPrefsWrapper.SetInt ("FTB_" + strCategory + _Id + "_Rank", _Rank );
        }

		/// <summary>
		/// Reads the ID first because every other key embeds it. If the slot is missing, the ID is
		/// empty and all other fields take their defaults.
		/// </summary>
		public void Load(int nIndex, string strCategory)
		{
			_Id = TemplateValsanix.PlayerPrefsWrapper.GetString ("FTBID_" + strCategory + nIndex, string.Empty ) ;
			_Alias = TemplateValsanix.PlayerPrefsWrapper.GetStringSecure ("FTB_" + strCategory + _Id + "_Alias", string.Empty );
			_AvatarPath = TemplateValsanix.PlayerPrefsWrapper.GetString ("FTB_" + strCategory + _Id + "_AvatarPath", string.Empty );
			_AvartarStoragePath = TemplateValsanix.PlayerPrefsWrapper.GetString ("FTB_" + strCategory + _Id + "_AvartarStoragePath", string.Empty );
			_Category = TemplateValsanix.PlayerPrefsWrapper.GetString ("FTB_" + strCategory + _Id + "_Category", string.Empty );
			_Value = TemplateValsanix.PlayerPrefsWrapper.GetInt ("FTB_" + strCategory + _Id + "_Value", 0 );
			_Rank = TemplateValsanix.PlayerPrefsWrapper.GetInt ("FTB_" + strCategory + _Id + "_Rank", 0 );
		}
	}

    bool m_bSystemAllowChallenges = false;

	public bool SystemAllowChallenges {
		get {
			return m_bSystemAllowChallenges;
		}
	}

	private int m_nHiScore = 0;
	/// <summary>
	/// Static so the static readiness checks can use it. Set only by the authentication callbacks
	/// and by SignOut.
	/// </summary>
	private static bool m_bPlayerAuthentificated = false;

    /// <summary>
    /// Holds at most one pending action. Each signed-out request replaces the previous one, and the
    /// action is cleared after it runs or when authentication fails.
    /// </summary>
    private Callback m_LoginCallback = null;
    private string m_strAvatarsPath;

    /// <summary>
    /// Best unconfirmed score per game-side leaderboard name. An entry is removed when the service
    /// confirms the submission.
    /// </summary>
    private Dictionary<string, long> m_vCashedLeaderboards = new Dictionary<string, long>();
    /// <summary>
    /// Achievements recorded as complete, keyed by game-side name. Presence here makes later
    /// AwardAchievement calls for that name do nothing.
    /// </summary>
    private Dictionary<string, float> m_vAchievements = new Dictionary<string, float>();
    /// <summary>
    /// Achievement progress not yet confirmed by the service, keyed by game-side name. Confirmation
    /// callbacks remove entries.
    /// </summary>
    private Dictionary<string, float> m_vCashedAchievements = new Dictionary<string, float>();
    /// <summary>
    /// Downloaded textures by player ID. Presence tells LoadAvatar that no new download is needed.
    /// </summary>
    private Dictionary<string, Texture2D> m_vPlayersAvatars = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Player records by player ID, including the local player. DownloadAvatar only stores results
    /// for IDs present here.
    /// </summary>
    private Dictionary<string, GCFriend> m_vFriends = new Dictionary<string, GCFriend>();
	/// <summary>
	/// Friends-to-beat entries for the leaderboard named in m_strFriendsToBeatLeaderboardID. After
	/// a score load they are sorted by descending score.
	/// </summary>
	private List<GCFriend> m_vFriendsToBeat = new List<GCFriend>();
    /// <summary>
    /// Non-empty only while a friends-to-beat load is pending. The score handler uses it to decide
    /// whether to merge results, then clears it.
    /// </summary>
    private string m_strRetrieveCategoryFriendToBeat = string.Empty;
    private string m_strFriendsToBeatLeaderboardID = string.Empty;
    private string m_strLeaderboardNamePostScore = string.Empty;
    /// <summary>
    /// Pending player ID whose score should be reported. It is cleared only when a matching result
    /// is found.
    /// </summary>
    private string m_strRetrieveScorePlayerID = string.Empty;

	public int NumFriendsToBeat {
		get {
			return m_vFriendsToBeat.Count;
		}
	}

    /// <summary>
    /// Static maps from game-side names to service IDs, rebuilt each time the singleton instance
    /// wakes. The inverse maps are filled from them and throw on Add if two names share a service
    /// ID.
    /// </summary>
    private static Dictionary<string, string> m_vLeaderboadDictionary;
    private static Dictionary<string, string> m_vAchiementDictionary;
	private static Dictionary<string, string> m_vIncrementAchiementDictionary;
    private static Dictionary<string, string> m_vInvertLeaderboadDictionary;
    private static Dictionary<string, string> m_vInvertAchiementDictionary;
	private static Dictionary<string, string> m_vInvertIncrementAchiementDictionary;
	/// <summary>
	/// Achievement metadata by service ID, refreshed from the plugin. Its completedSteps values are
	/// the baseline for computing increments.
	/// </summary>
	private static Dictionary<string, GPGAchievementMetadata> m_vGPGAchievementsDictionary;
	private static List<GPGAchievementMetadata> m_vGPGAchievements;
	private static GPGPlayerInfo m_PlayerInfo;

	protected override void Awake()
	{
		base.Awake();
		
       	// Only the surviving singleton instance sets up state and subscribes to events, so a
       	// duplicate instance never registers handlers twice.
       	if(this == singleton)
		{
			
            // Loading the saved caches does not use the name maps, so it can run before they are
            // built.
            LoadSavedLeaderboards();
            LoadSavedAchievements();

            DontDestroyOnLoad(gameObject);

			GPGManager.authenticationSucceededEvent += EvPlayerAuthenticated;
			GPGManager.authenticationFailedEvent += EvAuthenticationFailed;
			GPGManager.submitScoreSucceededEvent += EvReportScoreFinished;
			GPGManager.submitScoreFailedEvent += EvReportScoreFailed;
			GPGManager.loadScoresSucceededEvent += EvRetrieveFriendsScoresDidLoad;
			GPGManager.loadScoresFailedEvent += EvLoadScoresForLeaderboardFailed;
			GPGManager.unlockAchievementSucceededEvent += EvAwardAchievementSucceeded;
			GPGManager.incrementAchievementSucceededEvent += EvAwardIncrementAchievementSucceeded;
			GPGManager.loadPlayerCompletedEvent += EvLoadPlayerCompleted;

            m_vLeaderboadDictionary = new Dictionary<string, string>
			{
				{ "CK2_TargetMode", "CgkIsu7ugoUBEAIQAQ" },
				{ "CK2_ClassicMode", "CgkIsu7ugoUBEAIQAg" },
				{ "CK2_TimeAttack", "CgkIsu7ugoUBEAIQAw" },
				{ "CK2_Minigame", "CgkIsu7ugoUBEAIQBA" },

			};

            m_vInvertLeaderboadDictionary = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> pair in m_vLeaderboadDictionary)
            {
                m_vInvertLeaderboadDictionary.Add(pair.Value, pair.Key);
            }

            m_vAchiementDictionary = new Dictionary<string, string>
			{
				{ "Ck2_E01", "CgkIsu7ugoUBEAIQBQ" },
				{ "CK2_E04", "CgkIsu7ugoUBEAIQBw" },
				{ "CK2_E07", "CgkIsu7ugoUBEAIQCA" },
				{ "CK2_M00", "CgkIsu7ugoUBEAIQCQ" },
				{ "CK2_M08", "CgkIsu7ugoUBEAIQCw" },
				{ "CK2_H01", "CgkIsu7ugoUBEAIQDA" },
				{ "CK2_H06", "CgkIsu7ugoUBEAIQDw" },
				{ "CK2_S02", "CgkIsu7ugoUBEAIQEA" },
			};

            m_vInvertAchiementDictionary = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> pair in m_vAchiementDictionary)
            {
                m_vInvertAchiementDictionary.Add(pair.Value, pair.Key);
            }

			m_vIncrementAchiementDictionary = new Dictionary<string, string>
			{
				{ "CK2_M03", "CgkIsu7ugoUBEAIQCg" },
				{ "CK2_H02", "CgkIsu7ugoUBEAIQDQ" },
				{ "CK2_H03", "CgkIsu7ugoUBEAIQDg" },
			};
			
			m_vInvertIncrementAchiementDictionary = new Dictionary<string, string>();
			foreach (KeyValuePair<string, string> pair in m_vIncrementAchiementDictionary)
			{
				m_vInvertIncrementAchiementDictionary.Add(pair.Value, pair.Key);
			}

            // Downloaded avatars are saved here as "<playerId>.jpg". A failure to create the
            // directory is only logged, and later writes then fail inside DownloadAvatar's catch
            // block.
            m_strAvatarsPath = Application.persistentDataPath + "/Avatars";
            try
            {
                if (!Directory.Exists(m_strAvatarsPath))
                {
                    Directory.CreateDirectory(m_strAvatarsPath);
                }
            }
            catch (Exception cException)
            {
                Debug.LogWarning("Nie udalo sie utworzyc katalogu " + m_strAvatarsPath + "\n" + cException.Message);
            }

            m_vGPGAchievementsDictionary = new Dictionary<string, GPGAchievementMetadata>();
            m_vGPGAchievements = new List<GPGAchievementMetadata>();

			PlayGameServices.init (GOOGLE_PLAY_CLIENT_ID, false, true, true);
		}
	}

	/// <summary>
	/// Only the singleton instance unsubscribes, matching the subscriptions made in Awake.
	/// </summary>
	protected override void OnDestroy()
	{
		if(this == singleton)
		{
			// Method-group delegates of the same method and target compare equal, so these
			// remove the handlers added in Awake.
			GPGManager.authenticationSucceededEvent -= EvPlayerAuthenticated;
			GPGManager.authenticationFailedEvent -= EvAuthenticationFailed;
			GPGManager.submitScoreSucceededEvent -= EvReportScoreFinished;
			GPGManager.submitScoreFailedEvent -= EvReportScoreFailed;
			GPGManager.loadScoresSucceededEvent -= EvRetrieveFriendsScoresDidLoad;
			GPGManager.loadScoresFailedEvent -= EvLoadScoresForLeaderboardFailed;
			GPGManager.unlockAchievementSucceededEvent -= EvAwardAchievementSucceeded;
			GPGManager.incrementAchievementSucceededEvent -= EvAwardIncrementAchievementSucceeded;
			GPGManager.loadPlayerCompletedEvent -= EvLoadPlayerCompleted;
		}
		
		base.OnDestroy();
	}

	/// <summary>
	/// Saves only when the app goes into the background. On resume it returns at once.
	/// </summary>
	private void OnApplicationPause(bool bPause)
	{
        if (bPause == false)
        {
            return;
        }
        SaveCashedLeaderboards();
        SaveCashedAchievements();
        SaveFriendsToBeat();
	}

	/// <summary>
	/// Requires both this class's own flag, set by the authentication callback, and the plugin's
	/// signed-in state.
	/// </summary>
	public static bool IsGameCenterReady()
	{
		return m_bPlayerAuthentificated && PlayGameServices.isSignedIn();
	}

	public static void LoginToGameCenter()
	{
		if (PlayGameServices.isSignedIn() == false)
		{
            PlayGameServices.authenticate();
		}
	}

	/// <summary>
	/// The flag is cleared only when the plugin reports being signed in, so calling this while
	/// signed out changes nothing.
	/// </summary>
	public static void SignOut()
	{
        if(PlayGameServices.isSignedIn())
        {
            m_bPlayerAuthentificated = false;
            PlayGameServices.signOut();
        }
	}

	/// <summary>
	/// Always returns false.
	/// </summary>
	public static bool CanSendChallengeOsVersion()
	{
		return false;
	}

	/// <summary>
	/// Returns an empty string until authentication has loaded the local player info.
	/// </summary>
	public static string GetPlayerIdentifier()
	{
		return m_PlayerInfo != null ? m_PlayerInfo.playerId : string.Empty;
	}

	public static string GetPlayerAlias()
	{
		return m_PlayerInfo != null ? m_PlayerInfo.name : string.Empty;
	}

	/// <summary>
	/// An unknown leaderboard name falls back to the list of all leaderboards. When not signed in,
	/// it starts login and opens the board once signed in.
	/// </summary>
	public void ShowLeaderboard(string strLeaderboardID)
	{
		if(IsGameCenterReady())
		{
            // Cached scores are pushed before the UI opens, so the board can include scores that
            // were earned offline.
            SubmitSavedScore ( ) ;
            string strLeaderboard = string.Empty;
            if (m_vLeaderboadDictionary.TryGetValue(strLeaderboardID, out strLeaderboard) == true)
            {
                PlayGameServices.showLeaderboard(strLeaderboard, GPGLeaderboardTimeScope.ALL_TIME);
            }
            else
            {
            PlayGameServices.showLeaderboards();
            }
		}
		else
		{
			// The closure captures the requested name, so the same board opens after login.
			// EvPlayerAuthenticated runs it only after setting the flag, which avoids another
			// login loop as long as the plugin also reports being signed in.
			m_LoginCallback = delegate { ShowLeaderboard(strLeaderboardID); };
			LoginToGameCenter();
		}
	}

	public void ShowLeaderboard()
	{
		if(IsGameCenterReady())
		{
			SubmitSavedScore();
            PlayGameServices.showLeaderboards();
		}
		else
		{
			m_LoginCallback = ShowLeaderboard;
			LoginToGameCenter();
		}
	}

	public void ShowAchievements()
	{
		if(IsGameCenterReady())
		{
		    // Metadata is refreshed first so SubmitSavedAchievements has current completedSteps to
		    // compute increments from.
		    RefreshGPGAchievements();
            SubmitSavedAchievements();
            PlayGameServices.showAchievements();
		}
		else
		{
			m_LoginCallback = ShowAchievements;
			LoginToGameCenter();
		}
	}

	/// <summary>
	/// Network reachability is checked before sign-in, so when offline the user sees only the
	/// connection alert.
	/// </summary>
	public static bool CanSubmitData(bool bShowAlert)
	{
		if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            if(bShowAlert)
            {
                EtceteraWrapper.showAlertWithTitleMessageAndButtons("Error!", "No internet connection!", new string[]{"OK"});
            }
			return false;
		}

		if(!IsGameCenterReady())
		{
			if(bShowAlert)
			{
				EtceteraWrapper.showAlertWithTitleMessageAndButtons("Error!", "Please login to Game Center!", new string[]{"OK"});
			}
			return false;
		}

		return true;
	}

	public static void LoadProfilePhotoForLocalPlayer()
	{
	}

	/// <summary>
	/// Returns a texture only for a known player whose saved avatar file exists and loads at least
	/// 64 pixels wide. For an unknown player it requests a profile load and returns null; the
	/// avatar then arrives through EvLoadPlayerCompleted, LoadAvatar and
	/// EventLoadUserAvatarSuccess.
	/// </summary>
	public Texture2D GetPlayerPhoto(string strPlayerID)
	{
        Texture2D cTex = null;

        if (m_vFriends.ContainsKey(strPlayerID))
        {
            if (File.Exists(m_vFriends[strPlayerID].AvatarPath))
            {
                try
                {
                    byte[] data = File.ReadAllBytes(m_vFriends[strPlayerID].AvatarPath);
                    if (data != null)
                    {
                        cTex = new Texture2D(128, 128, TextureFormat.ARGB32, false);
                        cTex.LoadImage(data);
                    }

                    // LoadImage resizes the texture to the decoded image, so a width under 64
                    // means a small or undecodable image, and the texture is destroyed.
                    if (cTex != null && cTex.width < 64)
                    {
                        Destroy(cTex);
                        cTex = null;
                    }
                }
                catch (Exception cException)
                {
                    Debug.LogWarning("Nie udalo sie zaladowac zdjecie gracza " + strPlayerID + "\n" + cException.Message);
                    return null;
                }
            }
        }
        else
        {
            PlayGameServices.loadPlayer(strPlayerID);
        }
        return cTex;
	}

	/// <summary>
	/// Calls to this method are removed at compile time unless ENABLE_LOGS is defined. The
	/// DEBUG_MODE define above does not enable them.
	/// </summary>
	[System.Diagnostics.Conditional("ENABLE_LOGS")]
	private static void Log(string message)
	{
		Debug.Log(message);
	}

	/// <summary>
	/// Always returns false, whatever version is passed.
	/// </summary>
	public static bool IsMinOSVersion(float fMinOSVersion)
	{
		return false;
	}

	public void ReportScore(long lScore, string strLeaderboardName)
	{
        IDebug.log("Report Score -> " + strLeaderboardName + " = " + lScore);
        // The score is cached even when signed in, so it survives until the submit-success
        // callback removes it.
        CacheScore(lScore, strLeaderboardName);
        if (IsGameCenterReady() == true)
        {
            if (m_vLeaderboadDictionary.ContainsKey(strLeaderboardName) == false)
                return;

            // Sends the best cached score, so its confirmation never clears a higher score that
            // was cached offline.
            PlayGameServices.submitScore(m_vLeaderboadDictionary[strLeaderboardName], m_vCashedLeaderboards[strLeaderboardName]);
        }
	}

	/// <summary>
	/// Awards an achievement once. The first call marks it complete and caches 100 for retry, and
	/// later calls for the same name are ignored. The unlock is sent only when signed in and the
	/// name is in the standard map; an unknown name is logged but stays marked complete and cached.
	/// </summary>
	public void AwardAchievement(string strAchievementID)
	{
        if (m_vAchievements.ContainsKey(strAchievementID) == false)
        {
            m_vAchievements.Add(strAchievementID, 100f);
            CacheAchievements(strAchievementID, 100f);
            if (IsGameCenterReady() == true)
            {
                if (m_vAchiementDictionary.ContainsKey(strAchievementID))
                {
                    if (m_vAchiementDictionary.ContainsKey(strAchievementID) == true)
					{
						PlayGameServices.unlockAchievement(m_vAchiementDictionary[strAchievementID], true);
					}
                }
                else
                {
                    Debug.LogError("Nie ma achievementu o ID = " + strAchievementID);
                }
            }
        }
	}

	/// <summary>
	/// fPercent is treated as the target step count. It is marked complete only at 100 or more, so
	/// lower values can be reported again, and each value is cached as pending progress.
	/// </summary>
	public void AwardAchievement(string strAchievementID, float fPercent)
	{
        if (m_vAchievements.ContainsKey(strAchievementID) == false)
        {
            if(fPercent >= 100f)
            {
                m_vAchievements.Add(strAchievementID, fPercent);
            }
            CacheAchievements(strAchievementID, fPercent);
            if (IsGameCenterReady() == true)
            {
				string strIncrementAchievement = string.Empty;
				// Only names in the incremental map are sent here. Any other name logs an error,
				// but its progress stays cached.
				if(m_vIncrementAchiementDictionary.TryGetValue(strAchievementID, out strIncrementAchievement) == true)
				{
					GPGAchievementMetadata cAchievement;
					int nIncrementSteps = 0;
					if(m_vGPGAchievementsDictionary.TryGetValue(strIncrementAchievement, out cAchievement) == true)
					{
					    // Example: with a target of 7.8 and 5 completed steps, floor(2.8) = 2
					    // steps are sent and the local metadata becomes 7. If the metadata is
					    // missing, the step count stays 0 and nothing is sent until
					    // SubmitSavedAchievements retries.
					    nIncrementSteps = Mathf.FloorToInt(fPercent - cAchievement.completedSteps);
					}
					

					if(nIncrementSteps > 0)
					{
						PlayGameServices.incrementAchievement(strIncrementAchievement, nIncrementSteps);
						cAchievement.completedSteps += nIncrementSteps;
					}
				}
				else
				{
					Debug.LogError ( "Nie ma inkrementowalnego achievementu o ID = " + strAchievementID );
				}
            }
		}
	}

	/// <summary>
	/// Sets the pending player ID, and the matching score is raised from
	/// EvRetrieveFriendsScoresDidLoad. An unknown leaderboard name makes the dictionary indexer
	/// throw KeyNotFoundException.
	/// </summary>
	public void RetrieveScoresForPlayerID(string strPlayerID, string strLeaderboardID)
	{
        if (IsGameCenterReady() == false)
        {
            return;
        }

		m_strRetrieveScorePlayerID = strPlayerID;
        PlayGameServices.loadScoresForLeaderboard(m_vLeaderboadDictionary[strLeaderboardID], GPGLeaderboardTimeScope.ALL_TIME, true, true);
	}

	public void RetrieveFriendToBeatAndChallenge(string strCategoryFriendToBeat, int nHiScore)
	{
        if (IsGameCenterReady() == false || strCategoryFriendToBeat == string.Empty)
		{
			return;
		}
		
        // When the category changes, the current list is saved under the old category, cleared,
        // and the saved list for the new category is loaded. The server results then merge into
        // that list rather than replacing it.
        if (m_strFriendsToBeatLeaderboardID != strCategoryFriendToBeat)
        {
            if(m_vFriendsToBeat.Count > 0)
            {
                SaveFriendsToBeat();
                m_vFriendsToBeat.Clear();
            }
            LoadFriendsToBeat(strCategoryFriendToBeat);
        }
        
        m_nHiScore = nHiScore;
        m_strRetrieveCategoryFriendToBeat = strCategoryFriendToBeat;

        // The category set just above marks this load as a friends-to-beat request for the shared
        // score handler. An unknown category throws at the dictionary indexer.
        PlayGameServices.loadScoresForLeaderboard(m_vLeaderboadDictionary[strCategoryFriendToBeat], GPGLeaderboardTimeScope.ALL_TIME, true, true);
	}

	/// <summary>
	/// The player ID is set only when signed in. Otherwise the call below returns early anyway.
	/// </summary>
	public void RetrieveFriendToBeatForPlayerID(string strCategoryFriendToBeat, int nHiScore, string strPlayerID)
	{
        if (IsGameCenterReady() == true)
		{
			m_strRetrieveScorePlayerID = strPlayerID;
		}

		RetrieveFriendToBeatAndChallenge(strCategoryFriendToBeat, nHiScore);
	}

    public void RetrieveFriends(bool bLoadPhoto)
    {
        IDebug.error ( "RetrieveFriends - nie zostala zaimplementowana" );
    }

    /// <summary>
    /// Assumes the list is sorted by descending score. It scans from the lowest score upward and
    /// returns the first entry whose score ties or beats nScore, stepping one place higher if that
    /// entry is the local player. Example: values [500, 300, 200] with nScore 250 return the 300
    /// entry, or the 500 entry if the 300 entry is the local player. If nScore is above every
    /// value, it returns null.
    /// </summary>
    public GCFriend GetFriendToBeat(int nScore)
	{
		for(int i=m_vFriendsToBeat.Count-1; i>=0; i--)
		{
            if(m_vFriendsToBeat[i]._Value >= nScore)
            {
                if (i != 0 && m_vFriendsToBeat[i]._Id == GetPlayerIdentifier())
                {
                    return m_vFriendsToBeat[i - 1];
                }
                else
                {
                    return m_vFriendsToBeat[i];
                }
            }
		}
		return null;
	}

    public GCFriend GetFriendToBeat(string strPlayerID)
	{
		for(int i=0; i<m_vFriendsToBeat.Count; i++)
		{
            if (m_vFriendsToBeat[i]._Id == strPlayerID)
            {
                return m_vFriendsToBeat[i];
            }
		}
		return null;
	}

    /*
     *  D I C T I O N A R I E S   H A N D L E R   S E C T I O N
     */

    //--------------------- L E A D E R B O A R D S ---------------------

    private void SaveCashedLeaderboards()
    {
        // Writes nothing when the cache is empty. LoadSavedLeaderboards has already reset the
        // stored count to zero, so an emptied cache still reads back as empty. Values are stored
        // after a cast to int.
        int nLeadersCount = m_vCashedLeaderboards.Count;
        if (nLeadersCount > 0)
        {
            TemplateValsanix.PlayerPrefsWrapper.SetIntSecure("NumCashedLeaderboard", nLeadersCount);
            int nNum = 0;
            Dictionary<string, long>.Enumerator cEnum = m_vCashedLeaderboards.GetEnumerator();
            while (cEnum.MoveNext())
            {
                TemplateValsanix.PlayerPrefsWrapper.SetStringSecure("Leaderboard_id" + nNum, cEnum.Current.Key);
                TemplateValsanix.PlayerPrefsWrapper.SetIntSecure("Leaderboard_val" + nNum, (int)cEnum.Current.Value);
                nNum++;
            }
        }
    }

    /// <summary>
    /// Loaded scores go through CacheScore, so any score cached earlier keeps the higher value. The
    /// stored count is reset afterwards, so saved entries are read only once unless the next pause
    /// writes them again.
    /// </summary>
    private void LoadSavedLeaderboards()
    {
        int nLeaderboardsNum = TemplateValsanix.PlayerPrefsWrapper.GetIntSecure("NumCashedLeaderboard", 0);

        string strLeaderboardName = string.Empty;
        for (int i = 0; i < nLeaderboardsNum; i++)
        {
            strLeaderboardName = TemplateValsanix.PlayerPrefsWrapper.GetStringSecure("Leaderboard_id" + i, string.Empty);
            if (strLeaderboardName != string.Empty)
            {
                CacheScore(TemplateValsanix.PlayerPrefsWrapper.GetIntSecure("Leaderboard_val" + i, 0), strLeaderboardName);
            }
        }

        TemplateValsanix.PlayerPrefsWrapper.SetIntSecure("NumCashedLeaderboard", 0);
    }

    /// <summary>
    /// Entries are saved under the category in m_strFriendsToBeatLeaderboardID, with the count key
    /// "NumFriednsToBeat_" plus that category.
    /// </summary>
    private void SaveFriendsToBeat()
    {
		TemplateValsanix.PlayerPrefsWrapper.SetInt ("NumFriednsToBeat_" + m_strFriendsToBeatLeaderboardID, m_vFriendsToBeat.Count);
		for(int i=0; i<m_vFriendsToBeat.Count; i++)
		{
			m_vFriendsToBeat[i].Save(i, m_strFriendsToBeatLeaderboardID);
		}
    }

    /// <summary>
    /// Appends to the current list without clearing it. The caller clears the list first when
    /// switching categories.
    /// </summary>
    private void LoadFriendsToBeat(string strCategory)
    {
		m_strFriendsToBeatLeaderboardID = strCategory;
		
        int nFriendsCount = TemplateValsanix.PlayerPrefsWrapper.GetInt("NumFriednsToBeat_" + m_strFriendsToBeatLeaderboardID, 0);
		for(int i=0; i<nFriendsCount; i++)
		{
			GCFriend cFriend = new GCFriend();
			cFriend.Load(i, m_strFriendsToBeatLeaderboardID);
			m_vFriendsToBeat.Add(cFriend);
		}
	}

	private void RetrieveFriendToBeat()
	{
        if (m_strRetrieveCategoryFriendToBeat != string.Empty)
        {
            PlayGameServices.loadScoresForLeaderboard(m_vLeaderboadDictionary[m_strRetrieveCategoryFriendToBeat], GPGLeaderboardTimeScope.ALL_TIME, true, false);
        }
	}

    private void LoadPlayerData(string[] tPlayersID, bool bLoadPhotos)
    {
        
    }

    //--------------------- A C H I E V E M E N T S  -----------------------

    private void CacheAchievements(string strAchievementName, float fPercent)
    {
        // Overwrites any earlier value, so the latest reported progress wins even if it is lower.
        if (m_vCashedAchievements.ContainsKey(strAchievementName) == true)
        {
            m_vCashedAchievements[strAchievementName] = fPercent;
        }
        else
        {
            m_vCashedAchievements.Add(strAchievementName, fPercent);
        }
    }

    /// <summary>
    /// Writes two separate sets: pending progress from m_vCashedAchievements, and completed
    /// achievements from m_vAchievements, skipping any with a value of 0. The pending count is
    /// written only when that cache is non-empty, while the completed count is always written.
    /// </summary>
    private void SaveCashedAchievements()
    {
        int nAchieveCahedNum = m_vCashedAchievements.Count;

        if (nAchieveCahedNum > 0)
        {
            Dictionary<string, float>.Enumerator cEnum = m_vCashedAchievements.GetEnumerator();
            TemplateValsanix.PlayerPrefsWrapper.SetIntSecure("NumCashedAchievements", nAchieveCahedNum);
            int i = 0;
            while (cEnum.MoveNext())
            {
                TemplateValsanix.PlayerPrefsWrapper.SetStringSecure("Achieve_Cashed_id" + i, cEnum.Current.Key);
                TemplateValsanix.PlayerPrefsWrapper.SetFloatSecure("Achieve_Cashed_val" + i, cEnum.Current.Value);
                i++;
            }
        }

        int nAchieveCompletedNum = 0;
        Dictionary<string, float>.Enumerator cCompletedEnum = m_vAchievements.GetEnumerator();
        while (cCompletedEnum.MoveNext())
        {
            if (cCompletedEnum.Current.Value != 0.0f)
            {
                TemplateValsanix.PlayerPrefsWrapper.SetStringSecure("Achieve_Complete_id" + nAchieveCompletedNum, cCompletedEnum.Current.Key);
                TemplateValsanix.PlayerPrefsWrapper.SetFloatSecure("Achieve_Complete_val" + nAchieveCompletedNum, cCompletedEnum.Current.Value);
                nAchieveCompletedNum++;
            }
        }
        TemplateValsanix.PlayerPrefsWrapper.SetIntSecure("NumCompletedAchievements", nAchieveCompletedNum);
    }

    /// <summary>
    /// Pending progress is re-cached and completed entries are written straight into
    /// m_vAchievements, replacing any duplicate name. Both stored counts are reset after reading,
    /// so each saved set is consumed once.
    /// </summary>
    private void LoadSavedAchievements()
    {
        int nAchieveCahedNum = TemplateValsanix.PlayerPrefsWrapper.GetIntSecure("NumCashedAchievements", 0);

        string strAchievementName = string.Empty;
        for (int i = 0; i < nAchieveCahedNum; i++)
        {
            strAchievementName = TemplateValsanix.PlayerPrefsWrapper.GetStringSecure("Achieve_Cashed_id" + i, string.Empty);
            if (strAchievementName != string.Empty)
            {
                CacheAchievements(strAchievementName, TemplateValsanix.PlayerPrefsWrapper.GetFloatSecure("Achieve_Cashed_val" + i, 0.0f));
            }
        }

        TemplateValsanix.PlayerPrefsWrapper.SetIntSecure("NumCashedAchievements", 0);

        int nAchieveCompletedNum = TemplateValsanix.PlayerPrefsWrapper.GetIntSecure("NumCompletedAchievements", 0);


        for (int i = 0; i < nAchieveCompletedNum; i++)
        {
            strAchievementName = TemplateValsanix.PlayerPrefsWrapper.GetStringSecure("Achieve_Complete_id" + i, string.Empty);
            if (strAchievementName != string.Empty)
            {
                m_vAchievements[strAchievementName] = TemplateValsanix.PlayerPrefsWrapper.GetFloatSecure("Achieve_Complete_val" + i, 0.0f);
            }
        }

        TemplateValsanix.PlayerPrefsWrapper.SetIntSecure("NumCompletedAchievements", 0);
    }

    //--------------------- S U B M I T   S C O R E S -----------------------

    public void SubmitSavedAchievements()
    {
        // Retries all pending achievement progress. Standard achievements are unlocked only at 100
        // or more. Incremental ones send the difference between the cached target and the
        // metadata's completedSteps, the same way the two-argument AwardAchievement does. Entries
        // stay cached until the success callbacks remove them.
        if (IsGameCenterReady() == true)
        {
            Dictionary<string, float>.Enumerator cEnum = m_vCashedAchievements.GetEnumerator();
            while (cEnum.MoveNext())
            {
                if(m_vAchiementDictionary.ContainsKey(cEnum.Current.Key) == true)
				{
					if(cEnum.Current.Value >= 100.0f)
					{
						PlayGameServices.unlockAchievement(m_vAchiementDictionary[cEnum.Current.Key], true);
					}
				}
				else if(m_vIncrementAchiementDictionary.ContainsKey(cEnum.Current.Key) == true)
				{
					string strIncrementAchievement = string.Empty;
					if(m_vIncrementAchiementDictionary.TryGetValue(cEnum.Current.Key, out strIncrementAchievement) == true)
					{
					    GPGAchievementMetadata cAchievement;
					    int nIncrementSteps = 0;
					    if(m_vGPGAchievementsDictionary.TryGetValue(strIncrementAchievement, out cAchievement) == true)
					    {
						    nIncrementSteps = Mathf.FloorToInt(cEnum.Current.Value - cAchievement.completedSteps);
					    
					    }

					    if(nIncrementSteps > 0)
					    {
						    PlayGameServices.incrementAchievement(strIncrementAchievement, nIncrementSteps);
						    cAchievement.completedSteps += nIncrementSteps;
					    }
                    }
				}
            }
        }
    }

    /// <summary>
    /// Keeps only the highest score per leaderboard. Example: with 120 cached, reporting 90 leaves
    /// 120 and reporting 150 stores 150.
    /// </summary>
    private void CacheScore(long lScore, string strLeaderboardName)
    {
        if (m_vCashedLeaderboards.ContainsKey(strLeaderboardName) == false)
        {
            m_vCashedLeaderboards.Add(strLeaderboardName, lScore);
        }
        else if (m_vCashedLeaderboards[strLeaderboardName] < lScore)
        {
            m_vCashedLeaderboards[strLeaderboardName] = lScore;
        }
    }

    /// <summary>
    /// Resubmits every cached best score for leaderboards in the name map. Names outside the map
    /// stay cached and are never sent.
    /// </summary>
    public void SubmitSavedScore()
    {
        if (IsGameCenterReady() == true)
        {
            Dictionary<string, long>.Enumerator cEnum = m_vCashedLeaderboards.GetEnumerator();
            while (cEnum.MoveNext())
            {
                if (m_vLeaderboadDictionary.ContainsKey(cEnum.Current.Key) == false)
                {
                    continue;
                }

                PlayGameServices.submitScore(m_vLeaderboadDictionary[cEnum.Current.Key], cEnum.Current.Value);
            }
        }
    }

	//--------------------- A C H I E V E M E N T S -----------------------

	private void RefreshGPGAchievements()
    {
        // Upserts the plugin's metadata by achievement ID and skips null entries. IDs missing from
        // the new list keep their old metadata.
        m_vGPGAchievements = PlayGameServices.getAllAchievementMetadata();

        if(m_vGPGAchievements != null)
        {
			for(int i = 0; i < m_vGPGAchievements.Count; i++)
            {
                GPGAchievementMetadata cAch = m_vGPGAchievements[i];
                if(cAch == null)
                {
                    continue;
                }

                string strID = cAch.achievementId;
                if(m_vGPGAchievementsDictionary.ContainsKey(strID) == true)
                {
                    m_vGPGAchievementsDictionary[strID] = cAch;
                }
                else
                {
                    m_vGPGAchievementsDictionary.Add(strID, cAch);
                }
            }
        }
    }

    /*
     *  S Y S T E M   E V E N T S   C A L L B A C K S
     */

    //--------------------- P L A Y E R   E V E N T S  -----------------------

    private void EvPlayerAuthenticated(string strPlayerId)
    {
  
        // The flag is set before the pending callback runs, so a Show method called from it sees
        // the session as ready instead of starting another login.
        m_bPlayerAuthentificated = true;
        m_PlayerInfo = PlayGameServices.getLocalPlayerInfo();

		if(m_PlayerInfo != null)
		{
			if(m_vFriends.ContainsKey(m_PlayerInfo.playerId))
			{
				m_vFriends[m_PlayerInfo.playerId]._AvatarPath = m_PlayerInfo.avatarUrl;
			}
			else
			{
				// The local player is registered in m_vFriends so DownloadAvatar, which only
				// stores avatars for known IDs, accepts its avatar.
				m_vFriends.Add(m_PlayerInfo.playerId, new GCFriend(m_PlayerInfo.playerId, m_PlayerInfo.name, m_PlayerInfo.avatarUrl));
			}
			LoadAvatar(m_PlayerInfo.playerId, m_PlayerInfo.avatarUrl);
		}
        RefreshGPGAchievements();
        if(m_LoginCallback != null)
        {
            m_LoginCallback();
        }
        m_LoginCallback = null;
    }

	/// <summary>
	/// Drops the pending UI action, so a later successful login does not open a screen the user
	/// asked for earlier.
	/// </summary>
	private void EvAuthenticationFailed(string error)
    {
        m_bPlayerAuthentificated = false;
        m_LoginCallback = null;
    }

    //--------------------- S U B M I T   S E C T I O N  -----------------------

    private void EvReportScoreFinished(string strCathegory)
    {
        // The service ID is mapped back to the game-side name to remove the confirmed score from
        // the cache. An ID missing from the inverse map throws at the indexer.
        print("Report Score Finished -> " + strCathegory);

		if(m_vCashedLeaderboards.ContainsKey(m_vInvertLeaderboadDictionary[strCathegory]))
		{
			m_vCashedLeaderboards.Remove(m_vInvertLeaderboadDictionary[strCathegory]);
		}
    }
    /// <summary>
    /// Same removal as the single-argument overload, for the variant that also receives extra data.
    /// </summary>
    private void EvReportScoreFinished(string strCathegory, Dictionary<string, object> vExtraData)
    {
        print("Report Score Finished -> " + strCathegory);

        if(m_vCashedLeaderboards.ContainsKey(m_vInvertLeaderboadDictionary[strCathegory]))
        {
            m_vCashedLeaderboards.Remove(m_vInvertLeaderboadDictionary[strCathegory]);
        }
    }
    private void EvReportScoreFailed(string strError)
    {
        print("Report Score Failed -> " + strError);
    }
    private void EvReportScoreFailed(string strLeaderboardID, string strError)
    {
        print("Report Score Failed -> " + strError + " to " + strLeaderboardID);
    }

    //--------------------- F R I E N D S   S C O R E S   S E C T I O N  -----------------------

    private void EvLoadScoresForLeaderboardFailed(string strLeaderboardID, string strError)
    {
        print("Report Score Failed -> " + strError + " to " + strLeaderboardID);
    }

    //--------------------- P R O F I L E   P H O T O   S E C T I O N  -----------------------

    private void EvProfilePhotoLoaded(string path)
    {
        // Derives the player ID from the file name by replacing each "G" with "G:". For example,
        // "G123.jpg" gives "G:123". An unknown ID gets a record with an empty ID and alias that
        // holds only the path.
        string strPlayerID = Path.GetFileNameWithoutExtension(path).Replace("G", "G:");
		if(m_vFriends.ContainsKey(strPlayerID))
		{
			m_vFriends[strPlayerID]._AvatarPath = path;
		}
		else
		{
			m_vFriends.Add(strPlayerID, new GCFriend(string.Empty, string.Empty, path));
		}
		
		if(EventLoadUserAvatarSuccess != null)
		{
			EventLoadUserAvatarSuccess(strPlayerID);
		}
    }

    /// <summary>
    /// On success, the avatar URL is updated or a new record is added, and then an avatar load
    /// starts. This is the path GetPlayerPhoto and AddFriendToBeat rely on after calling
    /// loadPlayer.
    /// </summary>
    private void EvLoadPlayerCompleted(GPGPlayerInfo playerInfo, string strError)
    {
		if(playerInfo != null)
		{
            IDebug.log(GetType().ToString() + " -> EvLoadPlayerCompleted -> avatarUrl = " + playerInfo.avatarUrl);
            if(m_vFriends.ContainsKey(playerInfo.playerId))
			{
				m_vFriends[playerInfo.playerId]._AvatarPath = playerInfo.avatarUrl;
			}
			else
			{
				m_vFriends.Add(playerInfo.playerId, new GCFriend(playerInfo.playerId, playerInfo.name, playerInfo.avatarUrl));
			}
			LoadAvatar(playerInfo.playerId, playerInfo.avatarUrl);
		}
		else
		{
            IDebug.log(GetType().ToString() + " -> EvLoadPlayerCompleted -> error = " + strError);
        }
    }

    /// <summary>
    /// Does nothing if either argument is null or empty. If a texture is already held for the
    /// player, it fires the success event at once without downloading again.
    /// </summary>
    public void LoadAvatar(string strPlayerID, string strAvatarPath)
    {
        IDebug.log(GetType().ToString() + " -> LoadAvatar: " + strPlayerID + ", " + strAvatarPath);

        if (!string.IsNullOrEmpty(strAvatarPath) && !string.IsNullOrEmpty(strPlayerID))
        {
            if (!m_vPlayersAvatars.ContainsKey(strPlayerID))
            {
                StartCoroutine(DownloadAvatar(strPlayerID, strAvatarPath));
            }
            else
            {
                FireEventLoadUserAvatarSuccess(strPlayerID);
            }
        }
    }

    /// <summary>
    /// After the request returns, the loop waits frame by frame while the request is not done and
    /// stops after about four seconds of summed frame time.
    /// </summary>
    protected IEnumerator DownloadAvatar(string strPlayerID, string strAvatarPath)
    {
        IDebug.log(GetType().ToString() + " >> LoadAvatar >> Alias = " + strPlayerID + " -> path = " + strAvatarPath);
        
        WWW www = new WWW(strAvatarPath);
        yield return www;
            
        float elapsedTime = 0.0f;

        while(!www.isDone)
        {
            elapsedTime += Time.deltaTime;
            if (elapsedTime >= 4.0f)
            {
                break;
            }
            
            yield return null;
        }
        
        // On success, the texture is stored and the raw downloaded bytes are written to
        // "<id>.jpg". The storage path is set before the write, so it is set even if the write
        // fails.
        if (string.IsNullOrEmpty(www.error) && www.texture && !string.IsNullOrEmpty(strPlayerID) && m_vFriends.ContainsKey(strPlayerID))
        {
            m_vFriends[strPlayerID]._Avatar = www.texture;
            m_vPlayersAvatars[strPlayerID] = m_vFriends[strPlayerID]._Avatar;
            string image_path = m_strAvatarsPath + "/" + strPlayerID + ".jpg";
            try
            {
                m_vFriends[strPlayerID]._AvartarStoragePath = image_path;
                File.WriteAllBytes(image_path, www.bytes);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Nie udalo sie zapisac zdjecie gracza " + image_path + "\n" + ex.Message);
            }

            FireEventLoadUserAvatarSuccess(strPlayerID);
        }
        else if(!string.IsNullOrEmpty(strPlayerID) && m_vFriends.ContainsKey(strPlayerID))
        {
            // On failure, falls back to the file saved earlier through GetPlayerPhoto. The success
            // event is still raised, even when that returns null.
            m_vFriends[strPlayerID]._Avatar = GetPlayerPhoto(strPlayerID);
            FireEventLoadUserAvatarSuccess(strPlayerID);
        }
    }

    /// <summary>
    /// Stops any pending downloads and forgets the held textures, so the next LoadAvatar for each
    /// player downloads again.
    /// </summary>
    public void ReleaseAvatars()
    {
        IDebug.log(GetType().ToString() + " -> ReleaseAvatars");
        
        StopAllCoroutines();
        m_vPlayersAvatars.Clear();
    }

    protected void FireEventLoadUserAvatarSuccess(string strUserID)
    {
        if (EventLoadUserAvatarSuccess != null)
        {
            EventLoadUserAvatarSuccess(strUserID);
        }
    }

    private void EvProfilePhotoFailed(string error)
    {
        IDebug.log("<GC> EvProfilePhotoFailed: " + error);
    }

    //--------------------- P L A Y E R   A L I A S E S   S E C T I O N   -----------------------
    
    private void EvLoadPlayerDataFailed(string data)
    {

    }
    
    /*
     *  A C H I E V E M E N T S   C A L L B A C K S   S E C T I O N
     */

    private void EvAwardAchievementSucceeded(string strAchievementID, bool bNewlyUnlocked)
    {
		// Maps the service ID back to the game-side name and removes that name from the pending
		// cache. IDs not in the standard map are ignored.
		string strValue = string.Empty;
		if(m_vInvertAchiementDictionary.TryGetValue(strAchievementID, out strValue) == true)
		{
			if(strValue != string.Empty)
			{
				if(m_vCashedAchievements.ContainsKey(strValue))
				{
					m_vCashedAchievements.Remove(strValue);
				}
			}
		}
    }

    private void EvAwardAchievementSucceeded(string strAchievementID)
    {
		string strValue = string.Empty;
		if(m_vInvertAchiementDictionary.TryGetValue(strAchievementID, out strValue) == true)
		{
			if(strValue != string.Empty)
			{
				if(m_vCashedAchievements.ContainsKey(strValue))
				{
					m_vCashedAchievements.Remove(strValue);
				}
			}
		}
    }

	/// <summary>
	/// Removes the pending entry once any increment succeeds, even if the cached target is not yet
	/// reached. SubmitSavedAchievements will not resend it unless it is cached again.
	/// </summary>
	private void EvAwardIncrementAchievementSucceeded(string strAchievementID, bool bNewlyUnlocked)
    {
		string strValue = string.Empty;
		if(m_vInvertIncrementAchiementDictionary.TryGetValue(strAchievementID, out strValue) == true && strValue != string.Empty)
		{
			if(m_vCashedAchievements.ContainsKey(strValue))
			{
				m_vCashedAchievements.Remove(strValue);
			}
		}
    }

    /*
     *  L E A D E R B O A R D S   S E C T I O N
     */

    private void AddFriendToBeat(GPGScore score, string strLeaderboard)
    {
		// Updates an existing entry in place by player ID, or appends a new one. New players and
		// players whose avatar URL changed get a profile load, which leads to a fresh avatar
		// download.
		GCFriend cFr = null;
		string strOldAvatarUrl = string.Empty;
		for(int i=0; i<m_vFriendsToBeat.Count; i++)
		{
			if(m_vFriendsToBeat[i]._Id == score.playerId)
			{
				cFr = m_vFriendsToBeat[i];
				strOldAvatarUrl = cFr._AvatarPath;
				m_vFriendsToBeat[i].Init(score, strLeaderboard);
				break;
			}
		}
		
		if(cFr == null)
		{
			m_vFriendsToBeat.Add(new GCFriend(score, strLeaderboard));
            PlayGameServices.loadPlayer(score.playerId);
		}
		else if(strOldAvatarUrl != score.avatarUrl)
		{
			cFr._AvatarPath = score.avatarUrl;
			// Drops the held texture, so LoadAvatar downloads the new one.
			m_vPlayersAvatars.Remove(cFr._Id);
			PlayGameServices.loadPlayer(cFr._Id);
		}
    }

	/// <summary>
	/// Orders by descending score, so higher values come first. Equal scores compare as 0, and
	/// their order after List.Sort is not fixed.
	/// </summary>
	private int SortFriends(GCFriend cFr1, GCFriend cFr2)
	{
		if(cFr1._Value < cFr2._Value)
		{
			return 1;		
		}
		else if(cFr1._Value > cFr2._Value)
		{
			return -1;
		}
		else
		{
			return 0;
		}
	}

    /// <summary>
    /// A single handler serves every score load. An empty result does nothing and leaves the
    /// pending category and player ID set.
    /// </summary>
    protected void EvRetrieveFriendsScoresDidLoad(List<GPGScore> list)
    {
        if (list.Count > 0)
        {
            // Captured before the pending category is cleared, so the events below tag entries
            // with it. It is empty when the load came from RetrieveScoresForPlayerID.
            string strCategory = m_strRetrieveCategoryFriendToBeat;
            if (m_strRetrieveCategoryFriendToBeat != string.Empty)
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    AddFriendToBeat(list[i], m_strRetrieveCategoryFriendToBeat);
                }
                
				m_vFriendsToBeat.Sort(SortFriends); 

                if(EventRetrieveFriendsToBeatFinished != null)
                {
                    EventRetrieveFriendsToBeatFinished(m_strRetrieveCategoryFriendToBeat, m_vFriendsToBeat);
                }

                m_strRetrieveCategoryFriendToBeat = string.Empty;
            }

            if(EventRetrieveFriendsScoresFinished != null)
            {
				List<GCFriend> vFriends = new List<GCFriend>();
			
				foreach(GPGScore score in list)
				{
                    vFriends.Add(new GCFriend(score, strCategory));
				}
                
                EventRetrieveFriendsScoresFinished(vFriends);
            }

			// The player-ID search runs only when a handler is subscribed. The pending ID is
			// cleared only on a match, so it carries over to later loads otherwise.
			if(m_strRetrieveScorePlayerID != string.Empty)
			{
                if (EventRetrieveScoreForPlayerIDFinished != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].playerId == m_strRetrieveScorePlayerID)
                        {
                            EventRetrieveScoreForPlayerIDFinished(new GCFriend(list[i], strCategory));
                            m_strRetrieveScorePlayerID = string.Empty;
                            break;
                        }
                    }
                }
			}
		}
    }
}
