using System.Diagnostics;

/// <summary>
/// Logging that is compiled in only where the calling file defines DEBUG_MODE.
/// </summary>
public static class IDebug
{
	[Conditional("DEBUG_MODE")]
	public static void log(string strMessage)
	{
		UnityEngine.Debug.Log(strMessage);
	}

	[Conditional("DEBUG_MODE")]
	public static void error(string strMessage)
	{
		UnityEngine.Debug.LogError(strMessage);
	}
}
