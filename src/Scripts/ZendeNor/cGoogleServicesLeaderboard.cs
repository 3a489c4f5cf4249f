using System;

namespace ElneRex.ZendeNor
{
	// A Google Play Games leaderboard definition: the native leaderboard (m_Name) and the social
	// leaderboard it links to (m_LinkToLeaderboardName), as every native leaderboard has them.
	[Serializable]
	public class cGoogleServicesLeaderboard : cNativeSocialLeaderboard
	{
	}
}
