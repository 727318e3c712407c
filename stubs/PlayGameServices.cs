// Stand-in for the Play Games plugin with the Google Play Games service behind it, kept in memory:
// only the members the wrapper, the example and the tests call. It answers every call at once by
// raising the plugin's events from its own state.
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public enum GPGLeaderboardTimeScope
{
	ALL_TIME,
}

public class GPGPlayerInfo
{
	public string playerId;
	public string name;
	public string avatarUrl;
}

public class GPGScore
{
	public string playerId;
	public string displayName;
	public string avatarUrl;
	public long value;
	public long rank;
}

public class GPGAchievementMetadata
{
	public string achievementId;
	public int completedSteps;
	// Zero for an achievement that is only unlocked, never incremented.
	public int totalSteps;
	public bool unlocked;
}

/// <summary>
/// The plugin's events. They are delegate fields, so that the service below can raise them.
/// </summary>
public static class GPGManager
{
	public static Action<string> authenticationSucceededEvent;
	public static Action<string> authenticationFailedEvent;
	public static Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
	public static Action<string, string> submitScoreFailedEvent;
	public static Action<List<GPGScore>> loadScoresSucceededEvent;
	public static Action<string, string> loadScoresFailedEvent;
	public static Action<string, bool> unlockAchievementSucceededEvent;
	public static Action<string, bool> incrementAchievementSucceededEvent;
	public static Action<GPGPlayerInfo, string> loadPlayerCompletedEvent;
}

public static class PlayGameServices
{
	// The player signed in on the device, null for none.
	public static GPGPlayerInfo account;
	// The achievements set up for the game, by ID.
	public static Dictionary<string, GPGAchievementMetadata> achievements = new Dictionary<string, GPGAchievementMetadata>();

	private static string m_strClientID;
	private static bool[] m_vInitFlags;
	private static GPGPlayerInfo m_SignedInPlayer;
	private static Dictionary<string, GPGPlayerInfo> m_vPlayers = new Dictionary<string, GPGPlayerInfo>();
	// Each player's best score, by leaderboard ID and player ID.
	private static Dictionary<string, Dictionary<string, long>> m_vLeaderboards = new Dictionary<string, Dictionary<string, long>>();

	public static void init(string strClientID, bool bFlag1, bool bFlag2, bool bFlag3)
	{
		m_strClientID = strClientID;
		m_vInitFlags = new bool[] { bFlag1, bFlag2, bFlag3 };
	}

	/// <summary>
	/// Forgets every player, score and achievement, and signs out.
	/// </summary>
	public static void reset()
	{
		account = null;
		achievements = new Dictionary<string, GPGAchievementMetadata>();
		m_SignedInPlayer = null;
		m_vPlayers.Clear();
		m_vLeaderboards.Clear();
	}

	public static void authenticate()
	{
		if (account == null)
		{
			GPGManager.authenticationFailedEvent?.Invoke("No account on this device");
			return;
		}
		m_SignedInPlayer = account;
		m_vPlayers[account.playerId] = account;
		GPGManager.authenticationSucceededEvent?.Invoke(account.playerId);
	}

	public static bool isSignedIn()
	{
		return m_SignedInPlayer != null;
	}

	public static void signOut()
	{
		m_SignedInPlayer = null;
	}

	public static GPGPlayerInfo getLocalPlayerInfo()
	{
		return m_SignedInPlayer;
	}

	public static void submitScore(string strLeaderboardID, long lScore)
	{
		if (m_SignedInPlayer == null)
		{
			GPGManager.submitScoreFailedEvent?.Invoke(strLeaderboardID, "Not signed in");
			return;
		}
		Dictionary<string, long> vBoard;
		if (m_vLeaderboards.TryGetValue(strLeaderboardID, out vBoard) == false)
		{
			vBoard = m_vLeaderboards[strLeaderboardID] = new Dictionary<string, long>();
		}
		long lBest;
		if (vBoard.TryGetValue(m_SignedInPlayer.playerId, out lBest) == false || lBest < lScore)
		{
			vBoard[m_SignedInPlayer.playerId] = lBest = lScore;
		}
		GPGManager.submitScoreSucceededEvent?.Invoke(strLeaderboardID, new Dictionary<string, object> { { "score", lBest } });
	}

