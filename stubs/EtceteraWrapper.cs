// Stand-in for the native alert plugin: no device dialog exists here, so the alert is printed.
using UnityEngine;

public static class EtceteraWrapper
{
	public static void showAlertWithTitleMessageAndButtons(string strTitle, string strMessage, string[] vButtons)
	{
		Debug.Log("Alert: " + strTitle + " " + strMessage + " [" + string.Join(", ", vButtons) + "]");
	}
}
