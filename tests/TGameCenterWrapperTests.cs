/*
 * Tests TGameCenterWrapper against the in-memory PlayGameServices by driving it as the game would
 * and checking the results. Each test gets its own temp data folder. Console output and errors are
 * captured. The device account is Alice (p1), not yet signed in, with one unlock-only achievement
 * and one at 50 of 100 steps. Helpers add other players' scores through the service, print a board
 * straight from the service, and hand back the captured text. Dispose returns every static the
 * test touched (singleton, events, prefs, service state, reachability, console) to its starting
 * value, which is why the tests must run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using SkiaSharp;
using TemplateValsanix;
using UnityEngine;
using Xunit;

// The tests share static state: the singleton, the plugin's events and the prefs.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the wrapper as the engine does, on a GameObject, with the stand-ins behind it,
/// and reads what the player would see: the service's screens printed to the console, the
/// wrapper's events, and the stored prefs and files.
/// </summary>
public class TGameCenterWrapperTests : IDisposable
{
	/// <summary>
	/// CLASSIC and TIME_ATTACK are the board names the game passes to the wrapper. The _ID
	/// constants are the service IDs those names reach, as the board assertions show.
	/// </summary>
	private const string CLASSIC = "CK2_ClassicMode";
	private const string CLASSIC_ID = "CgkIsu7ugoUBEAIQAg";
	private const string TIME_ATTACK = "CK2_TimeAttack";
	private const string TIME_ATTACK_ID = "CgkIsu7ugoUBEAIQAw";
	/// <summary>
	/// "Ck2_E01" reaches UNLOCK_ID and "CK2_M03" reaches INCREMENT_ID in AwardAchievement.
	/// </summary>
	private const string UNLOCK_ID = "CgkIsu7ugoUBEAIQBQ";
	private const string INCREMENT_ID = "CgkIsu7ugoUBEAIQCg";

	/// <summary>
	/// A unique folder per test instance keeps avatar files from one test out of another. Dispose
	/// deletes it with all its contents.
	/// </summary>
	private string m_strDataPath = Path.Combine(Path.GetTempPath(), "gcw-" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// Output and errors both go to this one writer, so one string holds the printed boards, the
	/// alerts and the "Error:" lines.
	/// </summary>
	private StringWriter m_cOut = new StringWriter();
	/// <summary>
	/// The real console writers, put back in Dispose.
	/// </summary>
	private TextWriter m_cConsoleOut = Console.Out;
	private TextWriter m_cConsoleError = Console.Error;
	private List<GameObject> m_vObjects = new List<GameObject>();
	/// <summary>
	/// Filled by the event handlers below and read by the assertions.
	/// </summary>
	private List<string> m_vAvatarEvents = new List<string>();
	private List<string> m_vFriendsToBeatEvents = new List<string>();
	private List<int> m_vFriendsScoresEvents = new List<int>();
	private List<TGameCenterWrapper.GCFriend> m_vPlayerScoreEvents = new List<TGameCenterWrapper.GCFriend>();

	public TGameCenterWrapperTests()
	{
		// The folder must exist before Player writes avatar images into it.
		Directory.CreateDirectory(m_strDataPath);
		Application.persistentDataPath = m_strDataPath;
		Console.SetOut(m_cOut);
		Console.SetError(m_cOut);
		// The account exists on the device but nobody is signed in until LoginToGameCenter or
		// authenticate is called.
		PlayGameServices.account = Player("p1", "Alice", 64);
		// UNLOCK_ID has 0 total steps, so it can only be unlocked. INCREMENT_ID starts at 50 of
		// 100 steps.
		PlayGameServices.achievements = new Dictionary<string, GPGAchievementMetadata>
		{
			{ UNLOCK_ID, new GPGAchievementMetadata { achievementId = UNLOCK_ID } },
			{ INCREMENT_ID, new GPGAchievementMetadata { achievementId = INCREMENT_ID, completedSteps = 50, totalSteps = 100 } },
		};
		// The events are static, so they are removed again in Dispose; otherwise handlers from
		// earlier tests would pile up.
		TGameCenterWrapper.EventLoadUserAvatarSuccess += OnAvatar;
		TGameCenterWrapper.EventRetrieveFriendsToBeatFinished += OnFriendsToBeat;
		TGameCenterWrapper.EventRetrieveFriendsScoresFinished += OnFriendsScores;
		TGameCenterWrapper.EventRetrieveScoreForPlayerIDFinished += OnPlayerScore;
	}

	public void Dispose()
	{
		TGameCenterWrapper.SignOut();
		// Destroying runs the wrapper's OnDestroy, which clears the singleton so the next test's
		// wrapper can take its place.
		m_vObjects.ForEach(UnityEngine.Object.Destroy);
		TGameCenterWrapper.EventLoadUserAvatarSuccess -= OnAvatar;
		TGameCenterWrapper.EventRetrieveFriendsToBeatFinished -= OnFriendsToBeat;
		TGameCenterWrapper.EventRetrieveFriendsScoresFinished -= OnFriendsScores;
		TGameCenterWrapper.EventRetrieveScoreForPlayerIDFinished -= OnPlayerScore;
		// Cached scores, achievements and friend lists live in prefs, and a new wrapper reads them
		// back on start, so they must be wiped.
		PlayerPrefs.DeleteAll();
		PlayGameServices.reset();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Console.SetOut(m_cConsoleOut);
		Console.SetError(m_cConsoleError);
		Directory.Delete(m_strDataPath, true);
	}

	private void OnAvatar(string strPlayerID) { m_vAvatarEvents.Add(strPlayerID); }
	/// <summary>
	/// Records "category:id,id,..." so one assertion checks the category and the friends' order
	/// together.
	/// </summary>
	private void OnFriendsToBeat(string strCategory, List<TGameCenterWrapper.GCFriend> vFriends) { m_vFriendsToBeatEvents.Add(strCategory + ":" + string.Join(",", vFriends.Select(cFriend => cFriend._Id))); }
	private void OnFriendsScores(List<TGameCenterWrapper.GCFriend> vFriends) { m_vFriendsScoresEvents.Add(vFriends.Count); }
	private void OnPlayerScore(TGameCenterWrapper.GCFriend cFriend) { m_vPlayerScoreEvents.Add(cFriend); }

	/// <summary>
	/// AddComponent runs Awake at once, so the returned wrapper is already set up and is the
	/// singleton if no other live one exists.
	/// </summary>
	private TGameCenterWrapper Start()
	{
		GameObject cGameObject = new GameObject("GameCenter");
		m_vObjects.Add(cGameObject);
		return cGameObject.AddComponent<TGameCenterWrapper>();
	}

	/// <summary>
	/// Writes a white square PNG of the given width and returns its file: URL. Tests use different
	/// widths to tell images apart and to check the size limit.
	/// </summary>
	private string WriteImage(string strName, int nWidth)
	{
		string strPath = Path.Combine(m_strDataPath, strName);
		using (SKBitmap cBitmap = new SKBitmap(nWidth, nWidth))
		{
			cBitmap.Erase(SKColors.White);
			File.WriteAllBytes(strPath, cBitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
		}
		return new Uri(strPath).AbsoluteUri;
	}

	/// <summary>
	/// Each player's avatar file is named after the player ID.
	/// </summary>
	private GPGPlayerInfo Player(string strID, string strName, int nAvatarWidth)
	{
		return new GPGPlayerInfo { playerId = strID, name = strName, avatarUrl = WriteImage(strID + ".png", nAvatarWidth) };
	}

	// Puts another player's score on a board through the service, before the wrapper starts.
	private void Seed(string strID, string strName, long lScore, string strLeaderboardID)
	{
		// Adding the player through authenticate is what lets the service show that player's name
		// on a board. The account is then restored and signed out, so the wrapper starts with
		// Alice and nobody signed in.
		GPGPlayerInfo cLocal = PlayGameServices.account;
		PlayGameServices.account = Player(strID, strName, 64);
		PlayGameServices.authenticate();
		PlayGameServices.submitScore(strLeaderboardID, lScore);
		PlayGameServices.signOut();
		PlayGameServices.account = cLocal;
	}

	/// <summary>
	/// Returns everything printed so far and clears it, so each check sees only the output since
	/// the last call.
	/// </summary>
	private string TakeOutput()
	{
		string strOut = m_cOut.ToString();
		m_cOut.GetStringBuilder().Clear();
		return strOut;
	}

	/// <summary>
	/// Prints the board through the service, not the wrapper, and returns only those lines, for
	/// example "Leaderboard &lt;id&gt;:" followed by "  1. Bob 900".
	/// </summary>
	private string Board(string strLeaderboardID)
	{
		TakeOutput();
		PlayGameServices.showLeaderboard(strLeaderboardID, GPGLeaderboardTimeScope.ALL_TIME);
		return TakeOutput();
	}

	[Fact]
	public void Start_SurvivorLoadsAndSetsUp_DuplicateIsDestroyedAndDoesNothing()
	{
		TGameCenterWrapper cWrapper = Start();
		Assert.Same(cWrapper, TGameCenterWrapper.singleton);
		Assert.True(Directory.Exists(Path.Combine(m_strDataPath, "Avatars")));
		// Signed out, the score is cached. The pause then saves it, which makes
		// NumCashedLeaderboard equal 1.
		cWrapper.ReportScore(700, CLASSIC);
		cWrapper.gameObject.SendMessage("OnApplicationPause", true);

		GameObject cSecond = new GameObject("Second");
		// The second wrapper finds a live singleton in Awake and destroys its own GameObject.
		cSecond.AddComponent<TGameCenterWrapper>();

		// A destroyed object converts to false.
		Assert.False(cSecond);
		Assert.Same(cWrapper, TGameCenterWrapper.singleton);
		Assert.Equal(1, PlayerPrefsWrapper.GetIntSecure("NumCashedLeaderboard", 0));
		TGameCenterWrapper.LoginToGameCenter();
		Assert.True(TGameCenterWrapper.IsGameCenterReady());

		UnityEngine.Object.Destroy(cWrapper.gameObject);
		// After the login above, the restarted wrapper no longer holds the score cached earlier.
		Start();
		Assert.Equal(0, PlayerPrefsWrapper.GetIntSecure("NumCashedLeaderboard", 0));
	}

	[Fact]
	public void LoginToGameCenter_SignsInWithThePlayersIdentity_SignOutEndsIt()
	{
		Start();
		// Starting the wrapper does not sign anyone in.
		Assert.False(TGameCenterWrapper.IsGameCenterReady());

		TGameCenterWrapper.LoginToGameCenter();

		Assert.True(TGameCenterWrapper.IsGameCenterReady());
		Assert.Equal("p1", TGameCenterWrapper.GetPlayerIdentifier());
		Assert.Equal("Alice", TGameCenterWrapper.GetPlayerAlias());
		TGameCenterWrapper.SignOut();
		Assert.False(TGameCenterWrapper.IsGameCenterReady());
	}

	[Fact]
	public void FailedSignIn_LeavesNotReadyAndDropsThePendingCallback()
	{
		// Bob's score makes sure a board exists that ShowLeaderboard could print.
		Seed("p2", "Bob", 900, CLASSIC_ID);
		// With no account on the device, the sign-in that ShowLeaderboard starts fails.
		PlayGameServices.account = null;
		TGameCenterWrapper cWrapper = Start();

		cWrapper.ShowLeaderboard();
		Assert.False(TGameCenterWrapper.IsGameCenterReady());

		PlayGameServices.account = Player("p1", "Alice", 64);
		TGameCenterWrapper.LoginToGameCenter();
		Assert.True(TGameCenterWrapper.IsGameCenterReady());
		// The later successful login must not open the board that was asked for before the
		// failure.
		Assert.DoesNotContain("Leaderboard ", TakeOutput());
	}

	[Fact]
	public void ReportScore_KeepsTheBestWhileUnconfirmed_SubmitsAndAConfirmationClearsIt()
	{
		TGameCenterWrapper cWrapper = Start();
		// Both scores are cached while signed out. The best one, 1200, is kept over the later 900,
		// and the board shows neither reached the service.
		cWrapper.ReportScore(1200, CLASSIC);
		cWrapper.ReportScore(900, CLASSIC);
		Assert.DoesNotContain("Alice", Board(CLASSIC_ID));

		TGameCenterWrapper.LoginToGameCenter();
		cWrapper.SubmitSavedScore();
		// The board shows 1200, not the later 900, so the cached best was the one submitted.
		Assert.Contains("1. Alice 1200", Board(CLASSIC_ID));

		// Confirmed, so nothing is left for the next player's SubmitSavedScore.
		TGameCenterWrapper.SignOut();
		PlayGameServices.account = Player("p2", "Bob", 64);
		TGameCenterWrapper.LoginToGameCenter();
		cWrapper.SubmitSavedScore();
		Assert.DoesNotContain("Bob", Board(CLASSIC_ID));

		// Signed in, a score is sent at once, so Bob tops the empty time-attack board with 300.
		cWrapper.ReportScore(300, TIME_ATTACK);
		Assert.Contains("1. Bob 300", Board(TIME_ATTACK_ID));

		// Signed in, a lower score sends the best one cached offline, so that one is not lost.
		TGameCenterWrapper.SignOut();
		cWrapper.ReportScore(800, CLASSIC);
		TGameCenterWrapper.LoginToGameCenter();
		// Worked case: 800 was cached while signed out. Reporting 100 after login sends the 800
		// instead, so the board reads Alice 1200 first and Bob 800 second.
		cWrapper.ReportScore(100, CLASSIC);
		Assert.Contains("2. Bob 800", Board(CLASSIC_ID));
	}

	[Fact]
	public void ShowLeaderboard_OpensTheNamedBoardOrAllBoards_SigningInFirst()
	{
		Seed("p2", "Bob", 900, CLASSIC_ID);
		Seed("p2", "Bob", 40, TIME_ATTACK_ID);
		TGameCenterWrapper cWrapper = Start();
		// Signed out, so Alice's 500 is cached.
		cWrapper.ReportScore(500, CLASSIC);

		// By the time the board prints, the wrapper has signed in and Alice's 500 has reached the
		// service. Only the named board is shown.
		cWrapper.ShowLeaderboard(CLASSIC);
		string strOut = TakeOutput();
		Assert.True(TGameCenterWrapper.IsGameCenterReady());
		Assert.Contains("Leaderboard " + CLASSIC_ID + ":\n  1. Bob 900\n  2. Alice 500", strOut);
		Assert.DoesNotContain(TIME_ATTACK_ID, strOut);

		// A name with no known board shows every board the service has.
		cWrapper.ShowLeaderboard("Unknown");
		strOut = TakeOutput();
		Assert.Contains("Leaderboard " + CLASSIC_ID, strOut);
		Assert.Contains("Leaderboard " + TIME_ATTACK_ID, strOut);

		TGameCenterWrapper.SignOut();
		// Calling with no argument also shows every board, and signs in again first.
		cWrapper.ShowLeaderboard();
		strOut = TakeOutput();
		Assert.True(TGameCenterWrapper.IsGameCenterReady());
		Assert.Contains("Leaderboard " + CLASSIC_ID, strOut);
		Assert.Contains("Leaderboard " + TIME_ATTACK_ID, strOut);
	}

	[Fact]
	public void AwardAchievement_UnlocksOnce_SendsOnlyTheFlooredStepDifference_UnknownIDLogsAnError()
	{
		TGameCenterWrapper cWrapper = Start();
		TGameCenterWrapper.LoginToGameCenter();

		// The first award unlocks UNLOCK_ID at the service.
		cWrapper.AwardAchievement("Ck2_E01");
		Assert.True(PlayGameServices.achievements[UNLOCK_ID].unlocked);
		// The flag is cleared at the service directly. Because the wrapper remembers the unlock,
		// the second award is not sent and the flag stays false.
		PlayGameServices.achievements[UNLOCK_ID].unlocked = false;
		cWrapper.AwardAchievement("Ck2_E01");
		Assert.False(PlayGameServices.achievements[UNLOCK_ID].unlocked);

		// Worked case: 57.8 floors to 57 and the service holds 50, so 7 steps are sent and the
		// total becomes 57. The repeat finds no difference and sends nothing.
		cWrapper.AwardAchievement("CK2_M03", 57.8f);
		cWrapper.AwardAchievement("CK2_M03", 57.8f);
		Assert.Equal(57, PlayGameServices.achievements[INCREMENT_ID].completedSteps);

		TakeOutput();
		// Each unknown ID logs an error naming it, with a separate message for the incremental
		// form.
		cWrapper.AwardAchievement("CK2_X99");
		cWrapper.AwardAchievement("CK2_X98", 5f);
		string strOut = TakeOutput();
		Assert.Contains("Error: Nie ma achievementu o ID = CK2_X99", strOut);
		Assert.Contains("Error: Nie ma inkrementowalnego achievementu o ID = CK2_X98", strOut);
	}

	[Fact]
	public void SubmitSavedAchievements_ResendsTheOfflineAwards_AndConfirmationsClearTheCache()
	{
		TGameCenterWrapper cWrapper = Start();
		// Both awards are cached while signed out, so nothing reaches the service yet.
		cWrapper.AwardAchievement("Ck2_E01");
		cWrapper.AwardAchievement("CK2_M03", 60f);
		Assert.False(PlayGameServices.achievements[UNLOCK_ID].unlocked);

		TGameCenterWrapper.LoginToGameCenter();
		cWrapper.SubmitSavedAchievements();
		Assert.True(PlayGameServices.achievements[UNLOCK_ID].unlocked);
		// The total ends at 60, not at 100 as sending all 60 on top of 50 would give, so only the
		// 10-step difference was resent.
		Assert.Equal(60, PlayGameServices.achievements[INCREMENT_ID].completedSteps);

		// The service confirmed both awards, so the pause saves zero cached achievements.
		cWrapper.gameObject.SendMessage("OnApplicationPause", true);
		Assert.Equal(0, PlayerPrefsWrapper.GetIntSecure("NumCashedAchievements", 0));
	}

	[Fact]
	public void ShowAchievements_SignedOut_SignsInResendsAndShowsOnce()
	{
		TGameCenterWrapper cWrapper = Start();
		cWrapper.AwardAchievement("Ck2_E01");

		// Signed out, ShowAchievements signs in, resends the cached unlock and then prints the
		// list, which already shows the unlock.
		cWrapper.ShowAchievements();
		string strOut = TakeOutput();
		Assert.True(TGameCenterWrapper.IsGameCenterReady());
		Assert.Contains("Achievement " + UNLOCK_ID + ": 0/0 steps, unlocked", strOut);
		// Splitting on "Achievement " gives three parts for two lines, so each achievement was
		// printed exactly once.
		Assert.Equal(3, strOut.Split("Achievement ").Length);

		TGameCenterWrapper.SignOut();
		// A later sign-in does not show the achievements again.
		TGameCenterWrapper.LoginToGameCenter();
		Assert.DoesNotContain("Achievement ", TakeOutput());
	}

	[Fact]
	public void CanSubmitData_NeedsAConnectionAndASignIn()
	{
		Start();
		Application.internetReachability = NetworkReachability.NotReachable;
		// Offline, the check fails, and passing true shows an alert.
		Assert.False(TGameCenterWrapper.CanSubmitData(true));
		Assert.Contains("No internet connection!", TakeOutput());

		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Assert.False(TGameCenterWrapper.CanSubmitData(true));
		Assert.Contains("Please login to Game Center!", TakeOutput());
		// With false, the check still fails but no alert dialog is printed.
		Assert.False(TGameCenterWrapper.CanSubmitData(false));
		Assert.DoesNotContain("Alert", TakeOutput());

		TGameCenterWrapper.LoginToGameCenter();
		Assert.True(TGameCenterWrapper.CanSubmitData(true));
	}

	[Fact]
	public void RetrieveFriendToBeatAndChallenge_ListsBestFirst_AndKeepsEachCategorysList()
	{
		// Alice's own 500 is on the board too, so the list includes the local player.
		Seed("p2", "Bob", 900, CLASSIC_ID);
		Seed("p1", "Alice", 500, CLASSIC_ID);
		Seed("p3", "Carol", 300, CLASSIC_ID);
		TGameCenterWrapper cWrapper = Start();
		TGameCenterWrapper.LoginToGameCenter();

		// The event gets all three players in order, best first, and the friends-scores event
		// reports three entries.
		cWrapper.RetrieveFriendToBeatAndChallenge(CLASSIC, 500);

		Assert.Equal(new[] { CLASSIC + ":p2,p1,p3" }, m_vFriendsToBeatEvents);
		Assert.Equal(new[] { 3 }, m_vFriendsScoresEvents);
		Assert.Equal(3, cWrapper.NumFriendsToBeat);
		// 500 is reached first by the local player, so the one above is the friend to beat.
		Assert.Equal("p2", cWrapper.GetFriendToBeat(400)._Id);
		// Scores are 900, 500 and 300. For 250 the nearest score above is Carol's 300. For 1000
		// nobody is higher, so the result is null.
		Assert.Equal("p3", cWrapper.GetFriendToBeat(250)._Id);
		Assert.Null(cWrapper.GetFriendToBeat(1000));
		// A friend can also be looked up by player ID.
		Assert.Equal(300, cWrapper.GetFriendToBeat("p3")._Value);

		// The time-attack board is empty, so the current list is empty. The classic count stays
		// saved under its category's key, spelled as it is stored.
		cWrapper.RetrieveFriendToBeatAndChallenge(TIME_ATTACK, 0);
		Assert.Equal(0, cWrapper.NumFriendsToBeat);
		Assert.Equal(3, PlayerPrefsWrapper.GetInt("NumFriednsToBeat_" + CLASSIC, 0));

		// Read back, the known friends are not asked for again.
		m_vAvatarEvents.Clear();
		cWrapper.RetrieveFriendToBeatAndChallenge(CLASSIC, 500);
		Assert.Equal(3, cWrapper.NumFriendsToBeat);
		Assert.Empty(m_vAvatarEvents);
	}

	[Fact]
	public void RetrieveScoresForPlayerID_RaisesThatPlayersScoreOnly()
	{
		Seed("p2", "Bob", 900, CLASSIC_ID);
		Seed("p3", "Carol", 300, CLASSIC_ID);
		TGameCenterWrapper cWrapper = Start();
		// Signed out, no score event is raised.
		cWrapper.RetrieveScoresForPlayerID("p2", CLASSIC);
		Assert.Empty(m_vPlayerScoreEvents);

		TGameCenterWrapper.LoginToGameCenter();
		cWrapper.RetrieveScoresForPlayerID("p2", CLASSIC);
		// Asking for the friend to beat for a named player also raises that player's score event,
		// so p3 arrives with 300.
		cWrapper.RetrieveFriendToBeatForPlayerID(CLASSIC, 0, "p3");

		Assert.Equal(new[] { "p2:900", "p3:300" }, m_vPlayerScoreEvents.Select(cFriend => cFriend._Id + ":" + cFriend._Value));
	}

	[Fact]
	public void LoadAvatar_StoresTheFile_HoldsTheTextureUntilReleased_AndAFailedDownloadKeepsTheFile()
	{
		TGameCenterWrapper cWrapper = Start();
		// Login stores the player's avatar as Avatars/p1.jpg, byte for byte from the PNG, and
		// raises one avatar event.
		TGameCenterWrapper.LoginToGameCenter();
		string strStored = Path.Combine(m_strDataPath, "Avatars", "p1.jpg");
		byte[] vFirst = File.ReadAllBytes(Path.Combine(m_strDataPath, "p1.png"));
		Assert.Equal(vFirst, File.ReadAllBytes(strStored));
		Assert.Equal(new[] { "p1" }, m_vAvatarEvents);

		// Replaces p1.png with a 128-pixel image, so its bytes now differ from the stored file.
		string strUrl = WriteImage("p1.png", 128);
		// The texture is still held, so the event fires again but the stored file is not
		// rewritten.
		cWrapper.LoadAvatar("p1", strUrl);
		Assert.Equal(new[] { "p1", "p1" }, m_vAvatarEvents);
		Assert.Equal(vFirst, File.ReadAllBytes(strStored));

		cWrapper.ReleaseAvatars();
		// Once released, loading again writes the new image's bytes to the stored file.
		cWrapper.LoadAvatar("p1", strUrl);
		Assert.Equal(File.ReadAllBytes(Path.Combine(m_strDataPath, "p1.png")), File.ReadAllBytes(strStored));

		cWrapper.ReleaseAvatars();
		byte[] vStored = File.ReadAllBytes(strStored);
		// The download fails, yet the fourth avatar event is still raised and the stored file
		// keeps its earlier bytes.
		cWrapper.LoadAvatar("p1", new Uri(Path.Combine(m_strDataPath, "missing.png")).AbsoluteUri);
		Assert.Equal(4, m_vAvatarEvents.Count);
		Assert.Equal(vStored, File.ReadAllBytes(strStored));
	}

	[Fact]
	public void GetPlayerPhoto_ReadsTheStoredFile_DiscardsSmallImages_AndAsksThePluginForUnknownPlayers()
	{
		Seed("p2", "Bob", 900, CLASSIC_ID);
		TGameCenterWrapper cWrapper = Start();
		TGameCenterWrapper.LoginToGameCenter();

		Assert.Equal(64, cWrapper.GetPlayerPhoto("p1").width);
		// A 32-pixel image replaces the stored file, and GetPlayerPhoto gives null for it.
		File.Copy(new Uri(WriteImage("small.png", 32)).LocalPath, Path.Combine(m_strDataPath, "Avatars", "p1.jpg"), true);
		Assert.Null(cWrapper.GetPlayerPhoto("p1"));

		// Bob has no stored file, so the first call gives null and asks the plugin. Its answer
		// raises the avatar event and stores the file, so the next call returns the 64-pixel
		// image.
		Assert.Null(cWrapper.GetPlayerPhoto("p2"));
		Assert.Contains("p2", m_vAvatarEvents);
		Assert.Equal(64, cWrapper.GetPlayerPhoto("p2").width);
	}

	[Fact]
	public void OnApplicationPause_SavesTheCaches_AndTheNextStartReadsThemBack()
	{
		Seed("p2", "Bob", 900, CLASSIC_ID);
		TGameCenterWrapper cWrapper = Start();
		cWrapper.ReportScore(800, CLASSIC);
		cWrapper.AwardAchievement("Ck2_E01");
		TGameCenterWrapper.LoginToGameCenter();
		cWrapper.RetrieveFriendToBeatAndChallenge(CLASSIC, 800);
		// Pausing saves the cached score, the cached award and the friend list before the wrapper
		// is destroyed.
		cWrapper.gameObject.SendMessage("OnApplicationPause", true);
		TGameCenterWrapper.SignOut();
		UnityEngine.Object.Destroy(cWrapper.gameObject);

		// The new wrapper reads those caches back from prefs.
		cWrapper = Start();
		TGameCenterWrapper.LoginToGameCenter();
		cWrapper.SubmitSavedScore();
		cWrapper.SubmitSavedAchievements();
		m_vAvatarEvents.Clear();
		cWrapper.RetrieveFriendToBeatAndChallenge(CLASSIC, 800);

		// Alice's saved 800 reaches the board below Bob's 900.
		Assert.Contains("2. Alice 800", Board(CLASSIC_ID));
		Assert.True(PlayGameServices.achievements[UNLOCK_ID].unlocked);
		// Bob is read back from the saved list; only the new entry is asked for.
		Assert.Equal(2, cWrapper.NumFriendsToBeat);
		Assert.Equal(new[] { "p1" }, m_vAvatarEvents);
	}

	[Fact]
	public void SecurePrefs_CannotBeReadOrEditedInTheStoredPrefs()
	{
		PlayerPrefsWrapper.SetStringSecure("Leaderboard_id0", CLASSIC);
		// The raw pref is read with a null default, to see what is actually stored.
		string strStored = PlayerPrefs.GetString("Leaderboard_id0", null);
		Assert.DoesNotContain(CLASSIC, strStored);
		Assert.Equal(CLASSIC, PlayerPrefsWrapper.GetStringSecure("Leaderboard_id0", string.Empty));

		// Changing the first stored character makes the secure read fall back to the given
		// default.
		PlayerPrefs.SetString("Leaderboard_id0", (strStored[0] == 'A' ? "B" : "A") + strStored.Substring(1));
		Assert.Equal("default", PlayerPrefsWrapper.GetStringSecure("Leaderboard_id0", "default"));
	}

	[Fact]
	public void Destroyed_NoLongerAnswersThePluginsEvents()
	{
		TGameCenterWrapper cWrapper = Start();
		UnityEngine.Object.Destroy(cWrapper.gameObject);
		// Destroying the object runs OnDestroy, which clears the singleton.
		Assert.Null(TGameCenterWrapper.singleton);

		// The service signs in and raises its success event. The destroyed wrapper no longer
		// listens, so it does not report ready.
		PlayGameServices.authenticate();

		Assert.True(PlayGameServices.isSignedIn());
		Assert.False(TGameCenterWrapper.IsGameCenterReady());
	}
}
