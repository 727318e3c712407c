/*
 * Drives one round of TGameCenterWrapper calls without a device. It stores data in an example-data
 * folder and gives the service one account and one 10-step achievement. A score is reported before
 * login, then the player signs in, views a leaderboard and achievements, and the object is paused
 * and destroyed.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

/// <summary>
/// Plays the Unity engine's part: sets up the device, loads the wrapper and plays one round of
/// the game's calls through it.
/// </summary>
public static class Program
{
	public static void Main()
	{
		Application.persistentDataPath = Path.Combine(Environment.CurrentDirectory, "example-data");
		PlayGameServices.account = new GPGPlayerInfo
		{
			playerId = "g01234567890", name = "Example Player", avatarUrl = new Uri(Path.Combine(AppContext.BaseDirectory, "avatar.png")).AbsoluteUri,
		};
		PlayGameServices.achievements = new Dictionary<string, GPGAchievementMetadata>
		{
			{ "CgkIsu7ugoUBEAIQCg", new GPGAchievementMetadata { achievementId = "CgkIsu7ugoUBEAIQCg", totalSteps = 10 } },
		};

		GameObject cGameObject = new GameObject("GameCenter");
		cGameObject.AddComponent<TGameCenterWrapper>();

		// The player is still signed out here, so this score is cached rather than sent.
		TGameCenterWrapper.singleton.ReportScore(1200, "CK2_ClassicMode");
		TGameCenterWrapper.LoginToGameCenter();
		Debug.Log("Signed in: " + TGameCenterWrapper.IsGameCenterReady() + " as " + TGameCenterWrapper.GetPlayerAlias());
		TGameCenterWrapper.singleton.ShowLeaderboard("CK2_ClassicMode");
		TGameCenterWrapper.singleton.AwardAchievement("CK2_M03", 1f);
		TGameCenterWrapper.singleton.ShowAchievements();

		// Pausing saves the wrapper's caches to prefs before the object is destroyed.
		cGameObject.SendMessage("OnApplicationPause", true);
		UnityEngine.Object.Destroy(cGameObject);
	}
}
