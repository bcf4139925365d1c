// Stand-in for Amazon's achievement service: it reaches no server and logs each call.
using UnityEngine;

public static class GameCircle
{
	public static void init( bool silent_sign_in, bool uses_leaderboards, bool uses_achievements, bool uses_whispersync )
	{
		Debug.Log( "[GameCircle] init(" + silent_sign_in + ", " + uses_leaderboards + ", " + uses_achievements + ", " + uses_whispersync + ")" );
	}

	public static void updateAchievementProgress( string achievement_id, float percent )
	{
		Debug.Log( "[GameCircle] updateAchievementProgress(" + achievement_id + ", " + percent + ")" );
	}

	public static void loadIcon( string achievement_id )
	{
		Debug.Log( "[GameCircle] loadIcon(" + achievement_id + ")" );
	}

	/// <summary>
	/// No achievements overlay opens in this stub, unlike Amazon's service, which shows its
	/// achievements screen.
	/// </summary>
	public static void showAchievementsOverlay()
	{
		Debug.Log( "[GameCircle] showAchievementsOverlay()" );
	}
}