	/// <summary>
	/// The time scope, social and window arguments are ignored here, unlike the real service, which
	/// filters the scores by them.
	/// </summary>
	public static void loadScoresForLeaderboard(string strLeaderboardID, GPGLeaderboardTimeScope eTimeScope, bool bSocial, bool bPersonalWindow)
	{
		if (m_SignedInPlayer == null)
		{
			GPGManager.loadScoresFailedEvent?.Invoke(strLeaderboardID, "Not signed in");
			return;
		}
		GPGManager.loadScoresSucceededEvent?.Invoke(GetScores(strLeaderboardID));
	}

	public static void loadPlayer(string strPlayerID)
	{
		GPGPlayerInfo cPlayer;
		if (m_vPlayers.TryGetValue(strPlayerID, out cPlayer))
		{
			GPGManager.loadPlayerCompletedEvent?.Invoke(cPlayer, null);
		}
		else
		{
			GPGManager.loadPlayerCompletedEvent?.Invoke(null, "Unknown player " + strPlayerID);
		}
	}

	public static List<GPGAchievementMetadata> getAllAchievementMetadata()
	{
		return achievements.Values.Select(cAch => new GPGAchievementMetadata
		{
			achievementId = cAch.achievementId, completedSteps = cAch.completedSteps, totalSteps = cAch.totalSteps, unlocked = cAch.unlocked,
		}).ToList();
	}

	public static void unlockAchievement(string strAchievementID, bool bShowsCompletionNotification)
	{
		GPGAchievementMetadata cAch;
		if (achievements.TryGetValue(strAchievementID, out cAch))
		{
			bool bNewlyUnlocked = !cAch.unlocked;
			cAch.unlocked = true;
			GPGManager.unlockAchievementSucceededEvent?.Invoke(strAchievementID, bNewlyUnlocked);
		}
	}

	public static void incrementAchievement(string strAchievementID, int nSteps)
	{
		GPGAchievementMetadata cAch;
		if (achievements.TryGetValue(strAchievementID, out cAch))
		{
			cAch.completedSteps = Math.Min(cAch.totalSteps, cAch.completedSteps + nSteps);
			bool bNewlyUnlocked = !cAch.unlocked && cAch.completedSteps == cAch.totalSteps;
			cAch.unlocked |= bNewlyUnlocked;
			GPGManager.incrementAchievementSucceededEvent?.Invoke(strAchievementID, bNewlyUnlocked);
		}
	}

	/// <summary>
	/// Prints the board to the log, where the real plugin opens the service's leaderboard screen.
	/// </summary>
	public static void showLeaderboard(string strLeaderboardID, GPGLeaderboardTimeScope eTimeScope)
	{
		Debug.Log("Leaderboard " + strLeaderboardID + ":");
		foreach (GPGScore cScore in GetScores(strLeaderboardID))
		{
			Debug.Log("  " + cScore.rank + ". " + cScore.displayName + " " + cScore.value);
		}
	}

	public static void showLeaderboards()
	{
		foreach (string strLeaderboardID in m_vLeaderboards.Keys)
		{
			showLeaderboard(strLeaderboardID, GPGLeaderboardTimeScope.ALL_TIME);
		}
	}

	public static void showAchievements()
	{
		foreach (GPGAchievementMetadata cAch in achievements.Values)
		{
			Debug.Log("Achievement " + cAch.achievementId + ": " + cAch.completedSteps + "/" + cAch.totalSteps + " steps, " + (cAch.unlocked ? "unlocked" : "locked"));
		}
	}

	// The board's entries, best first, ranked from 1.
	private static List<GPGScore> GetScores(string strLeaderboardID)
	{
		Dictionary<string, long> vBoard;
		if (m_vLeaderboards.TryGetValue(strLeaderboardID, out vBoard) == false)
		{
			return new List<GPGScore>();
		}
		return vBoard.OrderByDescending(cEntry => cEntry.Value).Select((cEntry, i) => new GPGScore
		{
			playerId = cEntry.Key, displayName = m_vPlayers[cEntry.Key].name, avatarUrl = m_vPlayers[cEntry.Key].avatarUrl, value = cEntry.Value, rank = i + 1,
		}).ToList();
	}
}
