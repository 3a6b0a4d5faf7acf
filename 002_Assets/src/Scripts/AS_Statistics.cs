/*
 * Writes each event key to the debug log and, once the Facebook SDK is initialized, logs it as a
 * Facebook app event.
 */
using UnityEngine;
using Facebook.Unity;

public enum AS_StatisticsType
{
	FACEBOOK = 0,
	BOTH,	// every statistics service the build has
}

public class AS_Statistics
{
	private static string iOSAccessCode = string.Empty;
	private static string androidAccessCode = string.Empty;

	private static bool enabled = true;

	public static void SendEvent(AS_StatisticsType sendType, string key)
	{
		if(enabled == false)
			return;

		Debug.Log("#### AS_Statistics : " + key);

		if((sendType & AS_StatisticsType.FACEBOOK) == AS_StatisticsType.FACEBOOK)
		{
			// Events sent before initialization are dropped.
			if(FB.IsInitialized)
			{
				FB.LogAppEvent(
					key
				);
			}
		}
	}
}
