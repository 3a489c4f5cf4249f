using System.Collections.Generic;

namespace ElneRex.ZendeNor
{
	// The native social network (Google Play Games, Game Center) as cNativeSocial.Agent offers it:
	// NoNativeSocialAgent until a native manager registers itself (cGoogleServicesManager).
	public interface NativeSocialAgent
	{
		string SocialName { get; }
		bool IsLoggedIn();
		bool IsBusy();
		void DoLogInButtonAction();
		void DoLogOutButtonAction();
		void ShowLeaderboard(string leaderboard);
		void ShowAchievements();
		void ClearGlobalLoadedLeaderboards();
		cNativeSocialLeaderboard GetLeaderboardWithName(string name, bool useScopeFilter, cNativeSocialManager.eLeaderboardPlayerScope scopeFilter);
		void GetLeaderboardScores(cNativeSocialLeaderboard leaderboard);
		void SubmitScore(string name, int score, int additionalData);
		void SubmitAchievements(Dictionary<string, double> achievementProgress, bool showNotification);
		void ResetAchievements();
	}
}
